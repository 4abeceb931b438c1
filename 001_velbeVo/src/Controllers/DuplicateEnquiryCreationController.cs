using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Common;
using velbeVo.Dal.Models;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Anonymous access is allowed, so the only gate on these actions is the comparison against the
    /// "Token" app setting.
    /// </summary>
    [AllowAnonymous]
    public class DuplicateEnquiryCreationController : Controller
    {
        #region private variables

        /// <summary>
        /// This single static lock is shared by DuplicateEnquiries and FormSubmit. All duplication
        /// requests in this process run one at a time, which keeps the read-copy-save sequence of
        /// one request from interleaving with another's.
        /// </summary>
        private static readonly object Obj = new object();

        #endregion

        #region public methods

        /// <summary>
        /// Makes duplicatesCount copies of enquiry enCode and its properties. Returns the new
        /// references as "#N, #M", an empty string if none were made, or null on a bad token or
        /// error.
        /// </summary>
        public string DuplicateEnquiries(int enCode, int duplicatesCount, string token, string userName)
        {
            lock (Obj)
            {
                try
                {
                    LoggingManager.Info("Entered into duplicating the enquiry");
                    using (var velbevoEntities = new velbeVoEntities())
                    {
                        // A token mismatch falls through to the final return, so the caller gets
                        // null without any log entry.
                        if (token == ConfigurationManager.AppSettings["Token"])
                        {
                            // Only an empty string is replaced. A null userName stays null and is
                            // written into the tracking record as-is.
                            if (userName == "")
                            {
                                userName = "AutoUser";
                            }
                            string resultEnquiries = "";
                            // Zero or a negative count makes no copies and returns an empty
                            // string, not null.
                            while (duplicatesCount > 0)
                            {
                                var getEnquiry = velbevoEntities.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                                if (getEnquiry != null)
                                {
                                    // enEDDateAdded and enEDDateNextAction use the server's local
                                    // clock, while enEDDateLastActioned uses UTC. For example, at
                                    // 10:30 local the next action is set to 12:30 local. The
                                    // note's month name comes from the current culture because no
                                    // format provider is given.
                                    var duplicateEnquiry = new Enquiry
                                    {
                                        enCDCompanyName = getEnquiry.enCDCompanyName,
                                        enCDClientCode = getEnquiry.enCDClientCode,
                                        enCDTitle = getEnquiry.enCDTitle,
                                        enCDFirstName = getEnquiry.enCDFirstName,
                                        enCDLastName = getEnquiry.enCDLastName,
                                        enCDJobTitle = getEnquiry.enCDJobTitle,
                                        enCDAddress1 = getEnquiry.enCDAddress1,
                                        enCDAddress2 = getEnquiry.enCDAddress2,
                                        enCDAddress3 = getEnquiry.enCDAddress3,
                                        enCDAddress4 = getEnquiry.enCDAddress4,
                                        enCDAddress5 = getEnquiry.enCDAddress5,
                                        enCDPostCode = getEnquiry.enCDPostCode,
                                        enCDEmailAddress = getEnquiry.enCDEmailAddress,
                                        enCDSkype = getEnquiry.enCDSkype,
                                        enCDTelephone1 = getEnquiry.enCDTelephone1,
                                        enCDTASAccountOwner = getEnquiry.enCDTASAccountOwner,
                                        enCDGroupContact = getEnquiry.enCDGroupContact,
                                        enCDNotes = getEnquiry.enCDNotes,
                                        enEDSourceCode = getEnquiry.enEDSourceCode,
                                        enEDUserAssigned = getEnquiry.enEDUserAssigned,
                                        enProgress = getEnquiry.enProgress,
                                        enEDPreferredContact = getEnquiry.enEDPreferredContact,
                                        enEDOrderRef = getEnquiry.enEDOrderRef,
                                        enEDSpecialInterest = getEnquiry.enEDSpecialInterest,
                                        enEDDateAdded = DateTime.Today,
                                        enEDTripType = getEnquiry.enEDTripType,
                                        enEDApartmentTypeCode = getEnquiry.enEDApartmentTypeCode,
                                        enEDDateLastActioned = DateTime.UtcNow,
                                        enEDDateNextAction = DateTime.Now.AddHours(2),
                                        enEDBudgetCategoryCode = getEnquiry.enEDBudgetCategoryCode,
                                        enEDBudgetAmount = getEnquiry.enEDBudgetAmount,
                                        enEDBudgetCurrency = getEnquiry.enEDBudgetCurrency,
                                        enEDRMC = getEnquiry.enEDRMC,
                                        enEDCountryCode = getEnquiry.enEDCountryCode,
                                        enEDCorrectedCity = getEnquiry.enEDCorrectedCity,
                                        enEDCityName = getEnquiry.enEDCityName,
                                        enEDCityCode = getEnquiry.enEDCityCode,
                                        enGroupName = getEnquiry.enGroupName,
                                        enEDTimeOfArrival = getEnquiry.enEDTimeOfArrival,
                                        enEDMaxDistance = getEnquiry.enEDMaxDistance,
                                        enEDDesiredLocationInfo = getEnquiry.enEDDesiredLocationInfo,
                                        enManualStatus = getEnquiry.enManualStatus,
                                        enEDDateOfArrival = getEnquiry.enEDDateOfArrival,
                                        enEDDepartureDate = getEnquiry.enEDDepartureDate,
                                        enEDNights = getEnquiry.enEDNights,
                                        enEDState = getEnquiry.enEDState,
                                        enCDClientGroup = getEnquiry.enCDClientGroup,
                                        enCDTimeZone = getEnquiry.enCDTimeZone,
                                        enCDCountryCode = getEnquiry.enCDCountryCode,
                                        enCDFaxNo = getEnquiry.enCDFaxNo,
                                        enEDSpecificApartment = getEnquiry.enEDSpecificApartment,
                                        enCDPrimaryContact = getEnquiry.enCDPrimaryContact,
                                        enEDCorrectedCityCode = getEnquiry.enEDCorrectedCityCode,
                                        enEnquiryNotes = "Duplicate of enquiry #" + getEnquiry.enCode + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC"
                                    };
                                    velbevoEntities.Enquiries.Add(duplicateEnquiry);
                                    // enCode is not set in the initializer above. The code relies
                                    // on SaveChanges filling it in, so this save has to come
                                    // before the tracking record, the re-read and the property
                                    // copies, all of which use duplicateEnquiry.enCode.
                                    velbevoEntities.SaveChanges();
                                    // Tracking uses its own context and swallows its own errors,
                                    // so a failed tracking insert does not stop the duplication.
                                    InsertTrackingEntries(duplicateEnquiry.enCode, getEnquiry.enCode, userName);
                                    // This re-reads the saved copy. A null result stops the loop
                                    // without counting this copy.
                                    var enquiry = velbevoEntities.Enquiries.FirstOrDefault(x => x.enCode == duplicateEnquiry.enCode);
                                    // Properties are read by the source's enCode on every pass.
                                    // Copies made in earlier passes point at their own enCode, so
                                    // they are never copied again.
                                    var properties = velbevoEntities.Properties.Where(x => x.prEnCode == getEnquiry.enCode).ToList();

                                    if (enquiry != null)
                                    {
                                        // For example, three copies give "#101, #102, #103".
                                        resultEnquiries = (resultEnquiries == "") ? ("#" + enquiry.enCode) : (resultEnquiries + ", #" + enquiry.enCode);
                                        foreach (var property in properties)
                                        {
                                            var enProperty = new Property
                                            {
                                                prEnCode = enquiry.enCode,
                                                prCurrentProposal = property.prCurrentProposal,
                                                prTASID = property.prTASID,
                                                prFiveWinID = property.prFiveWinID,
                                                prPropertyCode = property.prPropertyCode,
                                                prName = property.prName,
                                                prShortDescription = property.prShortDescription,
                                                prLongDescription = property.prLongDescription,
                                                prPropertyPopUpHTML = property.prPropertyPopUpHTML,
                                                prSearchFilterID = property.prSearchFilterID,
                                                prDateAdded = property.prDateAdded,
                                                prStatus = property.prStatus,
                                                prGeneralNotes = property.prGeneralNotes,
                                                prCurrencyID = property.prCurrencyID,
                                                prContactDetails = property.prContactDetails,
                                                prClientRequestedDate = property.prClientRequestedDate,
                                                prOfferDetails = property.prOfferDetails,
                                                prCancellationPolicy = property.prCancellationPolicy,
                                                prTaxIncluded = property.prTaxIncluded,
                                                prTaxRate = property.prTaxRate,
                                                prHeldUntilDate = property.prHeldUntilDate,
                                                prPropertyImageUrl = property.prPropertyImageUrl,
                                                prHasLandLordUpdated = property.prHasLandLordUpdated,
                                                prTaxAppliedAllNights = property.prTaxAppliedAllNights,
                                                prTaxNotes = property.prTaxNotes,
                                                prCommissionIncluded = property.prCommissionIncluded,
                                                prHolderName = property.prHolderName,
                                                prInternalReference = property.prInternalReference,
                                                prTelephoneNumber = property.prTelephoneNumber,
                                                prCurrency = property.prCurrency,
                                                prApartmentType = property.prApartmentType,
                                                prCancellationPolicyUpdated = property.prCancellationPolicyUpdated,
                                                prRatePerNight = property.prRatePerNight,
                                                prOfferNoteUpdated = property.prOfferNoteUpdated,
                                                prTaxUpdated = property.prTaxUpdated,
                                                prTaxRateUpdated = property.prTaxRateUpdated,
                                                prHeldUntilUpdated = property.prHeldUntilUpdated,
                                                prApartmentTypeUpdated = property.prApartmentTypeUpdated,
                                                prNameUpdated = property.prNameUpdated,
                                                prTaxNotesUpdated = property.prTaxNotesUpdated,
                                                prTaxAppliedUpdated = property.prTaxAppliedUpdated,
                                                prReferenceUpdated = property.prReferenceUpdated,
                                                prCommissionIncludedUpdated = property.prCommissionIncludedUpdated,
                                                prTelephoneUpdated = property.prTelephoneUpdated,
                                                prRatePerNightUpdated = property.prRatePerNightUpdated,
                                                prPrivateNotes = property.prPrivateNotes,
                                                prPrice = property.prPrice,
                                                prPriority = property.prPriority,
                                                prHeldUntilUTC = property.prHeldUntilUTC,
                                                prUTCDateAdded = property.prUTCDateAdded,
                                                prAvailabilityStatus = property.prAvailabilityStatus,
                                                prUpdatedDateTime = property.prUpdatedDateTime,
                                                prRealPropertyName = property.prRealPropertyName,
                                                prNotes = property.prNotes,
                                                prEarlyTerminationPolicy = property.prEarlyTerminationPolicy,
                                                prSecurityDeposit = property.prSecurityDeposit,
                                                prParking = property.prParking,
                                                prPaymentTerms = property.prPaymentTerms,
                                                prDepositPolicy = property.prDepositPolicy,
                                                prHeldUntilTimeInHours = property.prHeldUntilTimeInHours,
                                                prTomsTaxIncluded = property.prTomsTaxIncluded,
                                                prTomsTaxUpdated = property.prTomsTaxUpdated,
                                                prChainName = property.prChainName
                                            };
                                            velbevoEntities.Properties.Add(enProperty);
                                            // Each property is saved one at a time. If a save
                                            // throws partway through, the enquiry and the
                                            // properties saved so far stay in the database, the
                                            // catch below logs the error, and the method returns
                                            // null as if nothing had been created.
                                            velbevoEntities.SaveChanges();
                                        }
                                        var solrobj = new SolrService();
                                        // The copy is handed to SolrService only after all its
                                        // properties are saved.
                                        solrobj.AddEnquiry(enquiry.enCode);
                                        // The count is decremented only after a copy and its
                                        // properties are fully saved.
                                        duplicatesCount--;
                                    }
                                    else
                                    {
                                        // The copy is already saved at this point but has no
                                        // properties or index entry yet. Breaking here leaves
                                        // duplicatesCount unchanged.
                                        break;
                                    }
                                }
                                else
                                {
                                    // A missing source stops the loop. Whatever was built so far
                                    // is returned, which is empty if the source never existed.
                                    break;
                                }
                            }
                            // The context is disposed when this return leaves the using block.
                            return resultEnquiries;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Copies saved before the exception stay in the database. Only the returned
                    // list is lost.
                    LoggingManager.Error("Error occurred while duplicating the enquiry with exception: " + exception);
                }
            }
            // Null means a token mismatch or an exception, never "nothing to copy".
            return null;
        }

        /// <summary>
        /// The method is public but not routable as an action. It writes one audit record on the
        /// new enquiry pointing back to the source.
        /// </summary>
        [NonAction]
        public void InsertTrackingEntries(int enCode, int prevRef, string userName)
        {
            try
            {
                LoggingManager.Info("entered into InsertTrackingEntries of duplicating enquiry with encode " + enCode);
                // A separate context, so this record is saved independently of the caller's
                // pending changes.
                var velbevoEntities = new velbeVoEntities();
                // Date and time are stamped from the local clock, while the description uses UTC.
                // For example, the description reads "Enquiry duplicated from #1200 by AutoUser at
                // ... UTC".
                var enTrackerRecord = new TrackingRecord
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = System.DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = "Enquiry duplicated from #" + prevRef + " by " + userName + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC"
                };
                velbevoEntities.TrackingRecords.Add(enTrackerRecord);
                velbevoEntities.SaveChanges();
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while inserting tracking entries in NewEnquiryCreation with exception: " + exception);
            }
        }

        /// <summary>
        /// Writes one summary record on the source enquiry, for example "3 duplicates were created
        /// with enquiry reference numbers #101, #102, #103 by AutoUser". No total is posted by
        /// DuplicateEnquiries, only by FormSubmit.
        /// </summary>
        [NonAction]
        public void PostDuplicateTrackingEntry(string enquiries, int enCode, int count, string userName)
        {
            LoggingManager.Info("Entered into CreateDuplicateEnquiries Method");
            try
            {
                var velbevoEntities = new velbeVoEntities();
                var enTrackerRecord = new TrackingRecord
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = System.DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = count + " duplicates were created with enquiry reference numbers " + enquiries + " by " + userName
                };
                velbevoEntities.TrackingRecords.Add(enTrackerRecord);
                velbevoEntities.SaveChanges();
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in PostDuplicateTrackingEntry with exception: " + exception);
            }
        }

        /// <summary>
        /// This is the form-post variant of DuplicateEnquiries. It reads EnquiryReference,
        /// DuplicatesCount and UserName from the form and also posts a summary tracking entry on
        /// the source.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public JsonResult FormSubmit(FormCollection collection)
        {
            lock (Obj)
            {
                try
                {
                    LoggingManager.Info("Entered into form submit method for creating duplicate enquiries");
                    int enCode = 0, duplicatesCount = 0, tempDupCount = 0;
                    string userName = "";
                    var velbevoEntities = new velbeVoEntities();
                    string resultEnquiries = "";
                    // Contains on AllKeys is a case-sensitive match, so the key must be exactly
                    // "Token". The other fields below are matched ignoring case. If the setting or
                    // the key is absent, nothing is created and the method returns null.
                    if (collection.AllKeys.Contains("Token") && collection["Token"] == ConfigurationManager.AppSettings["Token"])
                    {
                        var details = new List<EnquiryDetails>();
                        LoggingManager.Info("getting all key value pairs in form submit");
                        // When a field name repeats, the later pair's value wins in the loop
                        // below.
                        foreach (var key in collection.AllKeys)
                        {
                            var d = new EnquiryDetails
                            {
                                FieldName = key,
                                FieldValue = collection[key]
                            };
                            details.Add(d);

                        }
                        foreach (var detail in details)
                        {
                            if (string.Equals(detail.FieldName, "EnquiryReference", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // int.Parse throws on a missing, non-numeric or multi-valued
                                // field, because a repeated key comes back comma-joined. The catch
                                // below turns that into a null result before any enquiry is
                                // created. A missing EnquiryReference leaves enCode at 0.
                                enCode = int.Parse(detail.FieldValue);
                                LoggingManager.Info("EnquiryReference in DuplicateEnquiryCreation is: " + enCode);
                            }
                            else if (string.Equals(detail.FieldName, "DuplicatesCount", StringComparison.InvariantCultureIgnoreCase))
                            {
                                duplicatesCount = int.Parse(detail.FieldValue);
                                // This keeps the requested count unchanged while duplicatesCount
                                // is decremented by the loop, so the summary at the end can work
                                // out how many copies were made.
                                tempDupCount = int.Parse(detail.FieldValue);
                                LoggingManager.Info("DuplicatesCount in DuplicateEnquiryCreation is: " + duplicatesCount);
                            }
                            else if (string.Equals(detail.FieldName, "UserName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                userName = detail.FieldValue;
                                LoggingManager.Info("UserName in DuplicateEnquiryCreation is: " + userName);
                            }
                        }
                        LoggingManager.Info("Entered into duplicating the enquiry");
                        // The same default as DuplicateEnquiries; null cannot reach here because
                        // the form indexer returned a value.
                        if (userName == "")
                        {
                            userName = "AutoUser";
                        }
                        // Zero or a negative count skips the loop. The summary is still posted
                        // with count 0 and an empty list, and the result reports "Success".
                        while (duplicatesCount > 0)
                        {
                            var getEnquiry = velbevoEntities.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                            if (getEnquiry != null)
                            {
                                var duplicateEnquiry = new Enquiry
                                {
                                    enCDCompanyName = getEnquiry.enCDCompanyName,
                                    enCDClientCode = getEnquiry.enCDClientCode,
                                    enCDTitle = getEnquiry.enCDTitle,
                                    enCDFirstName = getEnquiry.enCDFirstName,
                                    enCDLastName = getEnquiry.enCDLastName,
                                    enCDJobTitle = getEnquiry.enCDJobTitle,
                                    enCDAddress1 = getEnquiry.enCDAddress1,
                                    enCDAddress2 = getEnquiry.enCDAddress2,
                                    enCDAddress3 = getEnquiry.enCDAddress3,
                                    enCDAddress4 = getEnquiry.enCDAddress4,
                                    enCDAddress5 = getEnquiry.enCDAddress5,
                                    enCDPostCode = getEnquiry.enCDPostCode,
                                    enCDEmailAddress = getEnquiry.enCDEmailAddress,
                                    enCDSkype = getEnquiry.enCDSkype,
                                    enCDTelephone1 = getEnquiry.enCDTelephone1,
                                    enCDTASAccountOwner = getEnquiry.enCDTASAccountOwner,
                                    enCDGroupContact = getEnquiry.enCDGroupContact,
                                    enCDNotes = getEnquiry.enCDNotes,
                                    enEDSourceCode = getEnquiry.enEDSourceCode,
                                    enEDUserAssigned = getEnquiry.enEDUserAssigned,
                                    enProgress = getEnquiry.enProgress,
                                    enEDPreferredContact = getEnquiry.enEDPreferredContact,
                                    enEDOrderRef = getEnquiry.enEDOrderRef,
                                    enEDSpecialInterest = getEnquiry.enEDSpecialInterest,
                                    enEDDateAdded = DateTime.Today,
                                    enEDTripType = getEnquiry.enEDTripType,
                                    enEDApartmentTypeCode = getEnquiry.enEDApartmentTypeCode,
                                    enEDDateLastActioned = DateTime.UtcNow,
                                    enEDDateNextAction = DateTime.Now.AddHours(2),
                                    enEDBudgetCategoryCode = getEnquiry.enEDBudgetCategoryCode,
                                    enEDBudgetAmount = getEnquiry.enEDBudgetAmount,
                                    enEDBudgetCurrency = getEnquiry.enEDBudgetCurrency,
                                    enEDRMC = getEnquiry.enEDRMC,
                                    enEDCountryCode = getEnquiry.enEDCountryCode,
                                    enEDCorrectedCity = getEnquiry.enEDCorrectedCity,
                                    enEDCityName = getEnquiry.enEDCityName,
                                    enEDCityCode = getEnquiry.enEDCityCode,
                                    enGroupName = getEnquiry.enGroupName,
                                    enEDTimeOfArrival = getEnquiry.enEDTimeOfArrival,
                                    enEDMaxDistance = getEnquiry.enEDMaxDistance,
                                    enEDDesiredLocationInfo = getEnquiry.enEDDesiredLocationInfo,
                                    enManualStatus = getEnquiry.enManualStatus,
                                    enEDDateOfArrival = getEnquiry.enEDDateOfArrival,
                                    enEDDepartureDate = getEnquiry.enEDDepartureDate,
                                    enEDNights = getEnquiry.enEDNights,
                                    enEDState = getEnquiry.enEDState,
                                    enCDClientGroup = getEnquiry.enCDClientGroup,
                                    enCDTimeZone = getEnquiry.enCDTimeZone,
                                    enCDCountryCode = getEnquiry.enCDCountryCode,
                                    enCDFaxNo = getEnquiry.enCDFaxNo,
                                    enEDSpecificApartment = getEnquiry.enEDSpecificApartment,
                                    enCDPrimaryContact = getEnquiry.enCDPrimaryContact,
                                    enEDCorrectedCityCode = getEnquiry.enEDCorrectedCityCode,
                                    enEnquiryNotes = "Duplicate of enquiry #" + getEnquiry.enCode + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC"
                                };
                                velbevoEntities.Enquiries.Add(duplicateEnquiry);
                                velbevoEntities.SaveChanges();
                                InsertTrackingEntries(duplicateEnquiry.enCode, getEnquiry.enCode, userName);
                                var enquiry = velbevoEntities.Enquiries.FirstOrDefault(x => x.enCode == duplicateEnquiry.enCode);
                                var properties = velbevoEntities.Properties.Where(x => x.prEnCode == getEnquiry.enCode).ToList();

                                if (enquiry != null)
                                {
                                    // The running list is logged after each copy, so the log shows
                                    // progress even if a later step fails.
                                    resultEnquiries = (resultEnquiries == "") ? ("#" + enquiry.enCode) : (resultEnquiries + ", #" + enquiry.enCode);
                                    LoggingManager.Info("Enquiries: " + resultEnquiries);
                                    foreach (var property in properties)
                                    {
                                        LoggingManager.Info("Inserting proeprty data for enquiry " + enquiry.enCode);
                                        var enProperty = new Property
                                        {
                                            prEnCode = enquiry.enCode,
                                            prCurrentProposal = property.prCurrentProposal,
                                            prTASID = property.prTASID,
                                            prFiveWinID = property.prFiveWinID,
                                            prPropertyCode = property.prPropertyCode,
                                            prName = property.prName,
                                            prShortDescription = property.prShortDescription,
                                            prLongDescription = property.prLongDescription,
                                            prPropertyPopUpHTML = property.prPropertyPopUpHTML,
                                            prSearchFilterID = property.prSearchFilterID,
                                            prDateAdded = property.prDateAdded,
                                            prStatus = property.prStatus,
                                            prGeneralNotes = property.prGeneralNotes,
                                            prCurrencyID = property.prCurrencyID,
                                            prContactDetails = property.prContactDetails,
                                            prClientRequestedDate = property.prClientRequestedDate,
                                            prOfferDetails = property.prOfferDetails,
                                            prCancellationPolicy = property.prCancellationPolicy,
                                            prTaxIncluded = property.prTaxIncluded,
                                            prTaxRate = property.prTaxRate,
                                            prHeldUntilDate = property.prHeldUntilDate,
                                            prPropertyImageUrl = property.prPropertyImageUrl,
                                            prHasLandLordUpdated = property.prHasLandLordUpdated,
                                            prTaxAppliedAllNights = property.prTaxAppliedAllNights,
                                            prTaxNotes = property.prTaxNotes,
                                            prCommissionIncluded = property.prCommissionIncluded,
                                            prHolderName = property.prHolderName,
                                            prInternalReference = property.prInternalReference,
                                            prTelephoneNumber = property.prTelephoneNumber,
                                            prCurrency = property.prCurrency,
                                            prApartmentType = property.prApartmentType,
                                            prCancellationPolicyUpdated = property.prCancellationPolicyUpdated,
                                            prRatePerNight = property.prRatePerNight,
                                            prOfferNoteUpdated = property.prOfferNoteUpdated,
                                            prTaxUpdated = property.prTaxUpdated,
                                            prTaxRateUpdated = property.prTaxRateUpdated,
                                            prHeldUntilUpdated = property.prHeldUntilUpdated,
                                            prApartmentTypeUpdated = property.prApartmentTypeUpdated,
                                            prNameUpdated = property.prNameUpdated,
                                            prTaxNotesUpdated = property.prTaxNotesUpdated,
                                            prTaxAppliedUpdated = property.prTaxAppliedUpdated,
                                            prReferenceUpdated = property.prReferenceUpdated,
                                            prCommissionIncludedUpdated = property.prCommissionIncludedUpdated,
                                            prTelephoneUpdated = property.prTelephoneUpdated,
                                            prRatePerNightUpdated = property.prRatePerNightUpdated,
                                            prPrivateNotes = property.prPrivateNotes,
                                            prPrice = property.prPrice,
                                            prPriority = property.prPriority,
                                            prHeldUntilUTC = property.prHeldUntilUTC,
                                            prUTCDateAdded = property.prUTCDateAdded,
                                            prAvailabilityStatus = property.prAvailabilityStatus,
                                            prUpdatedDateTime = property.prUpdatedDateTime,
                                            prRealPropertyName = property.prRealPropertyName,
                                            prNotes = property.prNotes,
                                            prEarlyTerminationPolicy = property.prEarlyTerminationPolicy,
                                            prSecurityDeposit = property.prSecurityDeposit,
                                            prParking = property.prParking,
                                            prPaymentTerms = property.prPaymentTerms,
                                            prDepositPolicy = property.prDepositPolicy,
                                            prHeldUntilTimeInHours = property.prHeldUntilTimeInHours,
                                            prTomsTaxIncluded = property.prTomsTaxIncluded,
                                            prTomsTaxUpdated = property.prTomsTaxUpdated,
                                            prChainName = property.prChainName
                                        };
                                        velbevoEntities.Properties.Add(enProperty);
                                        velbevoEntities.SaveChanges();
                                    }
                                    var solrobj = new SolrService();
                                    solrobj.AddEnquiry(enquiry.enCode);
                                    duplicatesCount--;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // The source missing on the first pass returns null with no
                                // summary record. If it disappears after some copies were made,
                                // the loop stops and the summary still records the partial list.
                                if (resultEnquiries == "")
                                {
                                    return null;
                                }
                                break;
                            }
                        }
                        // The count is requested minus remaining. For example, 5 requested, with
                        // the source gone after 2 copies, gives 5 - 3 = 2. A copy saved but not
                        // re-read is not counted, because the decrement never ran for it.
                        PostDuplicateTrackingEntry(resultEnquiries, enCode, tempDupCount - duplicatesCount, userName);
                        // The client reads "dataone" for the status and "datatwo" for the list of
                        // new references.
                        return Json(new { dataone = "Success", datatwo = resultEnquiries });
                    }
                }
                catch (Exception exception)
                {
                    LoggingManager.Error("Error occurred in FormSubmit method while creating duplicate enquiry with enquiry " + exception);
                }
            }
            // A null JsonResult gives an empty response body. This covers both a bad token and an
            // exception.
            return null;
        }
        #endregion

        #region public class

        /// <summary>
        /// Holds one posted form key and its value while the fields are scanned.
        /// </summary>
        public class EnquiryDetails
        {
            public string FieldName { get; set; }
            public string FieldValue { get; set; }
        }

        #endregion
    }
}
