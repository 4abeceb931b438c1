/*
 * Serves a token-gated secure booking form through two anonymous endpoints. GetSecureBookingForm
 * loads an email template by ID, fills its ## placeholders with HTML-encoded booking values and
 * raw HTML snippets from ~/Template, and returns the entity as JSON.
 * CreateNewEnquirywithPaymentDetails reads the posted form, resolves or inserts source, currency,
 * country, city and apartment type rows, upserts client and traveller, saves and shortlists an
 * enquiry, mails an acknowledgement and writes tracking records. It then checks the card fields,
 * RSA-encrypts them, keeps half the ciphertext locally, posts the other half to the FivewinUrl
 * service and returns a success or error template. The helpers share private fields, so their call
 * order matters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;
using velbeVo.Models;
using velbeVo.Common;
using velbeVo.Helpers;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The default MVC controller factory builds one controller per request, so the private fields
    /// below act as per-request scratch state. CreateNewEnquirywithPaymentDetails fills them step
    /// by step, and LoadEnquiryIntoVelbevo, SendAcknowledgementMail and ParseEmailString read them
    /// back. Calling those readers without the earlier steps leaves the values null or zero.
    /// </summary>
    public class TASBookingController : Controller
    {
        /// <summary>
        /// Date format of the source's language, set by ProcessSource (en-GB when no language code
        /// is found) and used only there to build the long and short today strings for the
        /// acknowledgement template.
        /// </summary>
        DateTimeFormatInfo etDTFI;
        /// <summary>
        /// Context shared by this controller's methods for the request. Rows that ProcessSource,
        /// ProcessCountryInformation, ProcessCity and ProcessApartmentType insert are saved through
        /// it, so their generated codes exist before LoadEnquiryIntoVelbevo writes the enquiry.
        /// Some methods open their own short-lived contexts instead.
        /// </summary>
        private readonly velbeVoEntities _velbeVoEntities = new velbeVoEntities();



        /// <summary>
        /// Used for its IsNotValidInteger and IsValidDuplicateEmail helpers; its static RandomStr
        /// and GetMd5Hash are called through the type name instead.
        /// </summary>
        private readonly NewEnquirySubmissionController _newEnquirySubmissionController =
            new NewEnquirySubmissionController();

        /// <summary>
        /// Text values for the enquiry row and the acknowledgement template, copied from the form
        /// or replaced by the canonical database spelling in the Process helpers. _strArrivalDate
        /// and _strDepartureDate end up as long date strings that ParseEmailString parses again.
        /// </summary>
        private string _strSource,
            _strWhiteLabelCode,
            _strLanguageId,
            _strLanguageCode,
            _strTitle,
            _strFirstName,
            _strGroupName,
            _strLastName,
            _strArrivalDate,
            _strDepartureDate,
            _strPax,
            _strCity,
            _strEmailAddress,
            _strApartmentType,
            _strSpecificApartment,
            _strTelephone,
            _strNumberOfAdults,
            _strNights,
            _strNumberOfChildren,
            _strPropertyRef,
            _strCompanyName,
            _strReason,
            _strPreferredMethodOfContact,
            _strComments,
            _strEtTodayLong,
            _strEtTodayShort,
            _enECBookingNotes,
            _enEDOtherTitle,
            _enEDOtherFirstName,
            _enEDOtherLastName,
            _enEDOtherEmailAddress,
            _enEDOtherRelationship;

        /// <summary>
        /// Integer codes despite the _str prefix: client code from LoadClient, traveller code from
        /// LoadTraveller, and the other guest's age parsed from a six-field guest line. Each stays
        /// 0 when its step does not set it.
        /// </summary>
        private int _strClientCode,
            _strTravellerCode,
            _enEDOtherAge;

        /// <summary>
        /// Nightly rate from the form; LoadEnquiryIntoVelbevo rounds it into the integer budget
        /// amount.
        /// </summary>
        private decimal _NightlyAmount;

        /// <summary>
        /// Currency row id used as the enquiry's budget currency; 0 when neither the lookup nor
        /// AddCurrency yields a row.
        /// </summary>
        private int _Currency;

        /// <summary>
        /// Date part of the submission time, set in ProcessDepartureDate and printed in
        /// ##EnquiryAddedDate##.
        /// </summary>
        private DateTime _datDateAdded;

        /// <summary>
        /// Set to false before the enquiry is saved, so the Auto User assignment in
        /// LoadEnquiryIntoVelbevo does not apply to enquiries from this form.
        /// </summary>
        private bool? _strIsAutomatedEnquiry;

        /// <summary>
        /// Method is getting data from the template details for Secure Booking Form
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public string GetSecureBookingForm(string templateId)
        {
            // Returns the template with booking details filled in, as JSON: the JSON text null
            // when no template has that ID, the template unchanged when its body is blank, a JSON
            // string Failure on other errors, and an HTTP 401 when the Token header does not
            // match.
            LoggingManager.Info("Entered into GetSecureBookingForm Method");

            // Read here but compared only inside the try, so a missing header is reported as 401
            // rather than as a failure string.
            var token = System.Web.HttpContext.Current.Request.Headers["Token"];

            Stream req = Request.InputStream;
            // Rewinds the request stream so ReadToEnd starts at the first byte even if earlier
            // reads moved the position.
            req.Seek(0, SeekOrigin.Begin);

            string json = new StreamReader(req).ReadToEnd();
            // This runs before the try, so malformed JSON surfaces as an unhandled exception and
            // not as 401 or Failure. An empty body deserializes to null, which then throws at the
            // first Replace and yields Failure.
            var templateDetails = JsonConvert.DeserializeObject<TemplateDetails>(json);

            // Lets the catch block tell the deliberate 401 apart from other errors, because the
            // HttpException thrown below is caught by this same try.
            bool isUnAuthorizedAccess = false;
            try
            {
                // Precondition for both endpoints: the Token header must be non-empty and equal,
                // by exact ordinal string comparison, to the Token app setting.
                if (!string.IsNullOrEmpty(token) && token == ConfigurationManager.AppSettings["Token"])
                {
                    LoggingManager.Info($"Entered into GetSecureBookingForm Method: ");
                    using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                    {
                        // The ID is compared as text, so templateId 12 matches ID 12 but values
                        // such as 012 or 12 with a leading space do not.
                        var template = velbeVoEntities.EmailTemplates.FirstOrDefault(x => x.ID.ToString() == templateId);

                        // A template with a blank body is returned as stored, placeholders
                        // untouched.
                        if (template != null && !string.IsNullOrWhiteSpace(template.etTemplate))
                        {
                            var HTMLString = template.etTemplate;
                            // Every snippet file is read on each call before any replacement; a
                            // missing file throws, is logged, and the caller gets Failure.
                            var cardHolderName = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardHolderName.html"));
                            var cardHolderBillingAddress = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardHolderBillingAddress.html"));
                            var cardType = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardType.html"));
                            var cardNumber = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardNumber.html"));
                            var cardExpiryDate = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardExpiryDate.html"));
                            var cardSecurityCode = System.IO.File.ReadAllText(Server.MapPath("~/Template/CardSecurityCode.html"));
                            var submitCCDetails = System.IO.File.ReadAllText(Server.MapPath("~/Template/SubmitCCDetails.html"));
                            var travellerAdditionalRequest = System.IO.File.ReadAllText(Server.MapPath("~/Template/TravellerAdditionalRequest.html"));
                            var emailAddress = System.IO.File.ReadAllText(Server.MapPath("~/Template/EmailAddress.html"));
                            var contactNumber = System.IO.File.ReadAllText(Server.MapPath("~/Template/ContactNumber.html"));
                            var flightDetails = System.IO.File.ReadAllText(Server.MapPath("~/Template/FlightDetails.html"));
                            var arrivalTime = System.IO.File.ReadAllText(Server.MapPath("~/Template/ArrivalTime.html"));
                            var hasEsigAgreed = System.IO.File.ReadAllText(Server.MapPath("~/Template/HasAgreedEsig.html"));
                            var additionalRequestsInput = System.IO.File.ReadAllText(Server.MapPath("~/Template/AdditionalRequestsInput.html"));
                            var otherGuestNamesInput = System.IO.File.ReadAllText(Server.MapPath("~/Template/OtherGuestNamesInput.html"));
                            var termsAndConditionsInput = System.IO.File.ReadAllText(Server.MapPath("~/Template/TermsAndConditionsInput.html"));
                            var GDPRInput = System.IO.File.ReadAllText(Server.MapPath("~/Template/GDPRInput.html"));
                            var rentalCharge = System.IO.File.ReadAllText(Server.MapPath("~/Template/RentalCharge.html"));
                            var petDepositCharge = System.IO.File.ReadAllText(Server.MapPath("~/Template/PetDepositCharge.html"));
                            var parkingCharge = System.IO.File.ReadAllText(Server.MapPath("~/Template/ParkingCharge.html"));
                            var securityDepositCharge = System.IO.File.ReadAllText(Server.MapPath("~/Template/SecurityDepositCharge.html"));

                            // Customer-supplied text is HTML-encoded before insertion, so a name
                            // such as <b>Ann</b> shows as literal text instead of markup.
                            // HtmlEncode of null gives null, and Replace with null simply removes
                            // the placeholder.
                            HTMLString = HTMLString.Replace("##Salutation##", HttpUtility.HtmlEncode(templateDetails.CustomerFullName));
                            HTMLString = HTMLString.Replace("##ArrivalDate##", HttpUtility.HtmlEncode(templateDetails.Arrival));
                            // Numeric values need no encoding; PropertyId, NightsCount and
                            // TotalGuests are printed as plain integers.
                            HTMLString = HTMLString.Replace("##PropertyId##", templateDetails.PropertyId.ToString());
                            HTMLString = HTMLString.Replace("##PropertyName##", HttpUtility.HtmlEncode(templateDetails.PropertyName));
                            HTMLString = HTMLString.Replace("##PropertyAddress##", HttpUtility.HtmlEncode(templateDetails.PropertyAddress));
                            HTMLString = HTMLString.Replace("##ClientFirstName##", HttpUtility.HtmlEncode(templateDetails.CustomerFirstName));
                            HTMLString = HTMLString.Replace("##ClientLastName##", HttpUtility.HtmlEncode(templateDetails.CustomerLastName));
                            HTMLString = HTMLString.Replace("##ClientEmailAddress##", HttpUtility.HtmlEncode(templateDetails.CustomerContactEmail));
                            HTMLString = HTMLString.Replace("##Nights##", templateDetails.NightsCount.ToString());
                            HTMLString = HTMLString.Replace("##TotalPassengers##", templateDetails.TotalGuests.ToString());
                            HTMLString = HTMLString.Replace("##PropertyCancellationPolicy##", HttpUtility.HtmlEncode(templateDetails.CancellationPolicy));
                            HTMLString = HTMLString.Replace("##PropertyApartmentType##", HttpUtility.HtmlEncode(templateDetails.ApartmentName));
                            // Left blank here: the enquiry and its reference are only created when
                            // the form is posted to CreateNewEnquirywithPaymentDetails.
                            HTMLString = HTMLString.Replace("##EnquiryRef##", "");
                            // Prints Yes only when TaxPercent is exactly 1; values such as 0, 20
                            // or 1.5 print No, while ##PropertyTaxRates## below shows the raw
                            // number.
                            HTMLString = HTMLString.Replace("##TaxIncluded##", templateDetails.TaxPercent == 1 ? "Yes" : "No");
                            HTMLString = HTMLString.Replace("##Currency##", HttpUtility.HtmlEncode(templateDetails.PropertyCurrency));
                            // Invariant culture keeps a dot as the decimal separator, so a rate of
                            // 125.50 prints as 125.50 whatever the server culture is.
                            HTMLString = HTMLString.Replace("##PropertyRatePerNight##", templateDetails.NightlyRate.ToString(CultureInfo.InvariantCulture));
                            HTMLString = HTMLString.Replace("##PropertyTaxRates##", templateDetails.TaxPercent.ToString(CultureInfo.InvariantCulture));
                            HTMLString = HTMLString.Replace("##TaxNotes##", "");
                            // Both dates use the server's current culture and clock, not the
                            // source's language.
                            HTMLString = HTMLString.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                            HTMLString = HTMLString.Replace("##TodayShort##", DateTime.Now.ToShortDateString());

                            // Snippet HTML is inserted raw because it is form markup. These
                            // replacements run after the value placeholders, so any ##Salutation##
                            // or similar token inside a snippet file stays unreplaced.
                            HTMLString = HTMLString.Replace("##CardHolderName##", cardHolderName);
                            HTMLString = HTMLString.Replace("##CardHolderAddress##", cardHolderBillingAddress);
                            HTMLString = HTMLString.Replace("##CardType##", cardType);
                            HTMLString = HTMLString.Replace("##CardNumber##", cardNumber);
                            HTMLString = HTMLString.Replace("##CardExpiryDate##", cardExpiryDate);
                            HTMLString = HTMLString.Replace("##CardSecurityCode##", cardSecurityCode);
                            HTMLString = HTMLString.Replace("##HasAgreedEsig##", hasEsigAgreed);
                            // Builds a link from velbeVoUrl; for example soCode 5 and templateId
                            // 12 give velbeVoUrl followed by
                            // Booking/EsigTerms?soCode=5&previousTemplateID=12.
                            HTMLString = HTMLString.Replace("##EsigTerms##", PropertiesController.velbeVoUrl + "Booking/EsigTerms?soCode=" + template.etSoCode + "&previousTemplateID=" + templateId);
                            HTMLString = HTMLString.Replace("##SubmitCCDetails##", submitCCDetails);
                            HTMLString = HTMLString.Replace("##TravellerAdditionalRequest##", travellerAdditionalRequest);
                            HTMLString = HTMLString.Replace("##EmailAddress##", emailAddress);
                            HTMLString = HTMLString.Replace("##ContactNumber##", contactNumber);
                            HTMLString = HTMLString.Replace("##FlightDetails##", flightDetails);
                            HTMLString = HTMLString.Replace("##ArrivalTime##", arrivalTime);
                            HTMLString = HTMLString.Replace("##AdditionalRequestsInput##", additionalRequestsInput);
                            HTMLString = HTMLString.Replace("##OtherGuestNamesInput##", otherGuestNamesInput);
                            // The template must use the short tokens ##TermsAndConditionsIn## and
                            // ##GdprIn##, which differ from the snippet file names.
                            HTMLString = HTMLString.Replace("##TermsAndConditionsIn##", termsAndConditionsInput);
                            HTMLString = HTMLString.Replace("##GdprIn##", GDPRInput);
                            HTMLString = HTMLString.Replace("##RentalCharges##", rentalCharge);
                            HTMLString = HTMLString.Replace("##PetDepositCharge##", petDepositCharge);
                            HTMLString = HTMLString.Replace("##ParkingCharge##", parkingCharge);
                            HTMLString = HTMLString.Replace("##SecurityDepositCharge##", securityDepositCharge);

                            // Changes only the tracked entity in memory; no SaveChanges follows,
                            // so the stored template keeps its placeholders and only the returned
                            // JSON carries the filled HTML.
                            template.etTemplate = HTMLString;
                        }

                        LoggingManager.Info($"Exited from GetSecureBookingForm Method");
                        // Serializes the whole entity, including etSoCode and the other columns,
                        // not just the HTML.
                        return JsonConvert.SerializeObject(template);
                    }
                }
                // Reached only when the token check fails.
                isUnAuthorizedAccess = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception e)
            {
                // Turns the caught 401 back into a 401; every other exception is logged and the
                // method falls through to the Failure reply.
                if (isUnAuthorizedAccess)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error(e);
            }

            // JSON-serialized, so the body is the quoted string "Failure", unlike the bare Failure
            // text returned by CreateNewEnquirywithPaymentDetails.
            return JsonConvert.SerializeObject("Failure");
        }

        /// <summary>
        /// Method is for creating enquiry from secure booking form
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        public string CreateNewEnquirywithPaymentDetails()
        {
            // Runs the submission in a fixed order: resolve lookups, save the enquiry, shortlist,
            // acknowledge, track, then validate and store the card. Steps before card validation
            // persist even when the card is rejected; the reply then carries success false and the
            // error template. Any exception reaching the outer catch yields the bare text Failure,
            // possibly after some rows were already saved.
            LoggingManager.Info("Entered into CreateNewEnquirywithPaymentDetails Method");
            var token = System.Web.HttpContext.Current.Request.Headers["Token"];

            bool isUnAuthorizedAccess = false;
            try
            {
                if (!string.IsNullOrEmpty(token) && token == ConfigurationManager.AppSettings["Token"])
                {
                    // Same rewind as in GetSecureBookingForm so the whole body is read.
                    Stream req = Request.InputStream;
                    req.Seek(0, SeekOrigin.Begin);

                    var json = new StreamReader(req).ReadToEnd();
                    // Unlike GetSecureBookingForm, the body is read inside the try, so malformed
                    // JSON yields Failure; an empty body gives null and fails at the next property
                    // access the same way.
                    var enquiryDetails = JsonConvert.DeserializeObject<TemplateDetails>(json);

                    // en-GB order is used for the posted Arrival and Departure strings, so a value
                    // written 03/04 is read as day 3 of month 4.
                    var cultureInfo = new CultureInfo("en-GB", false);
                    var ukDtfi = cultureInfo.DateTimeFormat;

                    // Stays 0 on this path, which steers LoadEnquiryIntoVelbevo into its
                    // no-duplicate branch.
                    var intDuplicate = 0;
                    // A null TemplateId converts to 0 and matches no template; non-numeric text
                    // throws FormatException and ends in Failure.
                    int tempid = Convert.ToInt32(enquiryDetails.TemplateId);
                    // The template's source overrides the posted Source when both the template and
                    // its source row exist; otherwise the posted value is kept for ProcessSource.
                    int? sourceid = _velbeVoEntities.EmailTemplates.FirstOrDefault(x => x.ID == tempid)?.etSoCode;
                    if (sourceid != null)
                    {
                        enquiryDetails.Source = _velbeVoEntities.Sources.FirstOrDefault(x => x.soCode == sourceid)
                            ?.soDescription;
                    }

                    // Computed from the whole details object and written to the log; the value
                    // named strEmailHash further down is a different one.
                    string emailHash = GetEmailHash(enquiryDetails);
                    LoggingManager.Info("emailHash: " + emailHash);
                    // Must run before SendAcknowledgementMail: it sets the source description,
                    // white label and language codes, and the localized today strings that the
                    // acknowledgement template uses.
                    var intSourceCode = ProcessSource(enquiryDetails);

                    // Copied into fields because LoadClient, LoadTraveller, LoadEnquiryIntoVelbevo
                    // and ParseEmailString read the fields rather than the details object.
                    _strTitle = enquiryDetails.Title;
                    _strGroupName = "";
                    _strFirstName = enquiryDetails.CustomerFirstName;
                    _strLastName = enquiryDetails.CustomerLastName;
                    _strEmailAddress = enquiryDetails.CustomerContactEmail;
                    _strTelephone = enquiryDetails.CustomerContactPhone;
                    _NightlyAmount = enquiryDetails.NightlyRate;
                    // Matches the posted currency text against cu_Currencies; a miss adds a
                    // currency through BudgetCategoryService.
                    var currency = _velbeVoEntities.Currencies.FirstOrDefault(x => x.cu_Currencies == enquiryDetails.PropertyCurrency);
                    if (currency != null)
                    {
                        _Currency = currency.cu_Id;
                    }
                    else
                    {
                        // If AddCurrency returns null, Convert.ToInt32 of the null result gives 0.
                        _Currency = Convert.ToInt32(BudgetCategoryService.AddCurrency(enquiryDetails.PropertyCurrency)?.cu_Id);
                    }

                    // Each line of the free-text guest box is one guest. A null box skips this
                    // block; an empty box yields one empty line, which goes to the comments.
                    if (enquiryDetails.OtherGuestNamesInput != null)
                    {
                        string[] guests = enquiryDetails.OtherGuestNamesInput.Split('\n');
                        LoggingManager.Debug("Total guests saved from secure booking form are: " + guests.Length);

                        foreach (var guestLine in guests)
                        {
                            try
                            {
                                var guestdetails = guestLine.Split(',');
                                // A line counts as structured only with exactly six
                                // comma-separated fields, e.g. Mr,Tom,Roe,12,<email>,Son; a name
                                // containing a comma gives seven fields and the line goes to the
                                // comments instead.
                                if (guestdetails.Length == 6)
                                {
                                    LoggingManager.Info("Guests field length is equal to 6");
                                    // Each structured line overwrites these fields, so with
                                    // several valid lines the enquiry's second-guest columns hold
                                    // the last one.
                                    _enEDOtherTitle = guestdetails[0];
                                    _enEDOtherFirstName = guestdetails[1];
                                    _enEDOtherLastName = guestdetails[2];
                                    // A non-numeric age such as twelve throws here; the catch then
                                    // appends the line to the comments, but title, first and last
                                    // name from that line have already been written above.
                                    _enEDOtherAge =int.Parse(guestdetails[3]);
                                    _enEDOtherEmailAddress = guestdetails[4];
                                    _enEDOtherRelationship = guestdetails[5];

                                }
                                else
                                {
                                    LoggingManager.Info("Current Guests field length is not equal to 6");
                                    // Unstructured lines are appended under a separator carrying
                                    // the current time in ddMMMyyyy HH:mm form, one block per
                                    // line.
                                    _strComments =
                                        $"{_strComments}\n----------" +
                                        DateTime.Now.ToString("ddMMMyyyy HH:mm") +
                                        $"----------\nOther Guest Details: {guestLine}";
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingManager.Error(ex);
                                _strComments =
                                    $"{_strComments}\n----------" +
                                    DateTime.Now.ToString("ddMMMyyyy HH:mm") +
                                    $"----------\nOther Guest Details: {guestLine}";
                            }
                        }
                    }

                    // Same wording as savegdprTrackingRecord uses, so the comments and tracking
                    // records agree.
                    string gdprstatus = enquiryDetails.bkGdpr ? "accepted" : "not accepted";
                    string tandcstatus = enquiryDetails.bkTermsAndConditions ? "accepted" : "not accepted";

                    // Adds one summary block after any guest blocks: policies, flight details,
                    // property requests, an e-signature time taken now, arrival time, and the GDPR
                    // and terms answers. Null fields print as empty text.
                    _strComments =
                        $"{_strComments}\n----------" +
                        DateTime.Now.ToString("ddMMMyyyy HH:mm") +
                        $"----------\n\nDeposit Policy:{enquiryDetails.DepositPolicy}" +
                        $"\nCheckIncheckOutPolicy:{enquiryDetails.CheckInCheckOutPolicies}" +
                        $"\nCancellationPolicy:{enquiryDetails.CancellationPolicy}" +
                        $"Flight Details: {enquiryDetails.FlightDetails}" +
                        $"\nProperty Additional Request: {enquiryDetails.PropertyAdditionalRequestsInput}" +
                        $"\nHas agreed ESIG: Aggreed at {DateTime.Now.ToString("ddMMMyyyy HH:mm")}" +
                        $"\n\nEstimated Arrival Time(at Property): {enquiryDetails.ArrivalTime}" +
                        $"\nPrivacy Policy is {gdprstatus} from Secure Booking Form " +
                        $"\nTerms and Conditions are {tandcstatus} from Secure Booking Form";

                    // Each ticked charge adds its own line after the summary block, in the order
                    // rental, pet deposit, parking, security deposit.
                    if (enquiryDetails.RentalCharges)
                    {
                        _strComments += "Client agreed to pay for rental charge\n";
                    }
                    if (enquiryDetails.PetDepositCharge)
                    {
                        _strComments += "Client agreed to pay for pet deposit charge\n";
                    }
                    if (enquiryDetails.ParkingCharge)
                    {
                        _strComments += "Client agreed to pay for parking charge\n";
                    }
                    if (enquiryDetails.SecurityDepositCharge)
                    {
                        _strComments += "Client agreed to pay for security deposit charge\n";
                    }

                    // Returns the canonical country name (null if the lookup throws) and outputs
                    // the country code and time zone. Despite the variable name, that name is what
                    // the duplicate check and the ##EnquiryCountry## placeholder receive.
                    var strEmailHash = ProcessCountryInformation(enquiryDetails, out var intCountryCode, out var intTimeZone);

                    // Overwritten two lines down with the submission time in h:mm tt form, which
                    // the enquiry uses for its added, next-action and last-actioned time fields.
                    var strTimeAdded = "";

                    // Runs after the country step so that a newly inserted city is stored with the
                    // resolved country code.
                    var intCityCode = ProcessCity(enquiryDetails, intCountryCode);

                    _strArrivalDate = enquiryDetails.Arrival;
                    // An unparsable Arrival throws FormatException and ends in Failure, but
                    // source, country and city rows inserted by the earlier steps remain saved.
                    var datArrivalDate = Convert.ToDateTime(_strArrivalDate, ukDtfi);
                    // Also rewrites _strArrivalDate and _strDepartureDate as long date strings and
                    // sets _datDateAdded for the acknowledgement template.
                    strTimeAdded = ProcessDepartureDate(datArrivalDate, enquiryDetails, ukDtfi, out var strNextActionDate,
                        out var strNextActionTime, out var datDepartureDate);

                    _strNumberOfAdults = enquiryDetails.Adults.ToString();
                    // Total guests as text, e.g. 2 adults and 1 child give 3; it fills the
                    // enquiry's total and ##TotalPassengers##.
                    _strPax = (enquiryDetails.Adults + enquiryDetails.Children).ToString();
                    _strNights = enquiryDetails.NightsCount.ToString();
                    _strNumberOfChildren = enquiryDetails.Children.ToString();

                    // 0 when no apartment name was posted or the lookup failed;
                    // LoadEnquiryIntoVelbevo stores 0 as null.
                    var intApartmentTypeCode = ProcessApartmentType(enquiryDetails);
                    _strPropertyRef = enquiryDetails.PropertyId.ToString();

                    ProcessApartmentDetail(enquiryDetails);

                    // Client and traveller are upserted by email in that order; their codes land
                    // in _strClientCode and _strTravellerCode, which the enquiry row references.
                    LoadClient(intCountryCode, intTimeZone);
                    LoadTraveller(intCountryCode, intTimeZone);
                    // Takes the arrival date and the country name returned above; in
                    // LoadEnquiryIntoVelbevo the result only picks a branch together with
                    // intDuplicate, which is 0 here.
                    var isValidDuplicate =
                        _newEnquirySubmissionController.IsValidDuplicateEmail(datArrivalDate, strEmailHash);

                    _strIsAutomatedEnquiry = false;

                    // The trailing 0 is the budget category code, stored as null. This method
                    // rethrows its own errors, so a failed save ends in Failure before any
                    // shortlist or mail.
                    var enquiryReference = LoadEnquiryIntoVelbevo(isValidDuplicate, intDuplicate,
                        strTimeAdded,
                        intCountryCode,
                        intTimeZone,
                        intSourceCode, intCityCode, datArrivalDate,
                        datDepartureDate,
                        enquiryDetails.NightsCount.ToString(),
                        enquiryDetails.Adults.ToString(), _strPax, enquiryDetails.Children, intApartmentTypeCode,
                        0
                    );
                    // Only a positive PropertyId is shortlisted; that row is the one
                    // UpdateSecureBookingFormStatus later flags with prSecureBookingStatus.
                    if (enquiryDetails.PropertyId > 0)
                    {
                        AddPropertiesToShortlist(enquiryReference, enquiryDetails.PropertyId.ToString());
                    }

                    // Errors inside the acknowledgement are logged and swallowed, so a mail
                    // problem does not stop tracking or card processing.
                    SendAcknowledgementMail(enquiryReference, strEmailHash, intSourceCode, enquiryDetails.CustomerFullName);

                    var eventTrackingParameters = new Dictionary<string, string>
                    {
                        {"EnquiryCode", enquiryReference},
                        {"SourceName", enquiryDetails.Source}
                    };

                    // The tracking event carries the enquiry code and the resolved source name.
                    TrackingAPI.InsertTrackingRecord("New enquiry added from TAS", eventTrackingParameters);

                    // Stores the new code on the details object because the GDPR records, payment
                    // details and status update all key on EnquiryId.
                    enquiryDetails.EnquiryId = Convert.ToInt32(enquiryReference);

                    // Save gdpr to tracking record
                    savegdprTrackingRecord(enquiryDetails);

                    // Runs after the enquiry exists, so a rejected card still leaves the enquiry,
                    // shortlist row and acknowledgement in place.
                    var isCardValidation = ValidatingCardDetails(enquiryDetails);
                    var resulttemplate = new ResultTemplate();

                    resulttemplate.success = isCardValidation;
                    if (isCardValidation)
                    {
                        // Both message lookups take the enquiry code and the posted template ID to
                        // pick a template for the enquiry's source in the template's language; the
                        // result may be null.
                        EmailTemplate successMessage = SuccessMessage(Convert.ToInt32(enquiryReference),
                            Convert.ToInt32(enquiryDetails.TemplateId));
                        LoggingManager.Info("Exited from GetSecureBookingForm Method");
                        resulttemplate.etTemplate = successMessage;
                        return JsonConvert.SerializeObject(resulttemplate);
                    }

                    EmailTemplate errorMessage = ErrorMessage(Convert.ToInt32(enquiryReference),
                        Convert.ToInt32(enquiryDetails.TemplateId));
                    resulttemplate.etTemplate = errorMessage;
                    return JsonConvert.SerializeObject(resulttemplate);
                }

                isUnAuthorizedAccess = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception e)
            {
                if (isUnAuthorizedAccess)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error(e);
            }

            // Bare text, not JSON, unlike the failure reply of GetSecureBookingForm.
            return "Failure";
        }

        /// <summary>
        /// Save gdpr and it's term and conditions in tracking records
        /// </summary>
        /// <param name="enquiryDetails"></param>
        private void savegdprTrackingRecord(TemplateDetails enquiryDetails)
        {
            // Writes two tracking records on every call, one for GDPR and one for the terms; both
            // status strings are always non-empty, so neither check skips a record.
            string gdprstatus = enquiryDetails.bkGdpr ? "accepted" : "not accepted";
            string tandcstatus = enquiryDetails.bkTermsAndConditions ? "accepted" : "not accepted";

            // save gdpr details
            if (!string.IsNullOrWhiteSpace(gdprstatus))
            {
                // trenCode comes from EnquiryId, which the caller sets just before, so this must
                // run after the enquiry is saved.
                _velbeVoEntities.TrackingRecords.Add(new TrackingRecord
                {
                    trenCode = enquiryDetails.EnquiryId,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trDescription = "GDPR is " + gdprstatus
                });
                // Saved one at a time; if the second save fails, the first record stays and the
                // exception reaches the caller's catch.
                _velbeVoEntities.SaveChanges();
            }

            if (!string.IsNullOrWhiteSpace(tandcstatus))
            {
                _velbeVoEntities.TrackingRecords.Add(new TrackingRecord
                {
                    trenCode = enquiryDetails.EnquiryId,
                    trStatus = "L",
                    trDateStamp = DateTime.Today,
                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                    trDescription = "Terms and conditions are " + tandcstatus
                });
                _velbeVoEntities.SaveChanges();
            }

        }

        /// <summary>
        /// Method is getting success message for Secure Booking Form
        /// </summary>
        /// <param name="enCode"></param>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public EmailTemplate SuccessMessage(int enCode, int templateId)
        {
            // Picks the success message template in up to four tries: the enquiry's source in the
            // form template's language, that source in any language, the DEFAULT source or code 0
            // in that language, then DEFAULT or 0 in any language. The type is compared after
            // ToUpper and Trim and status must be L. Any exception is logged and null returned.
            try
            {
                LoggingManager.Debug("Entering into SuccessMessage method");
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // The posted template supplies the language and the enquiry supplies the
                    // source code; both are read in a separate context opened for this lookup.
                    EmailTemplate template = velbeVoEntities.EmailTemplates.FirstOrDefault(x => x.ID == templateId);
                    Enquiry enquiryDetails = velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    EmailTemplate emailTemplate =
                        velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                            x.etSoCode == enquiryDetails.enEDSourceCode &&
                            x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" &&
                            x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                    if (emailTemplate == null)
                    {
                        emailTemplate = velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                            x.etSoCode == enquiryDetails.enEDSourceCode &&
                            x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" &&
                            x.etStatus == "L");
                        if (emailTemplate == null)
                        {
                            // Fallback source id, found by the description DEFAULT.
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var defaultemailTemplate = velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                                (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() ==
                                "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" &&
                                x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                            if (defaultemailTemplate == null)
                            {
                                // Last resort; null when no template of this type exists for the
                                // default source or code 0.
                                return velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                                    (x.etSoCode == soDefaultCode || x.etSoCode == 0) &&
                                    x.etTemplateType.ToUpper().Trim() ==
                                    "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" &&
                                    x.etStatus == "L");
                            }

                            return defaultemailTemplate;
                        }

                        return emailTemplate;
                    }

                    LoggingManager.Debug("Exited from SuccessMessage method");
                    return emailTemplate;
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Method is getting error message for Secure Booking Form
        /// </summary>
        /// <param name="enCode"></param>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public EmailTemplate ErrorMessage(int enCode, int templateId)
        {
            // Mirrors SuccessMessage step for step with the error message template type, including
            // the four-stage fallback and null on exception.
            try
            {
                LoggingManager.Debug("Entering into ErrorMessage method");
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    EmailTemplate template = velbeVoEntities.EmailTemplates.FirstOrDefault(x => x.ID == templateId);
                    Enquiry enquiryDetails = velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    EmailTemplate emailTemplate =
                        velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                            x.etSoCode == enquiryDetails.enEDSourceCode &&
                            x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" &&
                            x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                    if (emailTemplate == null)
                    {
                        emailTemplate = velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                            x.etSoCode == enquiryDetails.enEDSourceCode &&
                            x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" &&
                            x.etStatus == "L");
                        if (emailTemplate == null)
                        {
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var defaultemailTemplate = velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                                (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() ==
                                "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" &&
                                x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                            if (defaultemailTemplate == null)
                            {
                                return velbeVoEntities.EmailTemplates.FirstOrDefault(x =>
                                    (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() ==
                                    "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" &&
                                    x.etStatus == "L");
                            }

                            return defaultemailTemplate;
                        }

                        return emailTemplate;
                    }

                    LoggingManager.Debug("Exited from ErrorMessage method");
                    return emailTemplate;
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }

            return null;
        }
        /// <summary>
        /// Check card details are valid or not
        /// and try to save in fivewin
        /// </summary>
        /// <param name="enquiryDetails"></param>
        /// <returns></returns>
        private bool ValidatingCardDetails(TemplateDetails enquiryDetails)
        {
            // Returns true only when the expiry format and card number pass, the billing details
            // are stored and the tracking record is saved; invalid input returns false without
            // storing anything.
            LoggingManager.Debug("Entered into ValidatingCardDetails method");
            var isValid = false;
            // A ModelState error stops processing before any card data is stored.
            if (ModelState.IsValid == false)
            {
                LoggingManager.Debug("Card details are not valid");

                return false;
            }

            // Validate expirydate
            var validationRegex = new Regex("^(0[1-9]|1[0-2])\\/([0-9]{4}|[0-9]{2})$");
            // Accepts MM/YY or MM/YYYY with month 01 to 12: 07/27 and 07/2027 pass, 7/27 and 13/27
            // fail. A null ExpiryDate throws here, outside any local catch, so the caller replies
            // Failure.
            if (validationRegex.IsMatch(enquiryDetails.ExpiryDate))
            {
                // The number check runs only after the expiry format passes.
                isValid = CheckValidcardNumbers(enquiryDetails);
            }

            if (isValid)
            {
                //  // save to fivewin and velbeVo
                if (SaveBillingDetails(enquiryDetails))
                {
                    // The tracking record is written only after the billing details were stored
                    // locally and accepted by the remote service.
                    var isUpdated = SaveTrackingRecordWhenSavedBillingDetails(enquiryDetails);
                    // When the tracking record is saved the result is true even if
                    // UpdateSecureBookingFormStatus fails, because isUpdated is returned below; a
                    // failed tracking save returns false.
                    if (isUpdated && UpdateSecureBookingFormStatus(enquiryDetails))
                    {
                        return true;
                    }

                    LoggingManager.Info("Exited from ValidatingCardDetails method");
                    return isUpdated;
                }
                else
                {
                    return false;
                }
            }

            LoggingManager.Debug("Card details are not valid");
            return false;
        }
        /// <summary>
        /// update property and enquiry after card success
        /// </summary>
        /// <param name="cardDetails"></param>
        /// <returns></returns>
        private bool UpdateSecureBookingFormStatus(TemplateDetails cardDetails)
        {
            // Flags the shortlisted property row for this enquiry and property with
            // prSecureBookingStatus, sets the enquiry to Book Now at progress 70 and passes its
            // code to SolrService. Missing rows are skipped, and true is returned unless an
            // exception occurs.
            try
            {
                LoggingManager.Debug("Entered into UpdateSecureBookingFormStatus method");

                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Matches the row AddPropertiesToShortlist inserted; if that insert failed, no
                    // row is found and only the enquiry is updated.
                    var propertyDetail = velbeVoEntities.Properties.FirstOrDefault(x=>x.prEnCode ==cardDetails.EnquiryId && x.prPropertyCode == cardDetails.PropertyId);
                    if (propertyDetail != null)
                    {
                        propertyDetail.prSecureBookingStatus = true;
                        velbeVoEntities.SaveChanges();
                    }

                    var enquiryDetails = velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == cardDetails.EnquiryId);
                    if (enquiryDetails != null)
                    {
                        enquiryDetails.enManualStatus = "Book Now";
                        enquiryDetails.enProgress = "70";
                        velbeVoEntities.SaveChanges();

                        // Called after SaveChanges, with the code of the enquiry just updated.
                        var solrService = new SolrService();
                        solrService.AddEnquiry(enquiryDetails.enCode);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }

            return false;
        }
        /// <summary>
        /// Save tracking records
        /// </summary>
        /// <param name="enquiryDetails"></param>
        /// <returns></returns>
        private bool SaveTrackingRecordWhenSavedBillingDetails(TemplateDetails enquiryDetails)
        {
            // Adds one tracking record pointing to the shortlist tab, with a next action one day
            // from now; returns false on any exception.
            LoggingManager.Info("Entered into SaveTrackingRecordWhenSavedBillingDetails method");
            try
            {
                using (var context = new velbeVoEntities())
                {
                    var trackingRecord = new TrackingRecord
                    {
                        trenCode = enquiryDetails.EnquiryId,
                        trStatus = "L",
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trDescription =
                            $"Saved Payment Details using Secure Booking Form, see shortlist tab for cc icon",
                        trNextActionDate = DateTime.Now.AddDays(1),
                        trNextActionTime = DateTime.Now.ToShortTimeString()
                    };
                    // Uses its own context, so this save does not depend on pending changes in the
                    // shared context.
                    context.TrackingRecords.Add(trackingRecord);
                    context.SaveChanges();
                    LoggingManager.Info("Exited from SaveTrackingRecordWhenSavedBillingDetails method");
                    return true;
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }

            return false;
        }
        /// <summary>
        /// Check whether the card numbers are valid or not
        /// </summary>
        /// <param name="enquiryDetails"></param>
        /// <returns></returns>
        private bool CheckValidcardNumbers(TemplateDetails enquiryDetails)
        {
            // Checks the digits against a pattern chosen by CardType; the type text must equal one
            // of the five names exactly, including case, or the result is false.
            try
            {
                LoggingManager.Debug("Entered into CheckValidcardNumbers method");

                // Whitespace is removed first, so digits typed in groups of four with spaces are
                // checked as one run; a null CardNumber throws and is caught as invalid.
                string cardNumber = Regex.Replace(enquiryDetails.CardNumber, @"\s+", "");

                if (enquiryDetails.CardType == "American Express")
                {
                    // American Express: 15 digits starting with 34 or 37.
                    Regex regex = new Regex(@"^3[47][0-9]{13}$");
                    if (regex.IsMatch(cardNumber))
                    {
                        return true;
                    }
                }

                if (enquiryDetails.CardType == "Visa")
                {
                    // Visa: starts with 4, 13 or 16 digits in total.
                    Regex regex = new Regex(@"^4[0-9]{12}(?:[0-9]{3})?$");
                    if (regex.IsMatch(cardNumber))
                    {
                        return true;
                    }
                }

                if (enquiryDetails.CardType == "Master Card")
                {
                    // Master Card: 16 digits starting with 51 to 55.
                    Regex regex = new Regex(@"^5[1-5][0-9]{14}$");
                    if (regex.IsMatch(cardNumber))
                    {
                        return true;
                    }
                }

                if (enquiryDetails.CardType == "VISA debit/electron/maestro")
                {
                    // Starts with 4, 5 or 6, then 12 digits plus an optional 3 to 6 more: 13 or 16
                    // to 19 digits in total, so 14 or 15 digits fail.
                    Regex regex = new Regex(@"^(4|5|6)[0-9]{12}(?:[0-9]{3,6})?$");
                    if (regex.IsMatch(cardNumber))
                    {
                        return true;
                    }
                }

                if (enquiryDetails.CardType == "VISA credit")
                {
                    // Starts with 4 or 6, 15 or 16 digits in total.
                    Regex regex = new Regex(@"^(4|6)[0-9]{14}(?:[0-9]{1})?$");
                    if (regex.IsMatch(cardNumber))
                    {
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                LoggingManager.Debug("Card details are not valid");
                LoggingManager.Error(e);
            }

            // Reached for an unknown type, a pattern mismatch or a caught exception.
            LoggingManager.Debug("Card details are not valid");
            LoggingManager.Debug("Exited from CheckValidcardNumbers method");
            return false;
        }
        /// <summary>
        /// Save card details to fivewin using api
        /// </summary>
        /// <param name="enquiryDetails"></param>
        /// <returns></returns>
        private bool SaveBillingDetails(TemplateDetails enquiryDetails)
        {
            // Stores encrypted card data split in two: the first half in a local PaymentDetails
            // row with the traveller's contact answers, the second half with that row's id posted
            // to the FivewinUrl service. Returns the remote call's success; any exception,
            // including one from encryption, returns false.
            LoggingManager.Info("Entered into SaveBillingDetails method");
            try
            {
                // Same whitespace removal as CheckValidcardNumbers, so the stored number is the
                // one that was validated.
                string cardNumber = Regex.Replace(enquiryDetails.CardNumber, @"\s+", "");

                // Joins holder name, billing address, card type, number and expiry with hyphens
                // plus a trailing hyphen into one plaintext, encrypted as a single RSA block.
                var encryptedData =
                    Encryption($"{enquiryDetails.CardholderName}" +
                               $"-{enquiryDetails.CardhorderBillingAddress}" +
                               $"-{enquiryDetails.CardType}" +
                               $"-{cardNumber}" +
                               $"-{enquiryDetails.ExpiryDate}" +
                               $"-");

                // Encryption returns a Base64 string or throws; its failures arrive in the catch
                // below.
                if (encryptedData != null)
                {
                    // With a 1024-bit key the ciphertext is 128 bytes, 172 Base64 characters, so
                    // part1 is characters 0 to 85 and part2 characters 86 to 171; neither part
                    // alone holds the whole ciphertext.
                    var length = encryptedData.Length;
                    var part1 = encryptedData.Substring(0, length / 2);
                    var part2 = encryptedData.Substring(encryptedData.Length - length / 2, length / 2);

                    // The local row keeps part1 plus the contact, flight, arrival and charge
                    // answers, stamped with the current time as the e-signature agreement time.
                    var model = new PaymentDetail()
                    {
                        pdEnCode = enquiryDetails.EnquiryId,
                        pdPrCode = enquiryDetails.PropertyId,
                        pdEncryptedData = part1,
                        pdTrEmailAddress = enquiryDetails.CustomerContactEmail,
                        pdTrContactNumber = enquiryDetails.ContactNumber,
                        pdTrFlightDetails = enquiryDetails.FlightDetails,
                        pdTrArrivalTime = enquiryDetails.ArrivalTime,
                        pdTrAdditionalRequest = enquiryDetails.TravellerAdditionalRequest,
                        HasAgreedEsigDateTime = DateTime.Now,
                        pdRentalCharge = enquiryDetails.RentalCharges,
                        pdPetDepositCharge = enquiryDetails.PetDepositCharge,
                        pdParkingCharge = enquiryDetails.ParkingCharge,
                        pdSecurityDepositsCharge = enquiryDetails.SecurityDepositCharge
                    };

                    // Saved before the remote call so pdID is generated and can be sent with
                    // part2; if the remote call fails, this row stays.
                    _velbeVoEntities.PaymentDetails.Add(model);
                    _velbeVoEntities.SaveChanges();

                    // Links the remote half to the local row through VelbeVoId and to the enquiry
                    // and property codes.
                    FivewinPaymentDetails paymentDetails =
                        new FivewinPaymentDetails
                        {
                            VelbeVoId = model.pdID,
                            EnCode = enquiryDetails.EnquiryId,
                            PrCode = enquiryDetails.PropertyId,
                            Encrypteddata = part2
                        };

                    var fivewinUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                    var client = new HttpClient() { BaseAddress = new Uri($"{fivewinUrl}") };
                    // Blocks on Result until the POST completes; a non-success status returns
                    // false, while a transport error throws and also returns false through the
                    // catch.
                    var FivewinSaveResult = client.PostAsJsonAsync("FivewinApi/SavePaymentDetailsOfDocusign/",
                        paymentDetails).Result;
                    return FivewinSaveResult.IsSuccessStatusCode;
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }
            LoggingManager.Debug("Exception while saving payment details");
            LoggingManager.Debug("Exited from SaveBillingDetails method");
            return false;
        }

        /// <summary>
        /// RSA-encrypts the UTF-8 text with the key XML from the RsaEncryptionKey setting using
        /// OAEP padding and returns Base64. Text longer than the key allows, 86 bytes for a
        /// 1024-bit key with OAEP and SHA-1, throws CryptographicException.
        /// </summary>
        public static string Encryption(string strText)
        {
            string EncryptionKey = ConfigurationManager.AppSettings["RsaEncryptionKey"];
            var encodeToByte = System.Text.Encoding.UTF8.GetBytes(strText);
            // The 1024 size applies only until FromXmlString replaces it with the configured key.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                try
                {
                    rsa.FromXmlString(EncryptionKey);
                    var encoded = rsa.Encrypt(encodeToByte, true);
                    return Convert.ToBase64String(encoded);
                }
                finally
                {
                    // Clearing PersistKeyInCsp in finally keeps the imported key out of the key
                    // container after disposal, even when encryption throws.
                    rsa.PersistKeyInCsp = false;
                }
            }
        }

        /// <summary>
        /// Fetches the property from the TasUrl data hub API and inserts it as the enquiry's
        /// current proposal in Properties, then passes the enquiry code to SolrService. Every
        /// failure is logged and swallowed, so the caller continues.
        /// </summary>
        private void AddPropertiesToShortlist(string enquiryReference, string propertyId)
        {
            try
            {
                LoggingManager.Debug("Entered into add properties to shortlist method");
                LoggingManager.Debug("propertyId: " + propertyId);
                try
                {
                    // Popup link without a slash before the id, e.g. property 42 gives TasUrl
                    // followed by /propertyid42?popupClass=true.
                    var fullPropertyUrl = VelbeVoConstants.TasUrl + "/propertyid" + propertyId +
                                          "?popupClass=true";
                    var req = WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId);
                    // An empty WebProxy with no address sends the request directly instead of
                    // through a default proxy.
                    req.Proxy = new WebProxy();
                    // Synchronous GET; a non-success HTTP status throws WebException, which is
                    // caught below.
                    var responseStream = req.GetResponse().GetResponseStream();
                    if (responseStream != null)
                    {
                        var reader = new StreamReader(responseStream);

                        // The whole trimmed body is deserialized; a null result makes the Name
                        // access below throw, which is logged.
                        var properties =
                            JsonConvert.DeserializeObject<PropertyJsonEntity>(reader.ReadToEnd().Trim());

                        // Name fills both the short description and the name; prCurrentProposal is
                        // 1 and both dates are set to now.
                        Property propertyToInsert = new Property
                        {
                            prEnCode = Convert.ToInt32(enquiryReference),
                            prPropertyCode = Convert.ToInt32(propertyId),
                            prCurrentProposal = 1,
                            prShortDescription = properties.Name,
                            prName = properties.Name,
                            prPropertyPopUpHTML = fullPropertyUrl,
                            prLongDescription = properties.Desc,
                            prDateAdded = DateTime.Now,
                            prUTCDateAdded = Utilities.GetUTCDifference(),
                            prCancellationPolicy = properties.CancellationPolicy,
                            prCurrency = properties.Currency,
                            prClientRequestedDate = DateTime.Now,
                            prPriority = properties.Priority
                        };

                        _velbeVoEntities.Properties.Add(propertyToInsert);
                        _velbeVoEntities.SaveChanges();

                        if (!string.IsNullOrWhiteSpace(enquiryReference))
                        {
                            SolrService service = new SolrService();
                            service.AddEnquiry(int.Parse(enquiryReference));
                        }
                    }
                }
                catch (Exception propertyInsertException)
                {
                    LoggingManager.Error(propertyInsertException);
                    LoggingManager.Error("Error occurred while adding properties to shortlist");
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
                LoggingManager.Error("Error occurred while adding properties to shortlist");
            }
        }

        /// <summary>
        /// Builds and saves the Enquiry row from the parameters and the fields set by earlier
        /// steps, flags duplicates when that feature is on, passes the code to SolrService and
        /// returns the code as text. Errors are logged and rethrown.
        /// </summary>
        private string LoadEnquiryIntoVelbevo(bool isValidDuplicate, int intDuplicate,
            string strTimeAdded, int? intCountryCode, int intTimeZone, int intSourceCode, int intCityCode,
            DateTime datArrivalDate, DateTime datDepartureDate, string intNights, string intAdults, string intPax,
            int intChildren, int intApartmentTypeCode, int intBudgetCategoryCode)
        {
            LoggingManager.Info("Entered into LoadEnquiryIntoVelbevo Method");
            try
            {
                // Joins four random strings from NewEnquirySubmissionController.RandomStr into the
                // enquiry's duplicate check key.
                var duplicateCheckKey = NewEnquirySubmissionController.RandomStr() +
                                        NewEnquirySubmissionController.RandomStr() +
                                        NewEnquirySubmissionController.RandomStr() +
                                        NewEnquirySubmissionController.RandomStr();
                string progressCode;
                int deadReasonCode;
                string duplicateWarning;
                // Three cases: not valid with a duplicate gives progress 40, dead reason 8 and a
                // See warning; valid with a duplicate gives progress 10 and the warning; otherwise
                // progress 10, reason 0 and no warning. The caller passes intDuplicate 0, so the
                // last case applies.
                if (!isValidDuplicate && intDuplicate > 0)
                {
                    progressCode = "40";
                    deadReasonCode = 8;
                    duplicateWarning = "See " + intDuplicate + Environment.NewLine;
                }
                else if (isValidDuplicate && intDuplicate > 0)
                {
                    progressCode = "10";
                    deadReasonCode = 0;
                    duplicateWarning = "See " + intDuplicate + Environment.NewLine;
                }
                else
                {
                    progressCode = "10";
                    deadReasonCode = 0;
                    duplicateWarning = "";
                }

                // Trimmed so a missing title leaves no leading space, e.g. an empty title with Ann
                // Roe gives Ann Roe; a missing first name still leaves a double space inside.
                var salution = _strTitle + " " + _strFirstName + " " + _strLastName;
                salution = salution.Trim();

                // Zero codes from the lookups become null so no 0 is written to these nullable
                // columns; a zero city code also nulls the corrected city code below.
                int? budgetCategory = intBudgetCategoryCode;

                if (budgetCategory == 0)
                {
                    budgetCategory = null;
                }

                int? apartmentType = intApartmentTypeCode;

                if (apartmentType == 0)
                {
                    apartmentType = null;
                }

                int? country = intCityCode;

                if (country == 0)
                {
                    country = null;
                }

                int? intCountryCodeCheck = intCountryCode;

                if (intCountryCodeCheck == 0)
                {
                    intCountryCodeCheck = null;
                }

                // Nights arrives as text and is parsed back to an int; an empty value leaves 0.
                int? nights = 0;

                if (!string.IsNullOrWhiteSpace(intNights) )
                {
                    nights = int.Parse(intNights);
                }

                // Client, traveller and first-guest blocks take the same name, email and phone
                // fields; client and traveller country codes are written as 0 while
                // enEDCountryCode gets the resolved code. The next action is two hours ahead.
                // enEDBudgetAmount rounds the nightly rate to the nearest integer with halves to
                // even: 125.5 becomes 126, 124.5 becomes 124.
                var enquiryToAdd = new Enquiry
                {
                    enProgress = progressCode,
                    enUserAdded = "API",
                    enPrimaryContactName = _strTitle + " " + _strFirstName + " / " + _strLastName,
                    enPrimarySalutation = salution,
                    enDuplicateCheckKey = duplicateCheckKey,
                    enEDDateAdded = DateTime.Now,
                    enEDTimeAdded = strTimeAdded,
                    enEDDateNextAction = DateTime.Now.AddHours(2),
                    enEDTimeNextAction = strTimeAdded,
                    enEDDateLastActioned = DateTime.Now,
                    enEDTimeLastActioned = strTimeAdded,

                    enCDCompanyName = _strCompanyName,
                    enCDClientCode = _strClientCode,
                    enCDTitle = _strTitle,
                    enCDFirstName = _strFirstName,
                    enGroupName = _strGroupName,
                    enCDLastName = _strLastName,
                    enCDEmailAddress = _strEmailAddress,
                    enCDTelephone1 = _strTelephone,
                    enCDCountryCode = 0,
                    enCDTimeZone = intTimeZone,

                    enTRCompanyName = _strCompanyName,
                    enTRClientCode = _strTravellerCode,
                    enTRTitle = _strTitle,
                    enTRFirstName = _strFirstName,
                    enTRLastName = _strLastName,
                    enTREmailAddress = _strEmailAddress,
                    enTRTelephone1 = _strTelephone,
                    enTRCountryCode = 0,
                    enTRTimeZone = intTimeZone,
                    enTRPrimaryContact = 1,

                    enED1Title = _strTitle,
                    enED1FirstName = _strFirstName,
                    enED1LastName = _strLastName,
                    enED1EmailAddress = _strEmailAddress,

                    enEDSourceCode = intSourceCode,
                    enEDCityCode = country,
                    enEDCityName = _strCity,
                    enEDCountryCode = intCountryCodeCheck,
                    enEDDateOfArrival = datArrivalDate,
                    enEDDepartureDate = datDepartureDate,
                    enEDNights = nights,
                    enEDNoAdultPassengers = intAdults,
                    enEDTotalPassengers = intPax,
                    enEDNoChildren = intChildren.ToString(),
                    enEDTripType = _strReason,

                    enEDBudgetCategoryCode = budgetCategory,
                    enEDApartmentTypeCode = apartmentType,
                    enEDPreferredContact = _strPreferredMethodOfContact,

                    enEDComments = _strComments,
                    enEDSpecificApartment = _strSpecificApartment,
                    enSourceReadOnly = intSourceCode != 0,
                    enECDeadReasonCode = deadReasonCode,
                    enDuplicateWarning = duplicateWarning,
                    enEDUTCDateAdded = Utilities.GetUTCDifference(),
                    enEDUTCLastActioned = Utilities.GetUTCDifference(),
                    enEDUTCNextActioned = Utilities.GetUTCDifference(),
                    enEDIsAutomatedEnquiry = _strIsAutomatedEnquiry,
                    enEDBudgetAmount = Convert.ToInt32(_NightlyAmount),
                    enEDCorrectedCityCode = country,
                    enEDBudgetCurrency = _Currency,
                    enECBookingNotes = _enECBookingNotes,
                    enED2Title = _enEDOtherTitle,
                    enED2FirstName = _enEDOtherFirstName,
                    enED2LastName = _enEDOtherLastName,
                    enED2Age = _enEDOtherAge,
                    enED2EmailAddress = _enEDOtherEmailAddress,
                    enED2Relationship = _enEDOtherRelationship
                };
                // Skipped on this path because the caller sets the flag to false.
                if (_strIsAutomatedEnquiry == true)
                {
                    enquiryToAdd.enEDUserAssigned = "Auto User";
                }

                // A null or false status, including when its lookup fails, skips the duplicate
                // search.
                if (GetDuplicateStatus() == true)
                {
                    // Searches with the same email for client and traveller, the nullable city
                    // code and the arrival date. If the search throws it returns null, the Count
                    // access below throws, and the rethrow ends the submission as Failure.
                    var duplicateResult =
                        CheckForDuplicatesAndHighlightTheEnquiry
                        (_strEmailAddress, _strEmailAddress,
                            country, datArrivalDate);
                    string jsonused = JsonConvert.SerializeObject(duplicateResult);
                    if (duplicateResult.Count > 0)
                    {
                        // Any hit sets progress 80 and stores the matching codes as a JSON array,
                        // e.g. [101,102].
                        enquiryToAdd.enProgress = "80";
                        enquiryToAdd.enDuplicates = jsonused;
                    }
                }

                _velbeVoEntities.Enquiries.Add(enquiryToAdd);
                // SaveChanges fills enCode from the database.
                _velbeVoEntities.SaveChanges();

                int enquiryReference = enquiryToAdd.enCode;
                LoggingManager.Info($"Enquiry Ref No:" + enquiryReference);
                // If the saved row still reports code 0, the fixed value 99999999 is used as the
                // reference instead.
                if (enquiryReference == 0)
                {
                    enquiryReference = 99999999;
                }

                // When a valid duplicate was passed in, the warning is rewritten to reference the
                // new enquiry's own code.
                if (isValidDuplicate && intDuplicate > 0)
                {
                    var enquiry =
                        _velbeVoEntities.Enquiries.FirstOrDefault(x =>
                            x.enCode == enquiryReference);
                    if (enquiry != null)
                    {
                        enquiry.enDuplicateWarning = "See " + enquiryReference + Environment.NewLine;
                    }

                    _velbeVoEntities.SaveChanges();
                }

                // Called after all saves, so the reference passed is the final one returned to the
                // caller.
                SolrService service = new SolrService();
                service.AddEnquiry(enquiryReference);
                return enquiryReference.ToString();
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while loading enquiry");
                // Rethrown so the caller stops before shortlisting or mailing an enquiry that was
                // not saved.
                throw;
            }
        }

        /// <summary>
        /// Reads the first DuplicatesStatus row; no row or an exception yields false, so duplicate
        /// flagging stays off unless a row says true.
        /// </summary>
        private bool? GetDuplicateStatus()
        {
            try
            {
                var context = new velbeVoEntities();
                var status = context.DuplicatesStatus.FirstOrDefault();
                if (status != null)
                    return status.dsDuplicateStatus;
            }
            catch (Exception exception)
            {
                LoggingManager.Error($"Error occurred while checking for duplicate status: {exception}");
            }
            return false;
        }

        /// <summary>
        /// Calls the DuplicatesSearch function and materializes the matching codes; returns null
        /// after logging if it throws.
        /// </summary>
        private List<int?> CheckForDuplicatesAndHighlightTheEnquiry(string enCdEmailAddress, string enTrEmailAddress,
            int? intCityCode, DateTime? datArrivalDate)
        {
            LoggingManager.Info("Entered into checking for duplicate enquiries method");
            try
            {
                var db = new velbeVoEntities();

                var resultTable = db.DuplicatesSearch(enCdEmailAddress, enTrEmailAddress,
                    intCityCode, datArrivalDate);

                return resultTable.ToList();
            }
            catch (Exception exception)
            {
                LoggingManager.Error($"Error occurred while checking for duplicate enquiries: {exception}");
            }
            return null;
        }

        /// <summary>
        /// Chooses the specific apartment text: PropertyName when present, otherwise ApartmentName;
        /// errors are logged and leave whatever was set.
        /// </summary>
        private void ProcessApartmentDetail(TemplateDetails enquiryDetails)
        {
            LoggingManager.Info("Entered into Processing apartment detail method");
            try
            {
                _strSpecificApartment = "";
                _strSpecificApartment = enquiryDetails.PropertyName;
                if (NullOrWhiteSpace.IsNullOrWhiteSpace(_strSpecificApartment))
                {
                    _strSpecificApartment = enquiryDetails.ApartmentName;
                }
                LoggingManager.Info("Exited form Processing apartment detail method");
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while Processing apartment detail");
            }
        }

        /// <summary>
        /// Finds a status L apartment type by description ignoring case, or inserts one, and
        /// returns its code; 0 when no name was posted or an error occurred. The canonical spelling
        /// stays in _strApartmentType for ##EnquiryApartmentType##.
        /// </summary>
        private int ProcessApartmentType(TemplateDetails enquiryDetails)
        {
            LoggingManager.Info("Entered into Process apartment type method");
            var apartmentTypeToReturn = 0;
            try
            {
                _strApartmentType = "";
                _strApartmentType = enquiryDetails.ApartmentName;
                if (!NullOrWhiteSpace.IsNullOrWhiteSpace(_strApartmentType))
                {
                    var apartmentType = _velbeVoEntities.ApartmentTypes.FirstOrDefault(x =>
                        x.atDescription.ToUpper() == _strApartmentType.ToUpper() && x.atStatus == "L");
                    if (apartmentType != null)
                    {
                        apartmentTypeToReturn = apartmentType.atCode;
                        _strApartmentType = apartmentType.atDescription;
                    }

                    if (apartmentTypeToReturn == 0 && !NullOrWhiteSpace.IsNullOrWhiteSpace(_strApartmentType))
                    {
                        var apartmentType3 = new ApartmentType
                        {
                            atDescription = _strApartmentType,
                            atStatus = "L"
                        };
                        _velbeVoEntities.ApartmentTypes.Add(apartmentType3);
                        _velbeVoEntities.SaveChanges();
                        // Looks the new row up again by description rather than reading its
                        // generated key; if several rows share the description, whichever the
                        // query returns first is used.
                        var apartmentTypeToFind = _velbeVoEntities.ApartmentTypes.FirstOrDefault(x =>
                            x.atDescription.ToUpper() == _strApartmentType.ToUpper() && x.atStatus == "L");
                        if (apartmentTypeToFind != null)
                        {
                            apartmentTypeToReturn = apartmentTypeToFind.atCode;
                            _strApartmentType = apartmentTypeToFind.atDescription;
                        }

                        LoggingManager.Info("Exited from Processing apartment detail method");
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while Processing apartment type");
            }

            return apartmentTypeToReturn;
        }

        /// <summary>
        /// Sets the added date and time and the next-action values from the current clock and
        /// parses Departure in en-GB order. Returns the time added, e.g. 2:05 PM at 14:05 under an
        /// English culture.
        /// </summary>
        private string ProcessDepartureDate(DateTime datArrivalDate, TemplateDetails enquiryDetails, DateTimeFormatInfo ukDtfi,
            out DateTime datNextActionDate, out string strNextActionTime, out DateTime datDepartureDate)
        {
            LoggingManager.Info("Entered into Processing departure date method");
            _datDateAdded = DateTime.Now.Date;
            var timeAdded = DateTime.Now.ToString("h:mm tt");
            datNextActionDate = DateTime.Now.Date;
            // Two hours ahead, in h:mm tt form.
            strNextActionTime = DateTime.Now.AddHours(2).ToString("h:mm tt");
            // Long date in the current culture; ParseEmailString parses this text back with the
            // same culture.
            _strArrivalDate = datArrivalDate.ToLongDateString();
            _strDepartureDate = "";
            _strDepartureDate = enquiryDetails.Departure;

            // A null Departure gives DateTime.MinValue through Convert.ToDateTime; unparsable text
            // throws and ends the submission as Failure.
            datDepartureDate = Convert.ToDateTime(_strDepartureDate, ukDtfi);
            _strDepartureDate = datDepartureDate.ToLongDateString();
            LoggingManager.Info("Exited from into Processing departure date method ");
            return timeAdded;
        }

        /// <summary>
        /// Finds a status L city by name ignoring case, or inserts one under the given country
        /// code, and returns its code; 0 when no city was posted or an error occurred. The
        /// canonical name stays in _strCity.
        /// </summary>
        private int ProcessCity(TemplateDetails enquiryDetails, int? countryCode)
        {
            LoggingManager.Error("Entered into Processing city method");
            var cityCodeToReturn = 0;
            try
            {
                _strCity = "";
                _strCity = enquiryDetails.CustomerCity;
                if (!NullOrWhiteSpace.IsNullOrWhiteSpace(_strCity))
                {
                    var city = _velbeVoEntities.Cities.FirstOrDefault(x =>
                        x.ciDescription.ToUpper() == _strCity.ToUpper() && x.ciStatus == "L");
                    if (city != null)
                    {
                        cityCodeToReturn = city.ciCode;
                        _strCity = city.ciDescription;
                    }
                    if (cityCodeToReturn == 0 && !NullOrWhiteSpace.IsNullOrWhiteSpace(_strCity))
                    {
                        var model = new City
                        {
                            ciDescription = _strCity,
                            ciStatus = "L",
                            ciCountryCode = countryCode
                        };
                        _velbeVoEntities.Cities.Add(model);
                        // The generated ciCode is set on the entity by SaveChanges, so no second
                        // lookup is needed here.
                        _velbeVoEntities.SaveChanges();
                        LoggingManager.Info($"City Id:" + model.ciCode);
                        cityCodeToReturn = model.ciCode;
                        _strCity = model.ciDescription;
                        LoggingManager.Info("Exited from Processing city Method");
                    }
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while Processing city");
            }

            return cityCodeToReturn;
        }

        /// <summary>
        /// Finds a status L country by name ignoring case, or inserts one, outputs its code and the
        /// time zone converted from coTimeZoneCode, and returns the canonical name. With a blank
        /// posted country it returns that value with code null and zone 0; on exception it returns
        /// null.
        /// </summary>
        private string ProcessCountryInformation(TemplateDetails enquiryDetails, out int? intCountryCode,
            out int intTimeZone)
        {
            LoggingManager.Error("Entered into Processing country method");
            intCountryCode = null;
            intTimeZone = 0;
            try
            {
                string country = enquiryDetails.CustomerCountryName;
                if (!string.IsNullOrWhiteSpace(country))
                {
                    var countryData = _velbeVoEntities.Countries.FirstOrDefault(x =>
                        x.coName.ToUpper() == country.ToUpper() && x.coStatus == "L");
                    if (countryData != null)
                    {
                        intCountryCode = countryData.coCode;
                        country = countryData.coName;
                        intTimeZone = VelbeVoHelper.ConvertToInteger(countryData.coTimeZoneCode);
                    }
                    // Inserts only when the lookup found nothing and the name is not blank.
                    if (!intCountryCode.HasValue && !NullOrWhiteSpace.IsNullOrWhiteSpace(country))
                    {
                        var model = new Country
                        {
                            coName = country,
                            coStatus = "L"
                        };
                        _velbeVoEntities.Countries.Add(model);
                        _velbeVoEntities.SaveChanges();
                        LoggingManager.Info($"Country Code:" + model.coCode);
                        intCountryCode = model.coCode;
                        country = model.coName;
                        // The new row's time zone code comes from the inserted entity, which this
                        // method leaves unset.
                        intTimeZone = VelbeVoHelper.ConvertToInteger(model.coTimeZoneCode);
                    }
                }
                LoggingManager.Info("Exited from Processing country Method");
                return country;
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while Processing country");
            }

            return null;
        }

        /// <summary>
        /// Resolves the source by description, inserting it when unknown, and sets the white label,
        /// language id, language code and localized today strings used by the acknowledgement.
        /// Returns the source code; 0 when no source was posted or on error.
        /// </summary>
        private int ProcessSource(TemplateDetails enquiryDetails)
        {
            LoggingManager.Error("Entered into Processing source method");
            int sourceCodeToReturn = 0;
            try
            {
                _strSource = enquiryDetails.Source;
                if (!NullOrWhiteSpace.IsNullOrWhiteSpace(_strSource))
                {
                    // Case-insensitive match on description among status L sources.
                    var source = _velbeVoEntities.Sources.FirstOrDefault(x =>
                        x.soDescription.ToUpper() == _strSource.ToUpper() && x.soStatus == "L");
                    if (source != null)
                    {
                        sourceCodeToReturn = source.soCode;
                        _strSource = source.soDescription;
                        // Codes are kept as text; values that IsNotValidInteger rejects fall back
                        // to 1 and 49.
                        _strWhiteLabelCode = source.soWhiteLabelCode.ToString();
                        _strLanguageId = source.soLanguageCode.ToString();
                        if (_newEnquirySubmissionController.IsNotValidInteger(_strWhiteLabelCode))
                        {
                            _strWhiteLabelCode = "1";
                        }

                        if (_newEnquirySubmissionController.IsNotValidInteger(_strLanguageId))
                        {
                            _strLanguageId = "49";
                        }
                    }
                    else
                    {
                        // An unknown source takes the fallback white label and language ids, then
                        // is inserted below.
                        sourceCodeToReturn = 0;
                        _strWhiteLabelCode = "1";
                        _strLanguageId = "49";
                    }

                    if (sourceCodeToReturn == 0 && !NullOrWhiteSpace.IsNullOrWhiteSpace(_strSource))
                    {
                        // New sources get language 1 and white label 1 in the table, while the
                        // fields keep 1 and 49 from the branch above.
                        var enSource = new Source
                        {
                            soDescription = _strSource,
                            soLanguageCode = 1,
                            soWhiteLabelCode = 1,
                            soStatus = "L",
                            soAffiliate = "N"
                        };
                        _velbeVoEntities.Sources.Add(enSource);
                        _velbeVoEntities.SaveChanges();
                        sourceCodeToReturn = enSource.soCode;

                    }
                    // Language id is compared as text; a miss falls back to en-GB and id 49.
                    var languageCode =
                        _velbeVoEntities.LanguageCodes.FirstOrDefault(x => x.lcID.ToString() == _strLanguageId);
                    if (languageCode != null)
                    {
                            _strLanguageCode = languageCode.lcCode;
                    }
                    else
                    {
                        _strLanguageCode = "en-GB";
                        _strLanguageId = "49";
                    }

                    // A language code that CultureInfo does not recognise throws
                    // CultureNotFoundException, caught below, which leaves the today strings
                    // unset.
                    etDTFI = new CultureInfo(_strLanguageCode ?? "en-GB", false).DateTimeFormat;
                    // Long form in the source's language: day name, two-digit day, month name and
                    // four-digit year.
                    _strEtTodayLong = DateTime.Now.ToString("dddd, dd MMMM yyyy", etDTFI);
                    _strEtTodayShort = DateTime.Now.ToString("d", etDTFI);
                }

                LoggingManager.Info("Exited from Processing source Method");
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while Processing source");
            }

            return sourceCodeToReturn;
        }

        /// <summary>
        /// Upserts the client by email in its own context: a new row starts with clPreviousEnqs 1,
        /// an existing one gets the form's details and its count raised. An empty email always
        /// creates a new client. Errors are logged and leave _strClientCode unchanged.
        /// </summary>
        private void LoadClient(int? countryCode, int timeZone)
        {
            LoggingManager.Info("Entered into Loading Client Method");
            try
            {
                using (var entities = new velbeVoEntities())
                {
                    var client = string.IsNullOrEmpty(_strEmailAddress) ? null : entities.Clients.FirstOrDefault(x => x.clEmailAddress == _strEmailAddress);
                    if (client == null)
                    {
                        var clientToReturn = new Client
                        {
                            clFirstName = _strFirstName,
                            clLastName = _strLastName,
                            clTitle = _strTitle,
                            clEmailAddress = _strEmailAddress,
                            clTelephone1 = _strTelephone,
                            clCountryCode = countryCode,
                            clTimeZone = timeZone,
                            clCompanyName = _strCompanyName,
                            clPreviousEnqs = 1
                        };
                        entities.Clients.Add(clientToReturn);
                        entities.SaveChanges();
                        _strClientCode = clientToReturn.clCode;
                    }
                    else
                    {
                        client.clFirstName = _strFirstName;
                        client.clLastName = _strLastName;
                        client.clTitle = _strTitle;
                        client.clCompanyName = _strCompanyName;
                        client.clTelephone1 = _strTelephone;
                        client.clCountryCode = countryCode;
                        client.clTimeZone = timeZone;
                        // Raises the count, e.g. 3 becomes 4; a null count stays null.
                        client.clPreviousEnqs = client.clPreviousEnqs == null ? null : client.clPreviousEnqs + 1;
                        entities.SaveChanges();
                        _strClientCode = client.clCode;
                    }
                }
                LoggingManager.Info("Exited from Loading Client Method");
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while loading client");
            }
        }

        /// <summary>
        /// Same upsert as LoadClient, on Travellers matched by trEmailAddress, setting
        /// _strTravellerCode.
        /// </summary>
        private void LoadTraveller(int? countryCode, int timeZone)
        {
            LoggingManager.Info("Entered Into Loading Traveller Method");
            try
            {
                using (var entities = new velbeVoEntities())
                {
                    var traveller = string.IsNullOrEmpty(_strEmailAddress) ? null : entities.Travellers.FirstOrDefault(x => x.trEmailAddress == _strEmailAddress);
                    if (traveller == null)
                    {
                        var travellerToReturn = new Traveller
                        {
                            trFirstName = _strFirstName,
                            trLastName = _strLastName,
                            trTitle = _strTitle,
                            trEmailAddress = _strEmailAddress,
                            trTelephone1 = _strTelephone,
                            trCountryCode = countryCode,
                            trTimeZone = timeZone,
                            trCompanyName = _strCompanyName,
                            trPreviousEnqs = 1
                        };
                        entities.Travellers.Add(travellerToReturn);
                        entities.SaveChanges();
                        _strTravellerCode = travellerToReturn.trCode;
                    }
                    else
                    {
                        traveller.trFirstName = _strFirstName;
                        traveller.trLastName = _strLastName;
                        traveller.trTitle = _strTitle;
                        traveller.trCompanyName = _strCompanyName;
                        traveller.trTelephone1 = _strTelephone;
                        traveller.trCountryCode = countryCode;
                        traveller.trTimeZone = timeZone;
                        traveller.trPreviousEnqs = traveller.trPreviousEnqs == null ? null : traveller.trPreviousEnqs + 1;
                        entities.SaveChanges();
                        _strTravellerCode = traveller.trCode;
                    }
                }
                LoggingManager.Info("Exited from Loading Traveller Method");
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while loading traveller");
            }
        }

        /// <summary>
        /// Picks an AUTOMATIC EMAIL CONFIRMATION template for the enquiry's source, fills it,
        /// records it in EmailSends and Emails, flags the enquiry acknowledged and logs a tracking
        /// event. Returns the random email id, or empty text when no such template exists or an
        /// error occurs; errors are logged, not thrown.
        /// </summary>
        public string SendAcknowledgementMail(string enquiryReference, string country, int intSourceCode, string customerName)
        {
            LoggingManager.Info("Entering into auto acknowledgement email..");
            string emailHash = "";
            LoggingManager.Info($"Enquiry Reference number: {enquiryReference}");
            try
            {
                LoggingManager.Info("_strWhiteLabelCode=" + _strWhiteLabelCode +
                                    " and _strLanguageId  = " + _strLanguageId);
                // Re-applies the same fallbacks as ProcessSource in case it left these unset.
                if (_newEnquirySubmissionController.IsNotValidInteger(_strWhiteLabelCode))
                {
                    _strWhiteLabelCode = "1";
                }

                if (_newEnquirySubmissionController.IsNotValidInteger(_strLanguageId))
                {
                    _strLanguageId = "49";
                }

                // Source description in upper case for matching; null when the source row is
                // missing, which turns matching off.
                var enrichSource =
                    _velbeVoEntities.Sources.FirstOrDefault(x => x.soCode == intSourceCode)?.soDescription
                        .ToUpper();

                // Loads every status L template of this type with its source description
                // upper-cased; with none, the whole send block is skipped.
                var templates = _velbeVoEntities.V_EmailTemplates.Where(x =>
                        x.etTemplateType.ToUpper().Trim() == "AUTOMATIC EMAIL CONFIRMATION" && x.etStatus == "L")
                    .Select(x => new EmailTemplatesEntity
                    {
                        ID = x.ID,
                        etCode = x.etCode,
                        etLanguage = x.etLanguage,
                        etTemplate = x.etTemplate,
                        etSubject = x.etSubject,
                        // not taking only soCode shows Invalid Operation
                        etSoDescription = _velbeVoEntities.Sources.FirstOrDefault(y => y.soCode == (int?)x.etSoCode)
                            .soDescription.ToUpper(),
                        etStatus = x.etStatus,
                        etSoCode = x.etSoCode
                    }).ToList();

                string dbText = null;
                string dbSubject = null;
                if (templates.Count > 0)
                {
                    foreach (var one in templates)
                    {
                        var found = false;
                        if (!string.IsNullOrWhiteSpace(one.etSoDescription) &&
                            !string.IsNullOrWhiteSpace(enrichSource))
                        {
                            // Two tests: match1 treats the enquiry source as a pattern that must
                            // cover the whole template description; match2 treats the template
                            // description as a pattern found anywhere in the source. Source ABC
                            // TRAVEL with description ABC.* succeeds only on match2. A description
                            // that is not a valid pattern throws and stops the whole
                            // acknowledgement.
                            var soDesReg = new Regex(one.etSoDescription);
                            // Regex metacharacters in the source change this test: source A+B
                            // becomes the pattern ^A+B$, which does not match the text A+B.
                            var match1 = Regex.Match(one.etSoDescription, "^" + enrichSource + "$");
                            var match2 = soDesReg.Match(enrichSource);
                            // An exact match wins and ends the loop.
                            if (match1.Success)
                            {
                                LoggingManager.Debug("Source exact match Success");
                                dbText = one.etTemplate;
                                dbSubject = one.etSubject;
                                found = true;
                            }
                            else if (match2.Success)
                            {
                                // A pattern match is recorded but the loop continues, so a later
                                // exact match or later pattern match replaces it.
                                LoggingManager.Debug("Source Match Success");
                                dbText = one.etTemplate;
                                dbSubject = one.etSubject;
                            }
                        }

                        if (found)
                            break;
                    }

                    // Only when nothing matched: resets white label and language to the fallback
                    // ids and tries the DEFAULT source's template for them.
                    if (string.IsNullOrWhiteSpace(dbText) && string.IsNullOrWhiteSpace(dbSubject))
                    {
                        _strWhiteLabelCode = "1";
                        _strLanguageId = "49";

                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");

                        // Language and white label codes are compared as text against the string
                        // fields.
                        var registerTemplate = _velbeVoEntities.EmailTemplates.Where(x =>
                                x.etTemplateType.ToUpper().Trim() == "AUTOMATIC EMAIL CONFIRMATION" &&
                                x.etLanguageCode.ToString() == _strLanguageId &&
                                x.etWhiteLabelCode.ToString() == _strWhiteLabelCode && x.etSoCode == soDefaultCode &&
                                x.etStatus == "L").Select(x => new EmailTemplatesEntity
                            {
                                ID = x.ID,
                                etCode = x.etCode,
                                etLanguage = x.etLanguage,
                                etTemplate = x.etTemplate,
                                etSubject = x.etSubject,
                                etStatus = x.etStatus
                            })
                            .FirstOrDefault();

                        if (registerTemplate != null)
                        {
                            dbText = registerTemplate.etTemplate;
                            dbSubject = registerTemplate.etSubject;
                        }
                    }

                    // ParseEmailString returns null on error, including when no template was
                    // found; the mail is still stored, with nothing after the subject prefix and a
                    // null body.
                    dbSubject = ParseEmailString(dbSubject, enquiryReference, country, customerName);
                    var strEmailText = ParseEmailString(dbText, enquiryReference, country, customerName);
                    var emailTo = _strEmailAddress;

                    // Subject gets a reference prefix, e.g. reference 1234 gives ENQ: #<1234>#
                    // followed by the template subject.
                    EmailSend emailToSend = new EmailSend
                    {
                        seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        seDisplayTo = emailTo,
                        seTo = emailTo,
                        seSubject = $"ENQ: #<{enquiryReference}># {dbSubject}",
                        seBody = strEmailText,
                        seEnquiryRef = int.Parse(enquiryReference),
                        seDateSent = DateTime.Now,
                        seUserAssigned = ""
                    };

                    _velbeVoEntities.EmailSends.Add(emailToSend);
                    _velbeVoEntities.SaveChanges();

                    // Looked up by code as text so the acknowledgement flag is saved on the
                    // enquiry.
                    var findRecord =
                        _velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enquiryReference);
                    if (findRecord != null)
                    {
                        findRecord.enAcknowledgementSent = true;
                        _velbeVoEntities.SaveChanges();
                    }

                    // Three RandomStr values of 11 characters each form a 33-character id for the
                    // Emails row.
                    emailHash = RandomStr() + RandomStr() + RandomStr();
                    Email email = new Email
                    {
                        EmailID = emailHash,
                        Action = "Sent",
                        SentTo = _strEmailAddress,
                        DisplayTo = _strEmailAddress,
                        DisplayFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        CameFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        Subject = dbSubject,
                        DateTimeReceived = DateTime.Now,
                        Body = strEmailText,
                        velbeVoEnquiryID = int.Parse(enquiryReference),
                    };
                    _velbeVoEntities.Emails.Add(email);
                    _velbeVoEntities.SaveChanges();

                    var eventTrackingParameters = new Dictionary<string, string>
                    {
                        {"EnquiryCode", enquiryReference}
                    };

                    TrackingAPI.InsertTrackingRecord("Sent AutoAcknowledgementEmail", eventTrackingParameters);

                    LoggingManager.Info($"Past the email sending state in acknowledge email.");
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(
                    "Unexpected error occurred while processing the auto acknowledge step of enquiry" + e);
                LoggingManager.Error(e);
            }

            return emailHash;
        }

        /// <summary>
        /// Replaces ## placeholders with the fields set during submission; returns null and logs on
        /// any error, including a null input string or date text that does not parse.
        /// </summary>
        private string ParseEmailString(string parseString, string enquiryReference, string country, string customerName)
        {
            try
            {
                // These strings were produced by ToLongDateString in ProcessDepartureDate, so they
                // parse back under the same culture.
                DateTime arrivalDate = DateTime.Parse(_strArrivalDate);
                DateTime departureDate = DateTime.Parse(_strDepartureDate);
                // _datDateAdded holds only the date, so ##EnquiryAddedDate## always prints time
                // 00:00 before the UTC text.
                DateTime dateAdded = DateTime.Parse(_datDateAdded.ToString());
                string gmtDateAdded = Utilities.GetUTCDifference();
                // Salutation and lead passenger both take the full name passed in. Replacements
                // run in sequence, so an inserted value that contains a later token is replaced
                // too.
                parseString = parseString.Replace("##EnquiryRef##", enquiryReference).Replace("##Salutation##", customerName).Replace("##LeadPassengerName##", customerName);
                parseString = parseString.Replace("##Title##", _strTitle).Replace("##FirstName##", _strFirstName);
                parseString = parseString.Replace("##LastName##", _strLastName);
                parseString = parseString.Replace("##CompanyName##", _strCompanyName).Replace("##EnquirySource##", _strSource);
                // Dates print as dd-MMM-yyyy with month abbreviations from the current culture.
                parseString = parseString.Replace("##ArrivalDate##", arrivalDate.ToString("dd-MMM-yyyy")).Replace("##DepartureDate##", departureDate.ToString("dd-MMM-yyyy"));
                parseString = parseString.Replace("##Nights##", _strNights).Replace("##AdultPassengersCount##", _strNumberOfAdults);
                parseString = parseString.Replace("##ChildrenCount##", _strNumberOfChildren).Replace("##TotalPassengers##", _strPax);
                parseString = parseString.Replace("##EnquiryCity##", _strCity).Replace("##EnquiryCountry##", country);
                parseString = parseString.Replace("##EmailAddress##", _strEmailAddress).Replace("##EnquiryAddedDate##", dateAdded.ToString("dd-MMM-yyyy HH:mm") + "(" + gmtDateAdded + ")");
                parseString = parseString.Replace("##EnquiryApartmentType##", _strApartmentType).Replace("##SpecificApartment##", _strSpecificApartment);
                parseString = parseString.Replace("##Telephone##", _strTelephone).Replace("##PreferredContact##", _strPreferredMethodOfContact);
                // The special request notes receive the whole comments text built during
                // submission, guest and policy blocks included.
                parseString = parseString.Replace("##TripType##", _strReason).Replace("##SpecialRequestNotes##", _strComments);
                // Time of arrival is blanked; the form's arrival time is carried in the comments
                // instead.
                parseString = parseString.Replace("##TimeOfArrival##", "");
                parseString = parseString.Replace("##TodayLong##", _strEtTodayLong).Replace("##TodayShort##", _strEtTodayShort);
                return parseString;
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while replacing values in the template");
                return null;
            }
        }
        #region TAS save enquiry

        /// <summary>
        /// Path.GetRandomFileName gives a random 8.3 name; removing the dot leaves 11 characters.
        /// Null is returned on error.
        /// </summary>
        public static string RandomStr()
        {
            try
            {
                return Path.GetRandomFileName().Replace(".", "");
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while getting random string");
                return null;
            }
        }

        /// <summary>
        /// MD5 of the details object's ToString through NewEnquirySubmissionController.GetMd5Hash;
        /// null on error.
        /// </summary>
        private static string GetEmailHash(TemplateDetails enquiryDetails)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    return NewEnquirySubmissionController.GetMd5Hash(md5, enquiryDetails.ToString());
                }
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
                LoggingManager.Error("Error occured while getting email hash");
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Template details for Secure Booking Form
        /// </summary>
        public class TemplateDetails
        {
            /// <summary>
            /// Overwritten by CreateNewEnquirywithPaymentDetails with the saved enquiry's code,
            /// whatever the form posted.
            /// </summary>
            public int? EnquiryId { get; set; }
            public string BookingRef { get; set; }
            public int BookingId { get; set; }
            public int PropertyId { get; set; }
            public string SpecialOfferCode { get; set; }
            public string OnlineBookingUrl { get; set; }
            public string PropertyName { get; set; }
            public string PropertyAddress { get; set; }
            public string ApartmentName { get; set; }
            public int PropertyApartmentTypeId { get; set; }
            public string PropertyCurrency { get; set; }
            public string PropertyMainImage { get; set; }
            public int Adults { get; set; }
            public int Children { get; set; }
            public int NightsCount { get; set; }
            public string Arrival { get; set; }
            /// <summary>
            /// Computed and read-only, so a TotalGuests value in posted JSON is ignored.
            /// </summary>
            public int TotalGuests { get => Adults + Children; }
            public DateTime? ArrivalDate
            {
                get
                {
                    DateTime toReturn;
                    // A string without a zone is taken as UTC and returned as UTC; unparsable or
                    // null text gives null. Parsing uses the current culture, unlike the en-GB
                    // parse in the controller.
                    bool isSuccess = DateTime.TryParse(Arrival, null, DateTimeStyles.AssumeUniversal, out toReturn);
                    if (isSuccess)
                    {
                        return toReturn.ToUniversalTime();
                    }
                    return null;
                }
            }
            public string Departure { get; set; }
            /// <summary>
            /// Same parsing rules as ArrivalDate, applied to Departure.
            /// </summary>
            public DateTime? DepartureDate
            {
                get
                {
                    DateTime toReturn;
                    bool isSuccess = DateTime.TryParse(Departure, null, DateTimeStyles.AssumeUniversal, out toReturn);
                    if (isSuccess)
                    {
                        return toReturn.ToUniversalTime();
                    }
                    return null;
                }
            }
            public string Currency { get; set; }
            public decimal NightlyRate { get; set; }
            public decimal NetPrice { get; set; }
            public decimal TotalPrice { get; set; }
            public decimal TotalPriceGbp { get; set; }
            public decimal TotalPriceEur { get; set; }
            public decimal TotalPriceUsd { get; set; }
            /// <summary>
            /// Compared with 1 for ##TaxIncluded## and printed raw for ##PropertyTaxRates##.
            /// </summary>
            public decimal TaxPercent { get; set; }
            public decimal TaxAmount { get; set; }
            public decimal DepositAmount { get; set; }
            public string DepositPolicy { get; set; }
            public string CheckInCheckOutPolicies { get; set; }
            public string CancellationPolicy { get; set; }
            public string CardholderName { get; set; }
            /// <summary>
            /// Spelled as it stands; posted JSON must use this name, matched ignoring case, for the
            /// billing address to bind.
            /// </summary>
            public string CardhorderBillingAddress { get; set; }
            public string CardType { get; set; }
            public string CardNumber { get; set; }
            public string ExpiryDate { get; set; }
            public string SecurityCode { get; set; }
            public string EmailAddress { get; set; }
            public string ContactNumber { get; set; }
            public string FlightDetails { get; set; }
            public string ArrivalTime { get; set; }
            public string TravellerAdditionalRequest { get; set; }
            public bool SecurityDepositCharge { get; set; }
            public bool PetDepositCharge { get; set; }
            public bool ParkingCharge { get; set; }
            public bool RentalCharges { get; set; }
            public string CustomerFirstName { get; set; }
            public string CustomerLastName { get; set; }
            public string CustomerFullName { get; set; }
            public string CustomerContactPhone { get; set; }
            public string CustomerContactEmail { get; set; }
            public string CustomerContactFax { get; set; }
            public string CustomerAddressLine1 { get; set; }
            public string CustomerAddressLine2 { get; set; }
            public string CustomerAddressLine3 { get; set; }
            public string CustomerCity { get; set; }
            public string CustomerRegion { get; set; }
            public string CustomerRegionCode { get; set; }
            public string CustomerCountryName { get; set; }
            public string CustomerCountryCode { get; set; }
            public string CustomerPostcode { get; set; }
            public string Title { get; set; }
            public string Budget { get; set; }
            public string TemplateId { get; set; }
            public string Source { get; set; }
            public bool Fromtas { get; set; }

            public decimal PayPrice { get; set; }
            public decimal PayPriceFee { get; set; }
            public decimal PayPriceTax { get; set; }
            public decimal PayPriceNet { get; set; }
            public decimal TotalPriceFee { get; set; }
            public decimal TotalPriceTax { get; set; }
            public decimal AveragePrice { get; set; }
            public string Last4Digits { get; set; }
            public int ClientId { get; set; }
            public int CurrencyId { get; set; }
            public int PropertySourceId { get; set; }
            /// <summary>
            /// Newline-separated guest lines; a line with exactly six comma-separated fields fills
            /// the second-guest columns, any other line goes into the comments.
            /// </summary>
            public string OtherGuestNamesInput { get; set; }
            public string PropertyAdditionalRequestsInput { get; set; }
            public bool bkGdpr { get; set; }
            public bool bkTermsAndConditions { get; set; }
        }

        /// <summary>
        /// Reply of CreateNewEnquirywithPaymentDetails: success mirrors the card result, and
        /// etTemplate holds the success or error message template, which may be null.
        /// </summary>
        public class ResultTemplate
        {
            public bool success { get; set; }
            public EmailTemplate etTemplate { get; set; }
        }
    }
}
