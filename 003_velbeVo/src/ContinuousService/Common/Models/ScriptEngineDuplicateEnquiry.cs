/*
 * Copies an existing enquiry a set number of times from within a script. The constructor keeps two
 * XML attributes as raw strings, and Execute parses them. On each pass, Execute re-reads the
 * source enquiry and inserts a copy with reset dates and a marker note. It then writes a tracking
 * record on the copy through InsertTrackingEntries, copies every property row of the source onto
 * the copy, and indexes the copy through SolrService. After the loop, PostDuplicateTrackingEntry
 * writes one summary record on the source that lists the new references. Each tracking method
 * opens its own context, separate from the one Execute uses.
 */
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.SearchLibrary.Solr;
using log4net;
using SolrNet;
using System;
using System.Data.Entity;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineDuplicateEnquiry : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        /// <summary>
        /// Kept as raw attribute text. It is parsed only in Execute, so a missing or non-numeric
        /// value fails there and not when the script is loaded.
        /// </summary>
        public string EnquiryReference { get; set; }
        /// <summary>
        /// Also raw text, parsed twice in Execute: once into the working counter and once into the
        /// requested total.
        /// </summary>
        public string DuplicatesCount { get; set; }
        public ScriptEngineDuplicateEnquiry(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            // When the attribute is absent the property stays null, and int.Parse in Execute then
            // throws ArgumentNullException.
            if (xmlNode.Attributes?["EnquiryReference"] != null)
            {
                EnquiryReference = xmlNode.Attributes["EnquiryReference"].Value;
            }
            if (xmlNode.Attributes?["DuplicatesCount"] != null)
            {
                DuplicatesCount = xmlNode.Attributes["DuplicatesCount"].Value;
            }
        }
        public override void Execute(ScriptContext scriptContext)
        {
            // Execute has no try/catch, so a FormatException or ArgumentNullException from this
            // parse, or from the two below, leaves Execute before any copy is made.
            var enCode = int.Parse(EnquiryReference);
            // count is decremented per copy, so requestedCount - count is the number made, for the
            // summary record; a zero or negative count makes no copies.
            int count = int.Parse(DuplicatesCount);
            // A second parse of the same text, so this value stays fixed while count goes down.
            var requestedCount = int.Parse(DuplicatesCount);
            // Written as the user code and inside the description text of both the per-copy and
            // the summary tracking records.
            var username = "AutoUser";
            // Collects the new references as a comma-separated list. It stays empty if no copy is
            // made.
            var enquiries = "";
            // One context serves the whole run: the source lookups, the inserted copies and their
            // property rows.
            var db = new velbeVoEntities();
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Info("Entered into GetActionTabScripts Method");
            while (count > 0)
            {
                // The source is looked up again on each pass by the parsed reference. A copy gets
                // a new enCode, so it never matches this lookup.
                var enq = db.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                // If the source is missing, the else branch breaks out at once. Example: a request
                // of 3 for a missing enquiry leaves count at 3, so the summary reports 3 - 3 = 0
                // duplicates with an empty list.
                if (enq != null)
                {
                    // enCode is not set here; it is read back after SaveChanges. Most fields are
                    // copied as they are, but the dates are reset: added is today's local date,
                    // last actioned is the current UTC time, and next action is local time plus
                    // two hours. The enquiry notes are replaced by the marker text, while
                    // enCDNotes is copied.
                    var enquiry = new Dal.Models.Enquiry()
                    {

                        enCDCompanyName = enq.enCDCompanyName,
                        enCDClientCode = enq.enCDClientCode,
                        enCDTitle = enq.enCDTitle,
                        enCDFirstName = enq.enCDFirstName,
                        enCDLastName = enq.enCDLastName,
                        enCDJobTitle = enq.enCDJobTitle,
                        enCDAddress1 = enq.enCDAddress1,
                        enCDAddress2 = enq.enCDAddress2,
                        enCDAddress3 = enq.enCDAddress3,
                        enCDAddress4 = enq.enCDAddress4,
                        enCDAddress5 = enq.enCDAddress5,
                        enCDPostCode = enq.enCDPostCode,
                        enCDEmailAddress = enq.enCDEmailAddress,
                        enCDSkype = enq.enCDSkype,
                        enCDTelephone1 = enq.enCDTelephone1,
                        enCDTASAccountOwner = enq.enCDTASAccountOwner,
                        enCDGroupContact = enq.enCDGroupContact,

                        enCDNotes = enq.enCDNotes,
                        enEDSourceCode = enq.enEDSourceCode,
                        enEDUserAssigned = enq.enEDUserAssigned,
                        enProgress = enq.enProgress,
                        enEDPreferredContact = enq.enEDPreferredContact,
                        enEDOrderRef = enq.enEDOrderRef,
                        enEDSpecialInterest = enq.enEDSpecialInterest,
                        enEDDateAdded = DateTime.Today,
                        enEDTripType = enq.enEDTripType,
                        enEDApartmentTypeCode = enq.enEDApartmentTypeCode,
                        enEDDateLastActioned = DateTime.UtcNow,
                        enEDDateNextAction = DateTime.Now.AddHours(2),
                        enEDBudgetCategoryCode = enq.enEDBudgetCategoryCode,
                        enEDBudgetAmount = enq.enEDBudgetAmount,
                        enEDBudgetCurrency = enq.enEDBudgetCurrency,
                        enEDRMC = enq.enEDRMC,
                        enEDCountryCode = enq.enEDCountryCode,
                        enEDCorrectedCity = enq.enEDCorrectedCity,
                        enEDCityName = enq.enEDCityName,
                        enGroupName = enq.enGroupName,
                        enEDTimeOfArrival = enq.enEDTimeOfArrival,
                        enEDMaxDistance = enq.enEDMaxDistance,
                        enEDDesiredLocationInfo = enq.enEDDesiredLocationInfo,
                        enManualStatus = enq.enManualStatus,
                        enEDDateOfArrival = enq.enEDDateOfArrival,
                        enEDDepartureDate = enq.enEDDepartureDate,
                        enEDNights = enq.enEDNights,
                        enEDState = enq.enEDState,
                        enCDClientGroup = enq.enCDClientGroup,
                        enCDTimeZone = enq.enCDTimeZone,
                        enCDCountryCode = enq.enCDCountryCode,
                        enCDFaxNo = enq.enCDFaxNo,
                        enEDSpecificApartment = enq.enEDSpecificApartment,
                        enCDPrimaryContact = enq.enCDPrimaryContact,
                        enEDCorrectedCityCode = enq.enEDCorrectedCityCode,

                        enEnquiryNotes = "Duplicate of enquiry #" + enq.enCode.ToString() + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC",

                    };
                    db.Enquiries.Add(enquiry);
                    // The save comes before the tracking call and the property copies, because
                    // both of them need the copy's enCode.
                    db.SaveChanges();
                    // Tracking failures are logged inside InsertTrackingEntries and not rethrown,
                    // so the copy goes on without its record.
                    InsertTrackingEntries(enquiry.enCode, enq.enCode, username);
                    // The re-read copy gates the rest of the pass: the reference list, the
                    // property copies, Solr indexing and the decrement.
                    var savedCopy = db.Enquiries.FirstOrDefault(x => x.enCode == enquiry.enCode);
                    // The source's property rows are read before the copy gets any, so each pass
                    // copies only the source's own rows.
                    var properties = db.Properties.Where(x => x.prEnCode == enq.enCode).ToList();
                    if (savedCopy != null)
                    {
                        // Example: copies 501 and then 502 build "#501" and then "#501, #502".
                        enquiries = enquiries == "" ? "#" + savedCopy.enCode.ToString() : enquiries + ", #" + savedCopy.enCode.ToString();
                        foreach (var prop in properties)
                        {
                            // Each property row is rebound to the new enquiry through prEnCode.
                            // Every other field, including its dates and status, is copied
                            // unchanged.
                            var property = new Dal.Models.Property()
                            {
                                prEnCode = savedCopy.enCode,
                                prCurrentProposal = prop.prCurrentProposal,
                                prTASID = prop.prTASID,
                                prFiveWinID = prop.prFiveWinID,
                                prPropertyCode = prop.prPropertyCode,
                                prName = prop.prName,
                                prShortDescription = prop.prShortDescription,
                                prLongDescription = prop.prLongDescription,
                                prPropertyPopUpHTML = prop.prPropertyPopUpHTML,
                                prSearchFilterID = prop.prSearchFilterID,
                                prDateAdded = prop.prDateAdded,
                                prStatus = prop.prStatus,
                                prGeneralNotes = prop.prGeneralNotes,
                                prCurrencyID = prop.prCurrencyID,
                                prContactDetails = prop.prContactDetails,
                                prClientRequestedDate = prop.prClientRequestedDate,
                                prOfferDetails = prop.prOfferDetails,
                                prCancellationPolicy = prop.prCancellationPolicy,
                                prTaxIncluded = prop.prTaxIncluded,
                                prTaxRate = prop.prTaxRate,
                                prHeldUntilDate = prop.prHeldUntilDate,
                                prPropertyImageUrl = prop.prPropertyImageUrl,
                                prHasLandLordUpdated = prop.prHasLandLordUpdated,
                                prTaxAppliedAllNights = prop.prTaxAppliedAllNights,
                                prTaxNotes = prop.prTaxNotes,
                                prCommissionIncluded = prop.prCommissionIncluded,
                                prHolderName = prop.prHolderName,
                                prInternalReference = prop.prInternalReference,
                                prTelephoneNumber = prop.prTelephoneNumber,
                                prCurrency = prop.prCurrency,
                                prApartmentType = prop.prApartmentType,
                                prCancellationPolicyUpdated = prop.prCancellationPolicyUpdated,
                                prRatePerNight = prop.prRatePerNight,
                                prOfferNoteUpdated = prop.prOfferNoteUpdated,
                                prTaxUpdated = prop.prTaxUpdated,
                                prTaxRateUpdated = prop.prTaxRateUpdated,
                                prHeldUntilUpdated = prop.prHeldUntilUpdated,
                                prApartmentTypeUpdated = prop.prApartmentTypeUpdated,
                                prNameUpdated = prop.prNameUpdated,
                                prTaxNotesUpdated = prop.prTaxNotesUpdated,
                                prTaxAppliedUpdated = prop.prTaxAppliedUpdated,
                                prReferenceUpdated = prop.prReferenceUpdated,
                                prCommissionIncludedUpdated = prop.prCommissionIncludedUpdated,
                                prTelephoneUpdated = prop.prTelephoneUpdated,
                                prRatePerNightUpdated = prop.prRatePerNightUpdated,
                                prPrivateNotes = prop.prPrivateNotes,
                                prPrice = prop.prPrice,
                                prPriority = prop.prPriority,
                                prHeldUntilUTC = prop.prHeldUntilUTC,
                                prUTCDateAdded = prop.prUTCDateAdded,
                                prAvailabilityStatus = prop.prAvailabilityStatus,
                                prUpdatedDateTime = prop.prUpdatedDateTime,
                                prRealPropertyName = prop.prRealPropertyName,
                                prNotes = prop.prNotes,
                                prEarlyTerminationPolicy = prop.prEarlyTerminationPolicy,
                                prSecurityDeposit = prop.prSecurityDeposit,
                                prParking = prop.prParking,
                                prPaymentTerms = prop.prPaymentTerms,
                                prDepositPolicy = prop.prDepositPolicy,
                                prHeldUntilTimeInHours = prop.prHeldUntilTimeInHours,
                                prTomsTaxIncluded = prop.prTomsTaxIncluded,
                                prTomsTaxUpdated = prop.prTomsTaxUpdated,
                                prChainName = prop.prChainName,

                            };
                            db.Properties.Add(property);
                            // Rows are saved one at a time, so an exception partway through leaves
                            // the earlier rows saved and ends Execute.
                            db.SaveChanges();
                        }
                        var service = new SolrService();
                        // The copy is indexed only after all its property rows are saved.
                        service.AddEnquiry(savedCopy.enCode);
                        // count only goes down when the re-read copy is found; if savedCopy were
                        // null the loop would make another copy on the next pass.
                        count--;
                    }

                }
                else
                {
                    break;
                }
            }

            // Reports the number actually created against the source enquiry.
            PostDuplicateTrackingEntry(enquiries, enCode, requestedCount - count, username);
        }
        /// <summary>
        /// Writes one status "L" record on the source enquiry. Example: 3 copies made give "3
        /// duplicates were created with enquiry reference numbers #501, #502, #503 by AutoUser".
        /// The time stamp is local 24-hour HH:mm.
        /// </summary>
        public void PostDuplicateTrackingEntry(string enquiries, int enCode, int count, string userName)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Info("Entered into CreateDuplicateEnquiries Method");

            try
            {
                var db = new velbeVoEntities();

                TrackingRecord record = new TrackingRecord()
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = count.ToString() + " duplicates were created with enquiry reference numbers " + enquiries + " by " + userName
                };
                db.TrackingRecords.Add(record);
                db.SaveChanges();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so a failed summary does not undo or stop
                // the copies already saved.
                _log.Error("Error occurred in PostDuplicateTrackingEntry with exception: " + e);
            }
        }
        /// <summary>
        /// Always false, so as a condition this node never passes; its work is done only through
        /// Execute.
        /// </summary>
        public bool IsTrue(Dal.Models.Enquiry enquiry, ScriptContext scriptContext)
        {
            return false;
        }
        /// <summary>
        /// Writes a record on the new enquiry (enCode) that names the source (prevRef) and the
        /// current UTC time. Any error is logged and not rethrown.
        /// </summary>
        public void InsertTrackingEntries(int enCode, int prevRef, string userName)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Info("Entered into InsertTrackingEntries Method of scripts");
            try
            {
                var db = new velbeVoEntities();

                TrackingRecord record = new TrackingRecord()
                {
                    trenCode = enCode,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trUserCode = userName,
                    trDescription = "Enquiry duplicated from #" + prevRef.ToString() + " by " + userName + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC"
                };
                db.TrackingRecords.Add(record);
                db.SaveChanges();
            }
            catch (Exception e)
            {
                _log.Error("Error occurred while inserting tracking entries in NewEnquiryCreation with exception: " + e);
            }
        }
    }
}
