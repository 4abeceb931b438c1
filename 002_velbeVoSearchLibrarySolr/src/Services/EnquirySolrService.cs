/*
 * Copies enquiry records from the database into a Solr index and removes them again.
 * IndexEnquiries, reached directly or through IndexSingleEnquiry, takes dashboard rows from
 * GetEnquiries. It loads related properties and reasoned apartment verifications in one pass each,
 * then builds one document per row with ConvertToEnquirySearchResultEntity. Documents are sent and
 * committed in batches of 1000, with a final send for the remainder. DeleteEnquiry removes one
 * document by id and ClearAllEnquiries removes every document; each method resolves its own
 * ISolrOperations from the service locator, and the class has no fields, so calls share no state.
 */
namespace velbeVo.SearchLibrary.Solr.Services
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolrNet;

    using velbeVo.Common;
    using velbeVo.Dal;
    using velbeVo.Dal.Models;
    using velbeVo.Dal.Services;
    using velbeVo.SearchLibrary.Solr.Entities;

    using CommonServiceLocator;
    #endregion

    /// <summary>
    /// Has no fields, so its public methods can be called in any order; each one commits its own
    /// Solr changes before it returns.
    /// </summary>
    public class EnquirySolrService
    {
        /// <summary>
        ///     To index enquiries by enquiry Id.
        /// </summary>
        /// <param name="enquiryId">
        ///     The enquiry Id.
        /// </param>
        public void IndexSingleEnquiry(int enquiryId)
        {
            LoggingManager.Debug("Entered into IndexSingleEnquiry Method");
            LoggingManager.Info("Adding/Updating enquiry " + enquiryId + "into solr");
            // Passes the id as a non-null value, so IndexEnquiries narrows the dashboard call, the
            // property load and the verification load to this one enquiry.
            this.IndexEnquiries(enquiryId);
        }

        /// <summary>
        ///     To Index Enquiries by EnquiryId.
        /// </summary>
        /// <param name="enquiryId">
        ///     The enquiry Id
        /// </param>
        public void IndexEnquiries(int? enquiryId = null)
        {
            LoggingManager.Debug("Entered into IndexEnquiries Method");
            // Holds the documents of the current batch only; it is replaced by a new list after
            // each flush, so committed documents are not sent again.
            var enquiryResults = new List<EnquirySolrEntity>();

            // The same nullable id later decides whether properties and verifications are loaded
            // for one enquiry or for all of them.
            List<EnquiriesDashboard_Result> enquiries = GetEnquiries(enquiryId);
            LoggingManager.Info("Total No of Enquiries from storedproc to solr " + enquiries.Count);

            // Resolved once here and resolved again after each batch commit; the final flush after
            // the loop uses whichever instance is current at that point.
            var solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
            using (var db = new velbeVoLazyDisabledEntities())
            {
                // Loaded once before the loop, so each enquiry is matched in memory by prEnCode
                // against enCode instead of with a query per enquiry; with no id, this reads the
                // whole Properties table.
                List<Property> allProps = enquiryId != null ? db.Properties.Where(x => x.prEnCode == enquiryId).ToList() : db.Properties.ToList();
                // Only verifications that carry an availability reason id are kept, so every entry
                // later produces a reason lookup, and verifications without a reason never reach a
                // document.
                List<EmailApartmentVerification> allApts =
                    enquiryId != null
                        ? db.EmailApartmentVerifications.Where(x => x.avEnquiryRef == enquiryId && x.avAvailabilityReasonId !=null).ToList()
                        :
                            db.EmailApartmentVerifications.Where(x => x.avAvailabilityReasonId != null).ToList();
                // Counts enquiries handled in the current batch, starting at 1 so the check below
                // fires on the 1000th. For example, the 1000th sees 1000, flushes, resets to 0 and
                // is incremented to 1. The 1001st then sees 1, and the 2000th sees 1000 and
                // flushes again.
                var loaderIndex = 1;

                foreach (EnquiriesDashboard_Result enquiry in enquiries)
                {
                    // An exception thrown anywhere in this block is logged and the loop moves on
                    // to the next enquiry; the counter increment at the end of the block is then
                    // skipped for that enquiry.
                    try
                    {
                        // Both filters keep the order in which rows were loaded, so property names
                        // and private notes built from this list line up by index in the document.
                        List<Property> allRelaventProperties =
                            allProps.Where(x => x.prEnCode == enquiry.enCode).ToList();
                        List<EmailApartmentVerification> aptslist =
                            allApts.Where(x => x.avEnquiryRef == enquiry.enCode).ToList();
                        List<string> reasonlist=new List<string>();
                        // The check only skips the loop; an enquiry with no reasoned verifications
                        // still gets an empty reason list.
                        if (aptslist.Count > 0)
                        {
                            foreach (var reason in aptslist)
                            {
                                // Runs one database query per verification while the context is
                                // still open. FirstOrDefault gives null when no reason row
                                // matches, and that null is still added, so the list holds one
                                // entry per verification, repeats included.
                                var turnDownReason =
                                    db.AvailabilityReasons.Where(x => x.av_Id == reason.avAvailabilityReasonId)
                                        .Select(x => x.av_Reason)
                                        .FirstOrDefault();
                                reasonlist.Add(turnDownReason);
                            }
                        }
                        // Conversion also runs city, country, dead reason and currency lookups for
                        // this enquiry, so a failure in any of them is caught below and skips only
                        // this enquiry.
                        EnquirySolrEntity enquirySearchResultEntity = ConvertToEnquirySearchResultEntity(
                            enquiry,
                            allRelaventProperties,reasonlist);
                        enquiryResults.Add(enquirySearchResultEntity);
                        LoggingManager.Info(
                            "Enquiry " + enquiry.enCode + "successfully added to solrEnquirySearchResultEntity");
                        if (loaderIndex % 1000 == 0)
                        {
                            // Index the entities.
                            solr.AddRange(enquiryResults);
                            // Committing after each batch makes those documents searchable before
                            // the rest are built.
                            solr.Commit();
                            solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                            // Logs the batch size before the list is replaced on the next line;
                            // the other order would always log 0.
                            LoggingManager.Info("Enquiries " + enquiryResults.Count + "successfully added to solr");
                            enquiryResults = new List<EnquirySolrEntity>();
                            // Reset to 0 rather than 1 because the increment below still runs for
                            // this same enquiry, which leaves the counter at 1 for the next one.
                            loaderIndex = 0;
                        }

                        loaderIndex++;
                        LoggingManager.Info("loaderIndex " + loaderIndex);
                    }

                    catch (Exception ex)
                    {
                        LoggingManager.Error("Error occurred while commiting enquiries to solr " + ex);
                    }
                }

                // Index the remaining entities.
                solr.AddRange(enquiryResults);
                solr.Commit();
                LoggingManager.Info("Enquiries " + enquiryResults.Count + "successfully added to solr");
            }

            LoggingManager.Debug("Exited from IndexEnquiries Method");
        }

        /// <summary>
        ///     To get all Enquiries from stored procedure.
        /// </summary>
        ///  <param name="enquiryId">
        ///     The enquiry Id
        /// </param>
        /// <returns>
        ///     returns list of enquiries
        /// </returns>
        private static List<EnquiriesDashboard_Result> GetEnquiries(int? enquiryId)
        {
            LoggingManager.Debug("Entered into GetEnquiries Method");
            // Every argument except enquiryId, passed in the sixth position, is a fixed literal,
            // so the rows returned differ between calls only through enquiryId; the meaning of
            // each literal position is defined by EnquiryService.GetEnquiriesDashboardResults.
            return
                EnquiryService.GetEnquiriesDashboardResults(
                    null,
                    null,
                    null,
                    0,
                    -1,
                    enquiryId,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    true,
                    true,
                    true,
                    true,
                    true,
                    true,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);
        }

        /// <summary>
        ///     To Convert Enquiry to EnquirySearchResultEntity.
        /// </summary>
        /// <param name="enquiry">
        ///     The enquiry Entity.
        /// </param>
        /// <param name="allRelaventProperties">
        ///     The related Properties of enquiry.
        /// </param>
        /// <returns>
        ///     returns List of EnquirySearchResultEntity.
        /// </returns>
        private static EnquirySolrEntity ConvertToEnquirySearchResultEntity(EnquiriesDashboard_Result enquiry ,List<Property> allRelaventProperties,List<string> turnDownReasons)
        {
            // Convert.ToDateTime turns a null disDateAdded or disClosedDate into
            // DateTime.MinValue, and a value it cannot convert throws, which the caller turns into
            // a skipped enquiry. UserFullName joins first and last names with a space and
            // substitutes "None ." for a null last name, so "Ann" and null give "Ann None .". A
            // null first name is treated as empty by string concatenation, giving a leading space.
            LoggingManager.Debug("Entered into ConvertToEnquirySearchResultEntity Method");

            // Most properties are straight copies of the dashboard row. EnCdSalutation copies
            // enPrimarySalutation, the same as EnPrimarySalutation, and EnCdPrimaryContactName
            // comes from enFullName. Source description, assigned user, client group and employee
            // id are stored both as a scalar and as a one-element list, and company name only as a
            // list. Names for city, country, dead reason and currency come from static service
            // lookups made on each call.
            return new EnquirySolrEntity
                       {
                           EnCode = enquiry.enCode,
                           EnProgress = enquiry.enProgress,
                           EnChecked = enquiry.disChecked,
                           EnPrimaryContactName = enquiry.enPrimaryContactName,
                           EnPrimarySalutation = enquiry.enPrimarySalutation,
                           EnCdCompanyName = enquiry.enCDCompanyName,
                           EnCdPrimaryContactName = enquiry.enFullName,
                           EnCdClientName = enquiry.enClientName,
                           EnCdTitle = enquiry.enCDTitle,
                           EnCdFirstName = enquiry.enCDFirstName,
                           EnCdLastName = enquiry.enCDLastName,
                           EnCdJobTitle = enquiry.enCDJobTitle,
                           EnCdTelephone1 = enquiry.enCDTelephone1,
                           EnCdSkype = enquiry.enCDSkype,
                           EnCdTimeZone = enquiry.enCDTimeZone,
                           EnCdCountryCode = enquiry.enCDCountryCode,
                           EnCdCountryName = enquiry.enCDCountryName,
                           EnCdFaxNo = enquiry.enCDFaxNo,
                           EnCdEmailAddress = enquiry.enCDEmailAddress,
                           EnCdAddress1 = enquiry.enCDAddress1,
                           EnCdAddress2 = enquiry.enCDAddress2,
                           EnCdAddress3 = enquiry.enCDAddress3,
                           EnCdAddress4 = enquiry.enCDAddress4,
                           EnCdAddress5 = enquiry.enCDAddress5,
                           EnCdPostCode = enquiry.enCDPostCode,
                           EnCdSalutation = enquiry.enPrimarySalutation,
                           EnCdTasAccountOwner = enquiry.enCDTASAccountOwner,
                           EnCdGroupContact = enquiry.enCDGroupContact,
                           EnCdNotes = enquiry.enCDNotes,
                           EnCdGroupName = enquiry.enCDClientGroupName,
                           EnTrClientCode = enquiry.enTRClientCode,
                           EnTrTitle = enquiry.enTRTitle,
                           EnTrFirstName = enquiry.enTRFirstName,
                           EnTrMiddleName = enquiry.enTRMiddleName,
                           EnTrLastName = enquiry.enTRLastName,
                           EnTrCompanyName = enquiry.enTRCompanyName,
                           EnTrJobTitle = enquiry.enTRJobTitle,
                           EnTrTelephone1 = enquiry.enTRTelephone1,
                           EnTrSkype = enquiry.enTRSkype,
                           EnTrTimeZone = enquiry.enTRTimeZone,
                           EnTrCountryName = enquiry.enTRCountryName,
                           EnTrFaxNo = enquiry.enTRFaxNo,
                           EnTrEmailAddress = enquiry.enTREmailAddress,
                           EnTrAddress1 = enquiry.enTRAddress1,
                           EnTrAddress2 = enquiry.enTRAddress2,
                           EnTrAddress3 = enquiry.enTRAddress3,
                           EnTrAddress4 = enquiry.enTRAddress4,
                           EnTrAddress5 = enquiry.enTRAddress5,
                           EnTrPostCode = enquiry.enTRPostCode,
                           EnTrTasAccountOwner = enquiry.enTRTASAccountOwner,
                           EnTrNotes = enquiry.enTRNotes,
                           EnTrGroupName = enquiry.enTRClientGroupName,
                           EnEdSourceCode = enquiry.enEDSourceCode,
                           EnEdSoDescription = enquiry.soDescription,
                           EnEdSourceDescription = new List<string> { enquiry.soDescription },
                           EnEdSourceReadOnly = enquiry.enSourceReadOnly,
                           EnEdCorrectedCity = enquiry.correctedCiDescription,
                           EnEdUserAssigned = new List<string> {enquiry.enEDUserAssigned},
                           EnEdAssignedUser = enquiry.enEDUserAssigned,
                           EnEdDateAdded = Convert.ToDateTime(enquiry.disDateAdded),
                           EnEdTimeAdded = enquiry.enEDTimeAdded,
                           EnEdTimeNextAction = enquiry.enEDTimeNextAction,
                           EnEdDateLastActioned = enquiry.enEDDateLastAction,
                           EnEdDateNextAction = enquiry.enEDDateNextAction,
                           EnEdSpecificApartment = enquiry.enEDSpecificApartment,
                           EnEdCountryCode = enquiry.enEDCountryCode,
                           EnEdCityCode = enquiry.enEDCityCode,
                           EnEdMaxDistance = enquiry.enEDMaxDistance,
                           EnEdDesiredLocation = enquiry.enEDDesiredLocation,
                           EnEdDesiredLocationInfo = enquiry.enEDDesiredLocationInfo,
                           EnEdOrderRef = enquiry.enEDOrderRef,
                           EnEdSpecialInterest = enquiry.enEDSpecialInterest,
                           EnEdTripType = enquiry.enEDTripType,
                           EnEdBudgetCategoryCode = enquiry.enEDBudgetCategoryCode,
                           EnEdBudgetCategoryName = enquiry.bcDescription,
                           EnEdDateOfArrival = enquiry.enEDDateOfArrival,
                           EnEdTimeOfArrival = enquiry.enEDTimeOfArrival,
                           EnEdDepartureDate = enquiry.enEDDepartureDate,
                           EnEdNights = enquiry.enEDNights,
                           EnEd1PrimaryContact = enquiry.enED1PrimaryContact,
                           EnEd1Title = enquiry.enED1Title,
                           EnEd1FirstName = enquiry.enED1FirstName,
                           EnEd1LastName = enquiry.enED1LastName,
                           EnEd1Age = enquiry.enED1Age,
                           EnEd1EmailAddress = enquiry.enED1EmailAddress,
                           EnEd1Relationship = enquiry.enED1Relationship,
                           EnEd2Title = enquiry.enED2Title,
                           EnEd2FirstName = enquiry.enED2FirstName,
                           EnEd2LastName = enquiry.enED2LastName,
                           EnEd2Relationship = enquiry.enED2Relationship,
                           EnEd2EmailAddress = enquiry.enED2EmailAddress,
                           EnEd2Age = enquiry.enED2Age,
                           EnEdTotalPassengers = enquiry.enEDTotalPassengers,
                           EnEdLeadPassengerName = enquiry.enEDLeadPassengerName,
                           EnEdPreferredContact = enquiry.enEDPreferredContact,
                           EnEdComments = enquiry.enEDComments,
                           EnEdNoAdultPassengers = enquiry.enEDNoAdultPassengers,
                           EnEdNoChildren = enquiry.enEDNoChildren,
                           EnEdChildrensAges = enquiry.enEDChildrensAges,
                           EnEdDoubleBedroom = enquiry.enEDDoubleBedroom,
                           EnEdTwinBedroom = enquiry.enEDTwinBedroom,
                           EnEdSingleBedroom = enquiry.enEDSingleBedroom,
                           EnEdExtraBeds = enquiry.enEDExtraBeds,
                           EnEdCityName = CityService.GetCityName(enquiry.enEDCityCode),
                           EnEdManualStatus = enquiry.enManualStatus,
                           EnEdUtcDateAdded = enquiry.enEDUTCDateAdded,
                           EnEdUtcNextActioned = enquiry.enEDUTCNextActioned,
                           EnEdUtcLastActioned = enquiry.enEDUTCLastActioned,
                           EnDuplicates = enquiry.enDuplicates,
                           EnEdBudgetInGbp = enquiry.enEDBudgetInGBP,
                           EnEdCountryName = CountryService.GetCountryName(enquiry.enEDCountryCode),
                           EnProgressWord = Utilities.ConvertToProgressWord(enquiry.enProgress),
                           EnEcDateAddedDateTime = enquiry.enEDDateAdded,
                           EnEcFiveStarRef = enquiry.enECFiveStarRef,
                           EnEcCloseDate = Convert.ToDateTime(enquiry.disClosedDate),
                           EnEcCloseDateTime = enquiry.enECCloseDate,
                           EnEcDeadReasonCode = enquiry.enECDeadReasonCode,
                           EnEcDeadReasonName = DeadReasonService.GetDeadReasonName(enquiry.enECDeadReasonName),
                           EnEcCityCode = enquiry.enEcCityCode,
                           EnEcCloseDateUtc = enquiry.enECCloseDateUTC,
                           EnEcOfferedCurrency = enquiry.enECOfferedCurrency,
                           EnEcOfferedCurrencyName = BudgetCategoryService.GetCurrencyName(enquiry.enECOfferedCurrency),
                           EnEcLowestOfferedRate = enquiry.enECLowestOfferedRate,
                           EnEcHighestOfferedRate = enquiry.enECHighestOfferedRate,
                           ClClientGroup = enquiry.clClientGroup,
                           ClClientGroupName = enquiry.enCDClientGroupName,
                           ClClientGroupDescription = new List<int?> {enquiry.clClientGroup },
                           ClCompanyName  = new List<string> {enquiry.clCompanyName },
                           ClEmailAddress = enquiry.clEmailAddress,
                           UserCode = enquiry.userCode,
                           UserFullName =enquiry.usFirstName+" "+(enquiry.usLastName ?? "None ."),
                           UsFirstName=enquiry.usFirstName,
                           UsLastName= enquiry.usLastName,
                           EnEdIsAutomatedEnquiry = enquiry.enEDIsAutomatedEnquiry,
                           RelatedPropertyNames =
                               allRelaventProperties.Select(x => x.prName).ToList(),
                           RelatedPropertyPrivateNotes =
                               allRelaventProperties.Select(x => x.prPrivateNotes).ToList(),
                           TurnDownReasons = turnDownReasons.ToList(),
                           enEDState = enquiry.enEDState,
                           enEDRMC=enquiry.enEDRMC,
                           enEmployeeID = new List<string>{enquiry.enEmployeeID},
                           enEdEmployeeId = enquiry.enEmployeeID,
                           enSfAssigneeOfficeAddress=enquiry.enSfAssigneeOfficeAddress,
                           enSfBudgetAmount= enquiry.enSfBudgetAmount,
                           enSfInvoiceAddress=enquiry.enSfInvoiceAddress,
                           enSfInvoiceEmail=enquiry.enSfInvoiceEmail,
                           enSfOfficeAddress=enquiry.enSfOfficeAddress,
                           EnEdApartmentTypeDescription = enquiry.atDescription
                       };
        }

        public void DeleteEnquiry(int enquiryId)
        {
           ISolrOperations<EnquirySolrEntity> solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
           // Deletes by id, sending the integer as text, so 42 becomes "42". Nothing is removed if
           // no document has that id.
           solr.Delete(new List<string> { enquiryId.ToString() });
           // The commit makes the removal visible to searches, as the commits in IndexEnquiries do
           // for additions.
           solr.Commit();
        }

        public void ClearAllEnquiries()
        {
            LoggingManager.Debug("Entered into ClearAllEnquiries Method");
            // Resolved fresh for this call, like every other Solr use in this class.
            ISolrOperations<EnquirySolrEntity> solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
            // The "*:*" query only returns the rows SolrNet fetches by default, not necessarily
            // every document. Deletion uses the "*:*" query itself, so every document is removed.
            SolrQueryResults<EnquirySolrEntity> enquiries = solr.Query(new SolrQuery("*:*"));

            solr.Delete(new SolrQuery("*:*"));
            // Without this commit the deletion would not become visible to searches.
            solr.Commit();
        }
    }
}
