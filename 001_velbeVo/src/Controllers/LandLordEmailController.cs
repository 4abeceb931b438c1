/*
 * Serves the landlord-facing availability form. Index renders the page for a page key, and the
 * other actions load and save the apartment verification that key identifies.
 * EditLandLordEmailInformation builds a LandLordEmailModel for the form from four sources: the
 * EmailApartmentVerification row found by page name, the matching shortlisted Property, its
 * Enquiry, and property data fetched over HTTP. UpdateLandLordEmailInformation writes the
 * landlord's answers back, saves, queues a confirmation email, reindexes the enquiry and returns a
 * thank-you page. LandLordNoAvailabilityInformation records a refusal instead. Templates are
 * chosen by matching the enquiry's source name against each template's source, with a
 * DEFAULT-source template as the fallback.
 */
using EnquiryTags = velbeVo.Entities.EnquiryTags;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
    /// <summary>
    /// MVC controller whose actions, apart from Index, return serialized JSON or HTML strings
    /// rather than views. Each of those actions opens its own context, logs and swallows any
    /// exception, and returns null on failure.
    /// </summary>
    public class LandLordEmailController : Controller
    {
        // GET: LandLordEmail
        public ActionResult Index(string PageName)
        {
            // The page name is handed to the view as EmailKey. The other actions find the
            // EmailApartmentVerification row by this same value in avPageName.
            ViewBag.EmailKey = PageName;
            // Both keys are read from appSettings on every request. A missing key puts null into
            // the ViewBag.
            ViewBag.GDPRKey = ConfigurationManager.AppSettings["GDPRKey"];
            ViewBag.TermsAndConditionsKey = ConfigurationManager.AppSettings["TermsAndConditionsKey"];
            return View();
        }

        /// <summary>
        /// Returns the apartment types of the property tied to the page as JSON. It returns null
        /// when no verification row matches, when that row has no property id, or when the remote
        /// call or parsing fails.
        /// </summary>
        public string GetApartmentTypes(string pageName)
        {
            try
            {
                LoggingManager.Info("Get ApartmentTypes");
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    // The lookup matches avPageName exactly and takes the first row if several
                    // share the name. Only its property id is used.
                    var emailApartmentVericationRecord = dbContext.EmailApartmentVerifications.FirstOrDefault(x => x.avPageName == pageName);
                    int? avpropertyId = emailApartmentVericationRecord?.avPropertyId;
                    // Without a property id there is nothing to fetch, so control falls through to
                    // the null return after the context is disposed.
                    if (avpropertyId != null)
                    {
                        // Property details come from the remote datahub service, not the local
                        // database. The id is the last path segment, e.g. id 123 gives
                        // .../api/Properties/123.
                        var jsonUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + avpropertyId;
                        WebRequest Landlordrequest = WebRequest.Create(jsonUrl);
                        String LandlordpropertyDetails;
                        // GetResponse throws a WebException on a failed request or error status,
                        // and the outer catch turns that into a logged null result.
                        using (WebResponse LandlordwebResponse = Landlordrequest.GetResponse())
                        using (var LandlordresponseHtml = LandlordwebResponse.GetResponseStream())
                        using (StreamReader sr = new StreamReader(LandlordresponseHtml))
                        {
                            LandlordpropertyDetails = sr.ReadToEnd().Trim();
                        }
                        // Only the ApartmentTypes list of the parsed PropertyJsonEntity is
                        // re-serialized, so the caller gets a JSON array, or the text null if the
                        // list is absent.
                        var LandlordjsonResponse = JsonConvert.DeserializeObject<PropertyJsonEntity>(LandlordpropertyDetails);
                        return JsonConvert.SerializeObject(LandlordjsonResponse.ApartmentTypes);
                    }

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Builds the JSON form model for a page by joining the verification row, the shortlisted
        /// property, the enquiry and the remote property data. The model is filled only when both
        /// the verification row and the property row exist. Otherwise its default values are
        /// serialized, provided the remote fetch and parsing succeeded.
        /// </summary>
        public string EditLandLordEmailInformation(string PageName)
        {
            try
            {
                LoggingManager.Info("Entering into EditLandLordEmailInformation method");
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    EmailApartmentVerification record = dbContext.EmailApartmentVerifications.FirstOrDefault(x => x.avPageName == PageName);
                    LoggingManager.Info("Landlord Email is " + record);
                    // Null-conditional reads keep a missing verification row from throwing here;
                    // both ids are then null.
                    int? enquiryRef = record?.avEnquiryRef;
                    int? propertyId = record?.avPropertyId;
                    LoggingManager.Info("propertyId is " + propertyId);

                    // The remote fetch runs whatever propertyId holds; when it is null, string
                    // concatenation leaves the id segment empty.
                    var jsonUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId;
                    WebRequest Landlordrequest = WebRequest.Create(jsonUrl);
                    String LandlordpropertyDetails;
                    using (WebResponse LandlordwebResponse = Landlordrequest.GetResponse())
                    using (var LandlordresponseHtml = LandlordwebResponse.GetResponseStream())
                    using (StreamReader sr = new StreamReader(LandlordresponseHtml))
                    {
                        LandlordpropertyDetails = sr.ReadToEnd().Trim();
                    }
                    var jsonResponse = JsonConvert.DeserializeObject<PropertyJsonEntity>(LandlordpropertyDetails);

                    // The shortlisted property is the row for this enquiry (prEnCode) and this
                    // property (prPropertyCode). Both keys come from the verification row.
                    Property shortlistedProperties = dbContext.Properties.FirstOrDefault(x => x.prEnCode == enquiryRef && x.prPropertyCode == propertyId);
                    // The country code from the remote data is turned into a display name by
                    // CountryService.
                    string countryName = CountryService.GetCountry(jsonResponse.CountryCode);
                    // Parts are joined with bare commas, e.g. '1 Main St', '', 'Townville',
                    // 'Countryland' gives '1 Main St,,Townville,Countryland'. An empty part leaves
                    // a doubled comma.
                    string Address = jsonResponse.Address1 + "," + jsonResponse.Address2 + "," + jsonResponse.City + "," + countryName;
                    LandLordEmailModel modal = new LandLordEmailModel();
                    if (record != null && shortlistedProperties != null)
                    {
                        // Hold dates are compared with server local time throughout this
                        // controller.
                        DateTime NOW = DateTime.Now;
                        // Remaining hold time is the stored hold date minus now.
                        // Convert.ToDateTime on a null value gives DateTime.MinValue, so a missing
                        // hold date yields a large negative span rather than an exception.
                        TimeSpan ts = (Convert.ToDateTime(shortlistedProperties.prHeldUntilDate) - NOW);
                        // Convert.ToInt32 rounds TotalDays to the nearest whole number, with
                        // halves going to the even neighbour. For example, 4.6 days gives 5, 2.5
                        // days gives 2 and 0.4 days gives 0.
                        int diffDays = Convert.ToInt32(ts.TotalDays);
                        // When the rounded count is one of the whole-day preset lengths (1, 2, 5,
                        // 7 or 30), heldUntilInDays carries that count as text. Any other count
                        // leaves it unset, and only the explicit date parts describe the hold.
                        if (diffDays == 0.5 || diffDays == 1 || diffDays == 2 || diffDays == 5 || diffDays == 7 || diffDays == 30)
                        {
                            modal.heldUntilInDays = diffDays.ToString();
                            if (shortlistedProperties.prHeldUntilDate != null)
                            {
                                DateTime HeldUntil = (DateTime)shortlistedProperties.prHeldUntilDate;
                                modal.avDateHeldUntilDay = HeldUntil.Day.ToString();
                                modal.avDateHeldUntilMonth = HeldUntil.Month.ToString();
                                modal.avDateHeldUntilYear = HeldUntil.Year.ToString();
                                // Hour and minute are zero-padded by hand into a 24-hour HH:mm
                                // string, e.g. 9:05 becomes '09:05'.
                                // UpdateLandLordEmailInformation parses that string back with
                                // TimeSpan.Parse.
                                modal.avDateHeldUntilTime = (HeldUntil.Hour.ToString().Length == 1 ? "0" + HeldUntil.Hour : HeldUntil.Hour.ToString()) + ":" + (HeldUntil.Minute.ToString().Length == 1 ? "0" + HeldUntil.Minute : HeldUntil.Minute.ToString());
                            }
                        }
                        else
                        {
                            // A non-preset hold length still prefills the date parts from the
                            // stored hold date.
                            if (shortlistedProperties.prHeldUntilDate != null)
                            {
                                DateTime NonStandardHeldUntilDate = (DateTime)shortlistedProperties.prHeldUntilDate;
                                modal.avDateHeldUntilDay = NonStandardHeldUntilDate.Day.ToString();
                                modal.avDateHeldUntilMonth = NonStandardHeldUntilDate.Month.ToString();
                                modal.avDateHeldUntilYear = NonStandardHeldUntilDate.Year.ToString();
                                modal.avDateHeldUntilTime = (NonStandardHeldUntilDate.Hour.ToString().Length == 1 ? "0" + NonStandardHeldUntilDate.Hour : NonStandardHeldUntilDate.Hour.ToString()) + ":" + (NonStandardHeldUntilDate.Minute.ToString().Length == 1 ? "0" + NonStandardHeldUntilDate.Minute : NonStandardHeldUntilDate.Minute.ToString());
                            }
                            else
                            {
                                // With no stored hold date, the form is prefilled with the current
                                // local date and time in the same format.
                                DateTime Now = DateTime.Now;
                                modal.avDateHeldUntilDay = Now.Day.ToString();
                                modal.avDateHeldUntilMonth = Now.Month.ToString();
                                modal.avDateHeldUntilYear = Now.Year.ToString();
                                modal.avDateHeldUntilTime = (Now.Hour.ToString().Length == 1 ? "0" + Now.Hour : Now.Hour.ToString()) + ":" + (Now.Minute.ToString().Length == 1 ? "0" + Now.Minute : Now.Minute.ToString());
                            }
                        }

                        modal.ID = record.ID;
                        modal.avDateFrom = record.avDateFrom;
                        modal.avDateTo = record.avDateTo;
                        modal.avDayRate = shortlistedProperties.prRatePerNight;
                        modal.avDateAccepted = record.avDateAccepted;
                        modal.avPageName = record.avPageName;
                        modal.avComments = record.avComments;
                        modal.avTCAccepted = record.avTCAccepted;
                        modal.prEncode = shortlistedProperties.prEnCode;
                        // The enquiry is found by the property's enquiry code. Its fields are
                        // copied for display.
                        Enquiry enquiry = dbContext.Enquiries.FirstOrDefault(x => x.enCode == modal.prEncode);
                        modal.enEDLeadPassengerName = enquiry?.enPrimaryContactName;
                        modal.enEDTimeOfArrival = enquiry?.enEDTimeOfArrival;
                        // Budget category and country names come from local lookup tables keyed by
                        // the enquiry's codes, while currency and apartment type names come from
                        // service helpers.
                        modal.bcDescription = dbContext.BudgetCategories.FirstOrDefault(x => x.bcCode == enquiry.enEDBudgetCategoryCode)?.bcDescription;
                        modal.coName = dbContext.Countries.FirstOrDefault(x => x.coCode == enquiry.enEDCountryCode)?.coName;
                        modal.coCity = enquiry?.enEDCityName;
                        modal.enEDTotalPassengers = enquiry?.enEDTotalPassengers;
                        modal.enEDDateOfArrival = enquiry?.enEDDateOfArrival;
                        modal.enEDDepartureDate = enquiry?.enEDDepartureDate;
                        modal.enEDNights = enquiry?.enEDNights;
                        modal.enEDComments = enquiry?.enEDComments;
                        modal.currencyName = BudgetCategoryService.GetCurrencyName(enquiry.enEDBudgetCurrency);
                        modal.enEDBudgetAmount = enquiry?.enEDBudgetAmount;
                        modal.enEDParkingRequired = enquiry?.enEDParkingRequired;
                        modal.enEDPetsRequired = enquiry?.enEDPetsRequired;
                        modal.enEDPetsType = enquiry?.enEDPetsType;
                        modal.enEDApartmentType = ApartmentTypeService.GetApartmentType(enquiry?.enEDApartmentTypeCode);

                        // The stored apartment type is matched case-insensitively against the
                        // remote type names. A match uses the remote spelling. Otherwise the form
                        // shows 'Other' with the stored text in atDescriptionWhenOther, the same
                        // pair that UpdateLandLordEmailInformation reads back. An empty stored
                        // type leaves atDescription unset.
                        if (!string.IsNullOrWhiteSpace(shortlistedProperties.prApartmentType))
                        {
                            string apType = jsonResponse.ApartmentTypes.FirstOrDefault(x => x.Name.ToUpper() == shortlistedProperties.prApartmentType.ToUpper())?.Name;
                            if (!string.IsNullOrWhiteSpace(apType))
                            {
                                modal.atDescription = apType;
                            }
                            else
                            {
                                modal.atDescription = "Other";
                                modal.atDescriptionWhenOther = shortlistedProperties.prApartmentType;
                            }
                        }
                        // When the property has no stored UTC label, the value from
                        // Utilities.GetUTCDifference is shown instead.
                        if (shortlistedProperties.prHeldUntilUTC == null)
                        {
                            modal.avHeldUntilUTC = Utilities.GetUTCDifference();
                        }
                        else
                        {
                            modal.avHeldUntilUTC = shortlistedProperties.prHeldUntilUTC;
                        }
                        // The model's long description takes the property's short description
                        // column.
                        modal.prLongDescription = shortlistedProperties.prShortDescription;
                        modal.prOfferDetails = shortlistedProperties.prOfferDetails;
                        modal.prTaxIncluded = shortlistedProperties.prTaxIncluded;
                        modal.prTaxAppliedAllNights = shortlistedProperties.prTaxAppliedAllNights;
                        modal.prTaxNotes = shortlistedProperties.prTaxNotes;
                        modal.prCommissionIncluded = shortlistedProperties.prCommissionIncluded;
                        modal.prHolderName = shortlistedProperties.prHolderName;
                        modal.prInternalReference = shortlistedProperties.prInternalReference;
                        modal.prTelephoneNumber = shortlistedProperties.prTelephoneNumber;
                        modal.prCurrency = shortlistedProperties.prCurrency;
                        modal.avCancellationPolicy = shortlistedProperties.prCancellationPolicy;
                        modal.prTaxRate = shortlistedProperties.prTaxRate;
                        // avPropertyName keeps the name stored on the verification row, while
                        // avRealPropertyName carries RealName from the remote property.
                        modal.avPropertyName = record.avPropertyName;
                        modal.avRealPropertyName = jsonResponse.RealName;
                        modal.prAddress = Address;
                    }
                    LoggingManager.Info("Exiting from EditLandLordEmailInformation method");
                    // The model is serialized even when it was left unfilled because a row was
                    // missing.
                    return JsonConvert.SerializeObject(modal);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Saves the landlord's availability answer posted from the form. The order is: resolve the
        /// rows, rebuild the explicit hold date from its parts, append consent notes, apply the
        /// chosen hold length and the edited fields, and save. After that it queues the landlord
        /// email, reindexes, records tracking events and returns the thank-you HTML with its
        /// placeholders filled.
        /// </summary>
        [System.Web.Mvc.HttpPost]
        public string UpdateLandLordEmailInformation(LandLordEmailModel record)
        {
            string htmltext;
            try
            {
                LoggingManager.Info("Entering into UpdateLandLordEmailInformation method");
                LoggingManager.Info("Landlord Details:" + record);
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    string PropertyPopUpHTML = "";
                    string pageName = record.avPageName;
                    // The verification row must match both the posted ID and the page name. An
                    // empty page name skips the lookup altogether.
                    EmailApartmentVerification landlordEmail = string.IsNullOrEmpty(pageName)
                        ? null
                        : dbContext.EmailApartmentVerifications.FirstOrDefault(x => x.ID == record.ID && x.avPageName == pageName);
                    // Property and enquiry are found through the verification row's enquiry ref
                    // and property id, not through posted values.
                    Property shortlistedProperty = dbContext.Properties.FirstOrDefault(x => x.prEnCode == landlordEmail.avEnquiryRef && x.prPropertyCode == landlordEmail.avPropertyId);
                    Enquiry enquiryModel = dbContext.Enquiries.FirstOrDefault(x => x.enCode == landlordEmail.avEnquiryRef);
                    // The source name is upper-cased once here and reused for template selection,
                    // both in this method and in SendAnEmailToLandlord.
                    string source = SourceService.GetSourceName(enquiryModel.enEDSourceCode).ToUpper();

                    // The explicit hold date is rebuilt only when all four parts were posted. For
                    // example, day '1', month '6' and time '14:30' give the 1st of June at
                    // 14:30:00 in the posted year. A part that does not parse throws into the
                    // catch.
                    if (record.avDateHeldUntilDay != null && record.avDateHeldUntilMonth != null && record.avDateHeldUntilTime != null && record.avDateHeldUntilYear != null)
                    {
                        record.avDateHeldUntil = new DateTime(int.Parse(record.avDateHeldUntilYear), int.Parse(record.avDateHeldUntilMonth), int.Parse(record.avDateHeldUntilDay),
                            TimeSpan.Parse(record.avDateHeldUntilTime).Hours, TimeSpan.Parse(record.avDateHeldUntilTime).Minutes, TimeSpan.Parse(record.avDateHeldUntilTime).Seconds);
                    }
                    if (shortlistedProperty != null)
                    {
                        // Consent notes are appended after any existing notes, separated by a
                        // newline. The terms line is always written: any value other than true is
                        // recorded as not accepted. It ends with a newline so the privacy line
                        // starts on its own line. The privacy line is written for true and for
                        // false. Timestamps use local time in 'dd MMM yyyy HH:mm'.
                        string existingNotes = string.IsNullOrEmpty(shortlistedProperty.prNotes) ? "" : shortlistedProperty.prNotes + "\n";
                        if (record.termsAndConditions == true)
                        {
                            shortlistedProperty.prNotes = existingNotes + "Terms and Conditions are accepted at " + DateTime.Now.ToString("dd MMM yyyy HH:mm") + " by landlord\n";
                        }
                        else
                        {
                            shortlistedProperty.prNotes = existingNotes + "Terms and Conditions are not accepted at " + DateTime.Now.ToString("dd MMM yyyy HH:mm") + " by landlord\n";
                        }
                        if (record.gdpr == true)
                        {
                            shortlistedProperty.prNotes = shortlistedProperty.prNotes + "Privacy Policy is accepted at " + DateTime.Now.ToString("dd MMM yyyy HH:mm") + " by landlord";
                        }
                        if (record.gdpr == false)
                        {
                            shortlistedProperty.prNotes = shortlistedProperty.prNotes + "Privacy Policy is not accepted at " + DateTime.Now.ToString("dd MMM yyyy HH:mm") + " by landlord";
                        }

                    }
                    if (landlordEmail != null)
                    {
                        landlordEmail.avTermsAndConditionsIn = record.termsAndConditions;
                        landlordEmail.avGdprIn = record.gdpr;
                        // heldUntilInDays carries a preset token from the form, and each token
                        // sets the hold relative to now. For example, '48hrs' gives now plus 48
                        // hours and '1Month' gives now plus 30 days. Any other value, including
                        // null, falls back to the date built from the explicit parts, which may
                        // itself be null.
                        if (record.heldUntilInDays == "5days")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddDays(5);
                        }
                        else if (record.heldUntilInDays == "7days")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddDays(7);
                        }
                        else if (record.heldUntilInDays == "1Month")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddDays(30);
                        }
                        else if (record.heldUntilInDays == "12hrs")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddHours(12);
                        }
                        else if (record.heldUntilInDays == "24hrs")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddHours(24);
                        }
                        else if (record.heldUntilInDays == "48hrs")
                        {
                            landlordEmail.avDateHeldUntil = DateTime.Now.AddHours(48);
                        }
                        else
                        {
                            landlordEmail.avDateHeldUntil = record.avDateHeldUntil;
                        }

                        // The verification row keeps the unshifted hold time. Only the copy in
                        // record gets the daylight-saving shift below, and that copy is what the
                        // property row, the landlord email and the thank-you page use.
                        record.avDateHeldUntil = landlordEmail.avDateHeldUntil;
                        DateTime? avHeldUntilDate = record.avDateHeldUntil;
                        // While the server's local zone is in daylight saving time, the hold moves
                        // forward by the absolute base UTC offset in hours plus one. A base offset
                        // of 0 adds 1 hour, and a base offset of -5 adds 6 hours. Calling .Value
                        // throws when no hold date was set, ending in the catch.
                        if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                        {
                            var add = Math.Abs(TimeZoneInfo.Local.BaseUtcOffset.Hours) + 1;
                            avHeldUntilDate = avHeldUntilDate.Value.AddHours(add);
                        }
                        record.avDateHeldUntil = avHeldUntilDate;
                        landlordEmail.avDayRate = record.avDayRate;
                        landlordEmail.avCancellationPolicy = record.avCancellationPolicy;
                        // Any landlord response marks the row as answered (avTCAccepted 1) and
                        // stamps it with the current local date and time.
                        landlordEmail.avTCAccepted = 1;
                        landlordEmail.avDateAccepted = DateTime.Now;
                        landlordEmail.avTimeAccepted = DateTime.Now.ToLongTimeString();
                        landlordEmail.avHeldUntilUTC = record.avHeldUntilUTC;

                        if (shortlistedProperty != null)
                        {
                            // Each editable field's Updated flag is computed before the field is
                            // overwritten, comparing the stored value with the posted one.
                            // Reversing the two steps would compare the new value with itself, and
                            // the flag would always be false.
                            shortlistedProperty.prRatePerNightUpdated = shortlistedProperty.prRatePerNight != record.avDayRate;
                            shortlistedProperty.prRatePerNight = landlordEmail.avDayRate;
                            shortlistedProperty.prAvailabilityStatus = true;
                            shortlistedProperty.prUpdatedDateTime = DateTime.Now;
                            // Tax-included is stored as '1' for 'Yes' and '0' for anything else,
                            // including null. The conversion happens before the comparison so the
                            // flag compares stored codes with stored codes.
                            record.prTaxIncluded = record.prTaxIncluded == "Yes" ? "1" : "0";
                            shortlistedProperty.prTaxUpdated = shortlistedProperty.prTaxIncluded != record.prTaxIncluded;
                            shortlistedProperty.prTaxIncluded = record.prTaxIncluded;
                            shortlistedProperty.prOfferNoteUpdated = shortlistedProperty.prOfferDetails != record.prOfferDetails;
                            shortlistedProperty.prOfferDetails = record.prOfferDetails;
                            shortlistedProperty.prCancellationPolicyUpdated = shortlistedProperty.prCancellationPolicy != record.avCancellationPolicy;
                            shortlistedProperty.prCancellationPolicy = record.avCancellationPolicy;
                            shortlistedProperty.prHeldUntilUTC = record.avHeldUntilUTC;
                            LoggingManager.Info("Held Until After Conditions:" + record.avDateHeldUntil.ToString());

                            // Subtracting nullable DateTimes gives null when either side is null.
                            // If the old date is null and the new one is set, the hold counts as
                            // changed. If both are set, it counts as changed only when they differ
                            // by more than one minute, e.g. 14:30 against 14:31:30 is 1.5 minutes.
                            // A null new date leaves the flag as it was.
                            var differenceBetweenDates = shortlistedProperty.prHeldUntilDate - record.avDateHeldUntil;
                            if (differenceBetweenDates == null && record.avDateHeldUntil != null)
                            {
                                shortlistedProperty.prHeldUntilUpdated = true;
                            }
                            if (differenceBetweenDates != null)
                            {
                                LoggingManager.Info("Difference Between Dates Has Value");
                                // Only the Minutes component of the difference is logged, not the
                                // total.
                                LoggingManager.Info("Difference Between Dates:" + differenceBetweenDates.Value.Minutes);
                                shortlistedProperty.prHeldUntilUpdated = Math.Abs(differenceBetweenDates.Value.TotalMinutes) > 1;
                                LoggingManager.Info("Boolean value of Held Until:" + shortlistedProperty.prHeldUntilUpdated.ToString());
                            }
                            else
                            {
                                LoggingManager.Info("Difference Between Dates does not have value, held until date: shortlistedProperty.prHeldUntilDate"
                                            + shortlistedProperty.prHeldUntilDate.ToString() + ",record.avDateHeldUntil" + record.avDateHeldUntil.ToString());
                                LoggingManager.Info("Boolean value of Held Until:" + shortlistedProperty.prHeldUntilUpdated.ToString());
                            }
                            // The property's hold date is overwritten only after the comparison
                            // above, using the DST-shifted value.
                            shortlistedProperty.prHeldUntilDate = record.avDateHeldUntil;
                            LoggingManager.Info("Held Until Saved Value:" + shortlistedProperty.prHeldUntilDate.ToString());
                            shortlistedProperty.prTaxAppliedUpdated = shortlistedProperty.prTaxAppliedAllNights != record.prTaxAppliedAllNights;
                            shortlistedProperty.prTaxAppliedAllNights = record.prTaxAppliedAllNights;
                            shortlistedProperty.prTaxNotesUpdated = shortlistedProperty.prTaxNotes != record.prTaxNotes;
                            shortlistedProperty.prTaxNotes = record.prTaxNotes;

                            // The four preset commission choices are stored as posted. Anything
                            // else is replaced by the free text in prCommissionIncludedWhenOther,
                            // and the changed flag is computed against whichever of the two is
                            // stored.
                            if (record.prCommissionIncluded == "10%" || record.prCommissionIncluded == "15%" || record.prCommissionIncluded == "20%" || record.prCommissionIncluded == "Remote 5%")
                            {
                                shortlistedProperty.prCommissionIncludedUpdated = shortlistedProperty.prCommissionIncluded != record.prCommissionIncluded;
                                shortlistedProperty.prCommissionIncluded = record.prCommissionIncluded;
                            }
                            else
                            {
                                shortlistedProperty.prCommissionIncludedUpdated = shortlistedProperty.prCommissionIncluded != record.prCommissionIncludedWhenOther;
                                shortlistedProperty.prCommissionIncluded = record.prCommissionIncludedWhenOther;
                            }
                            shortlistedProperty.prNameUpdated = shortlistedProperty.prHolderName != record.prHolderName;
                            shortlistedProperty.prHolderName = record.prHolderName;
                            shortlistedProperty.prReferenceUpdated = shortlistedProperty.prInternalReference != record.prInternalReference;
                            shortlistedProperty.prInternalReference = record.prInternalReference;
                            shortlistedProperty.prTelephoneUpdated = shortlistedProperty.prTelephoneNumber != record.prTelephoneNumber;
                            shortlistedProperty.prTelephoneNumber = record.prTelephoneNumber;
                            // Currency is overwritten without a changed flag.
                            shortlistedProperty.prCurrency = record.prCurrency;
                            // This mirrors the convention used when the form was filled: 'Other'
                            // means the free text in atDescriptionWhenOther is the real type.
                            if (record.atDescription == "Other")
                            {
                                shortlistedProperty.prApartmentTypeUpdated = shortlistedProperty.prApartmentType != record.atDescriptionWhenOther;
                                shortlistedProperty.prApartmentType = record.atDescriptionWhenOther;
                            }
                            else
                            {
                                shortlistedProperty.prApartmentTypeUpdated = shortlistedProperty.prApartmentType != record.atDescription;
                                shortlistedProperty.prApartmentType = record.atDescription;
                            }

                            shortlistedProperty.prTaxRateUpdated = shortlistedProperty.prTaxRate != record.prTaxRate;
                            shortlistedProperty.prTaxRate = record.prTaxRate;
                            // The landlord-updated marker and the pop-up link are taken only when
                            // a property row exists. Otherwise PropertyPopUpHTML stays empty for
                            // both the email and the thank-you page.
                            shortlistedProperty.prHasLandLordUpdated = true;
                            PropertyPopUpHTML = shortlistedProperty.prPropertyPopUpHTML;
                        }
                        // A landlord reply moves the enquiry on: last actioned is set to now, next
                        // action to two hours later, and progress to the string '70'.
                        if (enquiryModel != null)
                        {
                            enquiryModel.enEDDateLastActioned = DateTime.Now;
                            enquiryModel.enEDDateNextAction = DateTime.Now.AddHours(2);
                            enquiryModel.enProgress = "70";
                        }
                        // One SaveChanges commits the verification, property and enquiry edits
                        // together. SendAnEmailToLandlord uses its own context and catches its own
                        // errors, so a failed email does not undo this save.
                        dbContext.SaveChanges();
                        SendAnEmailToLandlord(enquiryModel, source, shortlistedProperty, record.avPageName, record.seFrom, PropertyPopUpHTML, record);
                        // The enquiry is added to the search index after saving, so the index
                        // reflects the new values.
                        new SolrService().AddEnquiry(enquiryModel.enCode);
                        if (shortlistedProperty != null)
                        {
                            // Two tracking events are recorded for the same response, each
                            // carrying the property name and the enquiry code.
                            TrackingAPI.InsertTrackingRecord("LandLord Responded with Availability", new Dictionary<string, string>() { { "PropertyName", shortlistedProperty.prName }, { "EnquiryCode", enquiryModel.enCode.ToString() } });
                            TrackingAPI.InsertTrackingRecord("Updated Property From LandLoardForm", new Dictionary<string, string>() { { "PropertyName", shortlistedProperty.prName }, { "EnquiryCode", enquiryModel.enCode.ToString() } });
                        }

                    }

                    // The hold date is round-tripped through its string form to get a non-nullable
                    // DateTime for formatting. A null hold date gives an empty string, which
                    // DateTime.Parse rejects.
                    DateTime HeldUntiDate = DateTime.Parse(record.avDateHeldUntil.ToString());
                    htmltext = "";
                    // Template choice, repeated in each method here, considers only live ('L')
                    // templates that have a source. A template whose source name equals the
                    // enquiry source wins and stops the loop. Otherwise the last template whose
                    // source name occurs within the enquiry source is kept. Both names act as
                    // regex patterns, so characters such as '.' behave as regex syntax.
                    List<EmailTemplate> emailTemplate = dbContext.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "THANKYOU LANDING PAGE").ToList();
                    bool exactMatchFound = false;
                    foreach (EmailTemplate emailTemplates in emailTemplate)
                    {
                        if (emailTemplates.etSoCode != null && source != null && emailTemplates.etStatus == "L")
                        {
                            string sourceToMatch = SourceService.GetSourceName(emailTemplates.etSoCode).ToUpper();
                            Regex Reg = new Regex(sourceToMatch);
                            Match matchedSource = Reg.Match(source);
                            // For example, with enquiry source 'WEB DIRECT', a 'WEB DIRECT'
                            // template is taken at once. Failing that, the last 'WEB' template
                            // seen is kept.
                            if (Regex.Match(sourceToMatch, "^" + source + "$").Success)
                            {
                                LoggingManager.Debug("Source exact Match Success");
                                htmltext = emailTemplates.etTemplate;
                                exactMatchFound = true;
                            }
                            else if (matchedSource.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                htmltext = emailTemplates.etTemplate;
                            }
                        }

                        if (exactMatchFound)
                        {
                            break;
                        }
                    }
                    // A source-specific template gets the pop-up link with spaces encoded as %20.
                    // The hold date goes in as 'dd- MMM-yyyy HH:mm' followed by the UTC label in
                    // parentheses.
                    if (htmltext != "")
                    {
                        PropertyPopUpHTML = PropertyPopUpHTML.Replace(" ", "%20");
                        htmltext = htmltext.Replace("##ApartmentVerificationPage##", PropertyPopUpHTML);
                        htmltext = htmltext.Replace("##HeldUntilDate##", HeldUntiDate.ToString("dd- MMM-yyyy HH:mm") + " (" + record.avHeldUntilUTC + ")");
                        LoggingManager.Info("Exiting from UpdateLandLordEmailInformation method");
                        return htmltext;
                    }
                    // The fallback is the live template of the same type whose source is the one
                    // named DEFAULT, and here the link is inserted without %20 encoding. If no
                    // such template exists, htmltext is null and Replace throws, so the method
                    // logs the error and returns null.
                    int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                    htmltext = dbContext.EmailTemplates.FirstOrDefault(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "THANKYOU LANDING PAGE" && x.etStatus == "L")?.etTemplate;
                    htmltext = htmltext.Replace("##ApartmentVerificationPage##", PropertyPopUpHTML);
                    htmltext = htmltext.Replace("##HeldUntilDate##", HeldUntiDate.ToString("dd- MMM-yyyy HH:mm") + " (" + record.avHeldUntilUTC + ")");
                    LoggingManager.Info("Exiting from UpdateLandLordEmailInformation method");
                    return htmltext;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Records that the landlord has no availability for the page's property. It marks the
        /// verification answered, the property unavailable and the enquiry actioned, saves,
        /// reindexes, and returns the no-availability HTML for the enquiry's source. It returns
        /// null when no enquiry row exists or on any exception.
        /// </summary>
        public string LandLordNoAvailabilityInformation(string emailKey)
        {
            try
            {
                LoggingManager.Info("Entering into LandLordNoAvailabilityInformation method");

                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    EmailApartmentVerification landlordEmail = dbContext.EmailApartmentVerifications.FirstOrDefault(x => x.avPageName == emailKey);
                    // Enquiry and property are found through the verification row's enquiry ref
                    // and property id.
                    Enquiry enquiryModel = dbContext.Enquiries.FirstOrDefault(x => x.enCode == landlordEmail.avEnquiryRef);
                    Property shortlistedProperty = dbContext.Properties.FirstOrDefault(x => x.prEnCode == landlordEmail.avEnquiryRef && x.prPropertyCode == landlordEmail.avPropertyId);

                    if (landlordEmail != null)
                    {
                        // Answering with no availability is stamped the same way as a positive
                        // answer.
                        landlordEmail.avTCAccepted = 1;
                        landlordEmail.avDateAccepted = DateTime.Now;
                        landlordEmail.avTimeAccepted = DateTime.Now.ToLongTimeString();
                    }
                    if (shortlistedProperty != null)
                    {
                        // Setting availability to false is the counterpart of the true set in
                        // UpdateLandLordEmailInformation. No other property fields change.
                        shortlistedProperty.prAvailabilityStatus = false;
                        shortlistedProperty.prHasLandLordUpdated = true;
                        shortlistedProperty.prUpdatedDateTime = DateTime.Now;
                    }
                    if (enquiryModel != null)
                    {
                        enquiryModel.enEDDateLastActioned = DateTime.Now;
                        enquiryModel.enEDDateNextAction = DateTime.Now.AddHours(2);
                        enquiryModel.enProgress = "70";
                    }
                    dbContext.SaveChanges();
                    // Reindexing, template selection and tracking run only when an enquiry row
                    // exists. Otherwise the method saves and returns null.
                    if (enquiryModel != null)
                    {
                        new SolrService().AddEnquiry(enquiryModel.enCode);
                        string source = SourceService.GetSourceName(enquiryModel.enEDSourceCode).ToUpper();

                        string htmltext = "";
                        // Uses the same source-matching selection as
                        // UpdateLandLordEmailInformation, applied to templates of the
                        // no-availability type.
                        List<EmailTemplate> emailTemplate = dbContext.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "No Availability").ToList();
                        bool exactMatchFound = false;
                        foreach (EmailTemplate emailTemplates in emailTemplate)
                        {
                            if (emailTemplates.etSoCode != null && source != null && emailTemplates.etStatus == "L")
                            {
                                string sourceToMatch = SourceService.GetSourceName(emailTemplates.etSoCode).ToUpper();
                                Regex Reg = new Regex(sourceToMatch);
                                Match matchedSource = Reg.Match(source);
                                if (Regex.Match(sourceToMatch, "^" + source + "$").Success)
                                {
                                    LoggingManager.Debug("Source exact Match Success");
                                    htmltext = emailTemplates.etTemplate;
                                    exactMatchFound = true;
                                }
                                else if (matchedSource.Success)
                                {
                                    LoggingManager.Debug("Source Match Success");
                                    htmltext = emailTemplates.etTemplate;
                                }
                            }

                            if (exactMatchFound)
                            {
                                break;
                            }
                        }
                        // Tracking is recorded before the template result is checked, using the
                        // enquiry ref from the verification row. The property name may be null.
                        TrackingAPI.InsertTrackingRecord("LandLord Responded with NoAvailability", new Dictionary<string, string>() { { "PropertyName", shortlistedProperty?.prName }, { "EnquiryCode", landlordEmail.avEnquiryRef.ToString() } });
                        // The no-availability HTML is returned as stored, with no placeholder
                        // replacement.
                        if (htmltext != "")
                        {
                            LoggingManager.Info("Exiting from UpdateLandLordEmailInformation method");
                            return htmltext;
                        }
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        // The DEFAULT-source fallback is returned as is, which is null when no
                        // live template of that kind exists.
                        htmltext = dbContext.EmailTemplates.FirstOrDefault(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "NO AVAILABILITY" && x.etStatus == "L")?.etTemplate;

                        LoggingManager.Info("Exiting from LandLordNoAvailabilityInformation method");
                        return htmltext;
                    }

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }


        /// <summary>
        /// Builds the thank-you template for the source with the shortlist URL and hold date, then
        /// queues it to the assigned user by adding an EmailSend row. Nothing is queued when no
        /// user is assigned, and errors are logged and swallowed.
        /// </summary>
        private void SendAnEmailToAssignee(Enquiry enquiry, string source, string fromAddress, DateTime? heldUntilDate)
        {
            try
            {
                LoggingManager.Info("Send An Email To Assignee");
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    // A null hold date becomes an empty string, which DateTime.Parse rejects, so
                    // nothing is queued.
                    DateTime HeldUntiDate = DateTime.Parse(heldUntilDate.ToString());
                    // SiteUrl is followed directly by the enquiry code and '/Shortlist', e.g. a
                    // SiteUrl ending in '/' and code 42 give '.../42/Shortlist'.
                    String shortlistUrl = ConfigurationManager.AppSettings["SiteUrl"] + enquiry.enCode + "/Shortlist";
                    string htmltext = "";
                    List<EmailTemplate> emailTemplate = dbContext.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "THANKYOU LANDING PAGE").ToList();
                    bool exactMatchFound = false;
                    foreach (EmailTemplate emailTemplates in emailTemplate)
                    {
                        if (emailTemplates.etSoCode != null && source != null && emailTemplates.etStatus == "L")
                        {
                            string sourceToMatch = SourceService.GetSourceName(emailTemplates.etSoCode).ToUpper();
                            Regex Reg = new Regex(sourceToMatch);
                            Match matchedSource = Reg.Match(source);
                            if (Regex.Match(sourceToMatch, "^" + source + "$").Success)
                            {
                                LoggingManager.Debug("Source exact Match Success");
                                htmltext = emailTemplates.etTemplate;
                                exactMatchFound = true;
                            }
                            else if (matchedSource.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                htmltext = emailTemplates.etTemplate;
                            }
                        }

                        if (exactMatchFound)
                        {
                            break;
                        }
                    }
                    // Only the source-specific branch encodes spaces in the URL as %20. In both
                    // branches the hold date has no UTC label.
                    if (htmltext != "")
                    {
                        shortlistUrl = shortlistUrl.Replace(" ", "%20");
                        htmltext = htmltext.Replace("##ApartmentVerificationPage##", shortlistUrl);
                        htmltext = htmltext.Replace("##HeldUntilDate##", HeldUntiDate.ToString("dd- MMM-yyyy HH:mm"));
                    }
                    else
                    {
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        htmltext = dbContext.EmailTemplates.FirstOrDefault(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "THANKYOU LANDING PAGE" && x.etStatus == "L")?.etTemplate;
                        htmltext = htmltext.Replace("##ApartmentVerificationPage##", shortlistUrl);
                        htmltext = htmltext.Replace("##HeldUntilDate##", HeldUntiDate.ToString("dd- MMM-yyyy HH:mm"));
                    }
                    // The email is recorded as an EmailSend row with seDateSent set to now; this
                    // method does not transmit anything itself.
                    EmailSend email = new EmailSend();
                    var assignee = enquiry.enEDUserAssigned;
                    if (assignee != null)
                    {
                        DateTime enArrivalDate = DateTime.Parse(enquiry.enEDDateOfArrival.ToString());

                        // If the user code matches no user, both the To and DisplayTo addresses
                        // are null.
                        string assigneeMail = dbContext.Users.FirstOrDefault(x => x.usCode == assignee)?.usEmailAddress;
                        // The subject follows 'EnquiryRef: #<code>#, Guest Name: ..., Arrival
                        // Date: dd-MMM-yyyy time', e.g. code 42 gives 'EnquiryRef: #<42>#, ...'.
                        // The landlord email uses the same layout.
                        email.seSubject = "EnquiryRef: #<" + enquiry.enCode + ">#, Guest Name: " + enquiry.enPrimaryContactName + ", Arrival Date: " + enArrivalDate.ToString("dd-MMM-yyyy") + " " + enquiry.enEDTimeOfArrival;
                        email.seBody = htmltext;
                        email.seEnquiryRef = enquiry.enCode;
                        email.seDateSent = DateTime.Now;
                        email.seFrom = fromAddress;
                        email.seDisplayTo = assigneeMail;
                        email.seTo = assigneeMail;
                        dbContext.EmailSends.Add(email);

                        dbContext.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }
        /// <summary>
        /// Queues the landlord's confirmation email. It picks the LANDLORD RESPONSE template for
        /// the source and expands property placeholders via
        /// PropertiesController.GetPropertyDetails. It then inserts the pop-up link, replaces
        /// enquiry tags and today's date, and adds an EmailSend row addressed to the verification
        /// row's avTo. Errors are logged and swallowed, so the caller's saved changes stand.
        /// </summary>
        private void SendAnEmailToLandlord(Enquiry enquiry, string source,
            Property shortListedProperty, string emailKey, string fromAddress, string prPropertyUrl, LandLordEmailModel record)
        {
            try
            {
                LoggingManager.Info("Send An Email To Landlord");
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    string htmltext = "";
                    List<EmailTemplate> emailTemplate = dbContext.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "LANDLORD RESPONSE").ToList();
                    bool exactMatchFound = false;
                    foreach (EmailTemplate emailTemplates in emailTemplate)
                    {
                        if (emailTemplates.etSoCode != null && source != null && emailTemplates.etStatus == "L")
                        {
                            string sourceToMatch = SourceService.GetSourceName(emailTemplates.etSoCode).ToUpper();
                            Regex Reg = new Regex(sourceToMatch);
                            Match matchedSource = Reg.Match(source);
                            if (Regex.Match(sourceToMatch, "^" + source + "$").Success)
                            {
                                LoggingManager.Debug("Source exact Match Success");
                                htmltext = emailTemplates.etTemplate;
                                exactMatchFound = true;
                            }
                            else if (matchedSource.Success)
                            {
                                LoggingManager.Debug("Source Match Success");
                                htmltext = emailTemplates.etTemplate;
                            }
                        }

                        if (exactMatchFound)
                        {
                            break;
                        }
                    }
                    // When no source template matches, the DEFAULT-source template is used, which
                    // may be null if none is live.
                    if (htmltext == "")
                    {
                        int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        htmltext = dbContext.EmailTemplates.FirstOrDefault(x => x.etSoCode == soDefaultCode && x.etTemplateType.ToUpper() == "LANDLORD RESPONSE" && x.etStatus == "L")?.etTemplate;
                    }
                    // These dates are parsed from their string forms. A null value gives an empty
                    // string that DateTime.Parse rejects, ending the method in the catch without
                    // queuing the email.
                    DateTime arrivalDate = DateTime.Parse(enquiry.enEDDateOfArrival.ToString());
                    DateTime departureDate = DateTime.Parse(enquiry.enEDDepartureDate.ToString());
                    DateTime heldUntilDate = DateTime.Parse(record.avDateHeldUntil.ToString());

                    // Enquiry tag values arrive as JSON from EnquiryDetails.GetAllEnquiryDetails
                    // and are deserialized into EnquiryTags for ReplaceEnquiryTags.
                    EnquiryTags selectedEnquiryTags = JsonConvert.DeserializeObject<EnquiryTags>(EnquiryDetails.GetAllEnquiryDetails(enquiry.enCode));

                    int? propertyCode = shortListedProperty.prPropertyCode;
                    string propertyTemplates = "";
                    // Property placeholders are expanded only for a non-zero, non-null property
                    // code. Otherwise propertyTemplates stays empty and the email body ends up
                    // empty.
                    if (propertyCode != 0 && propertyCode != null)
                    {
                        propertyTemplates = PropertiesController.GetPropertyDetails(propertyCode, htmltext, enquiry.enCode);
                    }

                    // prPropertyUrl is the pop-up HTML value passed in by the caller. Its spaces
                    // are encoded as %20 before it replaces ##ApartmentVerificationPage##.
                    prPropertyUrl = prPropertyUrl.Replace(" ", "%20");

                    propertyTemplates = propertyTemplates.Replace("##ApartmentVerificationPage##", prPropertyUrl);
                    // Replacement order is property details, then the link, then enquiry tags,
                    // then the ##TodayLong## and ##TodayShort## dates in the server's culture.
                    string finalString = EnquiryDetails.ReplaceEnquiryTags(propertyTemplates, selectedEnquiryTags);

                    finalString = finalString.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                    finalString = finalString.Replace("##TodayShort##", DateTime.Now.ToShortDateString());

                    EmailSend email = new EmailSend();
                    // The recipient is the avTo address of the verification row for this page key,
                    // looked up in this method's own context. If the row is missing, both To
                    // fields are null.
                    string assigneeEmail = dbContext.EmailApartmentVerifications.FirstOrDefault(x => x.avPageName == emailKey)?.avTo;
                    DateTime enArrivalDate = DateTime.Parse(enquiry.enEDDateOfArrival.ToString());
                    // The enquiry ref in the subject comes from the property's prEnCode, which the
                    // caller's lookup ties to the same enquiry.
                    email.seSubject = "EnquiryRef: #<" +
                        shortListedProperty.prEnCode + ">#, Guest Name: " + enquiry.enPrimaryContactName + ", Arrival Date: " + enArrivalDate.ToString("dd-MMM-yyyy") + " " + enquiry.enEDTimeOfArrival;
                    email.seBody = finalString;
                    email.seEnquiryRef = enquiry.enCode;
                    email.seDateSent = DateTime.Now;
                    email.seFrom = fromAddress;
                    email.seDisplayTo = assigneeEmail;
                    email.seTo = assigneeEmail;
                    dbContext.EmailSends.Add(email);

                    // This context saves only the new EmailSend row, separately from the caller's
                    // earlier SaveChanges.
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }
    }
}
