using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVoLazyDisabledEntities = velbeVo.Dal.velbeVoLazyDisabledEntities;

namespace velbeVo.Controllers
{
    public class DRANOVANSecureBookingController : Controller
    {

        /// <summary>
        /// Collects the posted form fields for one enquiry before validation, encryption and
        /// storage.
        /// </summary>
        public class PaymentCardDetails
        {
            public int? EnquiryId { get; set; }
            public int PropertyId { get; set; }
            public string CardholderName { get; set; }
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
            public string CustomerContactEmail { get; set; }
            public bool SecurityDepositCharge { get; set; }
            public bool PetDepositCharge { get; set; }
            public bool ParkingCharge { get; set; }
            public bool RentalCharges { get; set; }
        }

        public class TemplateDetails
        {
            public int PropertyId { get; set; }
            public string PropertyName { get; set; }
            public string PropertyAddress { get; set; }
            public string ApartmentName { get; set; }
            public string PropertyCurrency { get; set; }
            public int Adults { get; set; }
            public int Children { get; set; }

            /// <summary>
            /// Derived from the two counts. For example, 2 adults and 1 child give 3, which fills
            /// ##TotalPassengers##.
            /// </summary>
            public int TotalGuests { get { return Adults + Children; } }
            public int NightsCount { get; set; }
            public string Arrival { get; set; }
            public DateTime? ArrivalDate
            {
                get
                {
                    // With AssumeUniversal, a string with no offset is taken as UTC, and
                    // ToUniversalTime returns it with Kind Utc. A null or unparseable string gives
                    // null.
                    if (DateTime.TryParse(Arrival, null, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime result))
                        return result.ToUniversalTime();
                    return null;
                }
            }
            public string Departure { get; set; }
            public DateTime? DepartureDate
            {
                get
                {
                    if (DateTime.TryParse(Departure, null, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime result))
                        return result.ToUniversalTime();
                    return null;
                }
            }
            public decimal NightlyRate { get; set; }
            public decimal TaxPercent { get; set; }
            public string CancellationPolicy { get; set; }
            public string CustomerFirstName { get; set; }
            public string CustomerLastName { get; set; }
            public string CustomerFullName { get; set; }
            public string CustomerContactPhone { get; set; }
            public string CustomerContactEmail { get; set; }
            public string CustomerContactFax { get; set; }
            public string CustomerAddressLine1 { get; set; }
            public string CustomerAddressLine2 { get; set; }
            public string CustomerAddressLine3 { get; set; }
        }

        /// <summary>
        /// Open to anonymous callers at the MVC level. Access rests on the "Token" header equalling
        /// the "Token" app setting, and an empty header is always refused.
        /// </summary>
        [AllowAnonymous]
        public string GetSecureBookingForm(string templateId)
        {
            // Builds the secure booking form by filling the stored template's placeholders from
            // the posted JSON and the ~/Template fragments.
            LoggingManager.Info("Entered into GetSecureBookingForm Method");
            // The body is read and deserialized before the token is checked. An empty body
            // deserializes to null, and the later field reads then throw NullReferenceException,
            // which ends in "Failure".
            var headerToken = System.Web.HttpContext.Current.Request.Headers["Token"];
            var requestStream = Request.InputStream;
            byte[] bytes = new byte[Request.InputStream.Length];
            Request.InputStream.Read(bytes, 0, bytes.Length);
            // Reset to the start after the byte read, so the StreamReader below gets the whole
            // body.
            Request.InputStream.Position = 0;
            var requestBodyFromStream = new StreamReader(requestStream).ReadToEnd();
            LoggingManager.Info("getting enquiry details in GetSecureBookingForm method with string: " + requestBodyFromStream);
            TemplateDetails templateDetails = JsonConvert.DeserializeObject<TemplateDetails>(requestBodyFromStream);
            if (templateDetails != null)
            {
                LoggingManager.Info("Enquiry details in GetSecureBookingForm is: " + templateDetails);
            }
            else
            {
                LoggingManager.Info("enquiry details are null");
            }
            // A 401 thrown inside the try would be caught by the general catch below. This flag
            // makes that catch rethrow it as 401 instead of logging it and returning "Failure".
            var isUnauthorizedException = false;
            try
            {
                if (!string.IsNullOrEmpty(headerToken) && headerToken == ConfigurationManager.AppSettings["Token"])
                {
                    LoggingManager.Info("Entered into GetSecureBookingForm Method: ");
                    using (var context = new velbeVoLazyDisabledEntities())
                    {
                        // The id is compared as text, so "007" does not match 7 and a null
                        // templateId matches nothing. With no match, null is serialized and the
                        // caller receives "null".
                        var template = context.EmailTemplates.FirstOrDefault(x => x.ID.ToString() == templateId);
                        if (template != null && !string.IsNullOrWhiteSpace(template.etTemplate))
                        {
                            LoggingManager.Info("email template id in GetSecureBookingForm is: " + template.ID);
                            var htmlMessageTemplate = template.etTemplate;
                            // Every fragment is read from disk on each request. A missing file
                            // throws, and the caller gets "Failure".
                            var cardHolderName = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardHolderName.html"));
                            var cardholderAddress = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardHolderBillingAddress.html"));
                            var cardType = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardType.html"));
                            var cardNumber = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardNumber.html"));
                            var cardExpiryDate = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardExpiryDate.html"));
                            var cardSecurityCode = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/CardSecurityCode.html"));
                            var submitCcDetails = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/SubmitCCDetails.html"));
                            var travellerAdditionalRequest = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/TravellerAdditionalRequest.html"));
                            var emailAddress = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/EmailAddress.html"));
                            var contactNumber = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/ContactNumber.html"));
                            var flightDetails = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/FlightDetails.html"));
                            var arrivalTime = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/ArrivalTime.html"));
                            var hasAgreedEsig = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/HasAgreedEsig.html"));
                            var additionalRequestsInput = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/AdditionalRequestsInput.html"));
                            var otherGuestNamesInput = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/OtherGuestNamesInput.html"));
                            var termsAndConditionsInput = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/TermsAndConditionsInput.html"));
                            var gdprInput = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/GDPRInput.html"));
                            var rentalCharges = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/RentalCharge.html"));
                            var petDepositCharge = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/PetDepositCharge.html"));
                            var parkingCharge = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/ParkingCharge.html"));
                            var securityDepositCharge = System.IO.File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/Template/SecurityDepositCharge.html"));
                            // Customer and property text is HTML-encoded before insertion. Numbers
                            // and the fragments read from ~/Template files are inserted as they
                            // are.
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##Salutation##", HttpUtility.HtmlEncode(templateDetails.CustomerFullName));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ArrivalDate##", HttpUtility.HtmlEncode(templateDetails.Arrival));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyId##", templateDetails.PropertyId.ToString());
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyName##", HttpUtility.HtmlEncode(templateDetails.PropertyName));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyAddress##", HttpUtility.HtmlEncode(templateDetails.PropertyAddress));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ClientFirstName##", HttpUtility.HtmlEncode(templateDetails.CustomerFirstName));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ClientLastName##", HttpUtility.HtmlEncode(templateDetails.CustomerLastName));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ClientEmailAddress##", HttpUtility.HtmlEncode(templateDetails.CustomerContactEmail));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##Nights##", templateDetails.NightsCount.ToString());
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TotalPassengers##", templateDetails.TotalGuests.ToString());
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyCancellationPolicy##", templateDetails.CancellationPolicy);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyApartmentType##", HttpUtility.HtmlEncode(templateDetails.ApartmentName));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##EnquiryRef##", "");
                            // "Yes" only when TaxPercent is exactly 1. Any other value, including
                            // 0 and 20, gives "No".
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TaxIncluded##", templateDetails.TaxPercent == 1 ? "Yes" : "No");
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##Currency##", HttpUtility.HtmlEncode(templateDetails.PropertyCurrency));
                            // Invariant culture keeps the decimal point as ".", so 125.5 renders
                            // as "125.5" whatever the server culture.
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyRatePerNight##", templateDetails.NightlyRate.ToString(CultureInfo.InvariantCulture));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PropertyTaxRates##", templateDetails.TaxPercent.ToString(CultureInfo.InvariantCulture));
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TaxNotes##", "");
                            // Uses server local time and the current thread culture for the
                            // format.
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TodayShort##", DateTime.Now.ToShortDateString());
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardHolderName##", cardHolderName);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardHolderAddress##", cardholderAddress);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardType##", cardType);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardNumber##", cardNumber);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardExpiryDate##", cardExpiryDate);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##CardSecurityCode##", cardSecurityCode);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##HasAgreedEsig##", hasAgreedEsig);
                            // The link carries the template's source code and the requested
                            // template id, so the terms page can lead back to this form.
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##EsigTerms##", PropertiesController.velbeVoUrl + "Booking/EsigTerms?soCode=" + template.etSoCode.ToString() + "&previousTemplateID=" + templateId);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##SubmitCCDetails##", submitCcDetails);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TravellerAdditionalRequest##", travellerAdditionalRequest);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##EmailAddress##", emailAddress);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ContactNumber##", contactNumber);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##FlightDetails##", flightDetails);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ArrivalTime##", arrivalTime);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##AdditionalRequestsInput##", additionalRequestsInput);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##OtherGuestNamesInput##", otherGuestNamesInput);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##TermsAndConditionsIn##", termsAndConditionsInput);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##GdprIn##", gdprInput);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##RentalCharges##", rentalCharges);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##PetDepositCharge##", petDepositCharge);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##ParkingCharge##", parkingCharge);
                            htmlMessageTemplate = htmlMessageTemplate.Replace("##SecurityDepositCharge##", securityDepositCharge);
                            // Only the in-memory entity is changed. SaveChanges is never called,
                            // so the stored template keeps its placeholders.
                            template.etTemplate = htmlMessageTemplate;
                        }
                        LoggingManager.Info("Exited from GetSecureBookingForm Method");
                        return JsonConvert.SerializeObject(template);
                    }
                }
                isUnauthorizedException = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception ex)
            {
                if (isUnauthorizedException)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error("Error occurred while getting GetSecureBookingForm with exception: " + ex);
            }
            return JsonConvert.SerializeObject("Failure");
        }

        /// <summary>
        /// All exceptions are logged and swallowed, and no result is returned, so the caller cannot
        /// tell whether the card details were stored.
        /// </summary>
        public void SavePaymentDetails(List<BookingForm> bookingDetails, int enquiryEnCode)
        {
            try
            {
                var cardDetails = new PaymentCardDetails();
                // Field names match case-insensitively. Unknown names are ignored, and a repeated
                // name overwrites the earlier value.
                foreach (var item in bookingDetails)
                {
                    if (string.Equals(item.FieldName, "CardNumber", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.CardNumber = item.FieldValue;
                        LoggingManager.Info("CardNumber field value received");
                    }
                    else if (string.Equals(item.FieldName, "CardType", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.CardType = item.FieldValue;
                        LoggingManager.Info("CardType field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "CardholderName", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.CardholderName = item.FieldValue;
                        LoggingManager.Info("CardholderName field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "CardhorderBillingAddress", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.CardhorderBillingAddress = item.FieldValue;
                        LoggingManager.Info("CardhorderBillingAddress field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "ExpiryDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.ExpiryDate = item.FieldValue;
                        LoggingManager.Info("ExpiryDate field value received");
                    }
                    else if (string.Equals(item.FieldName, "SecurityCode", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.SecurityCode = item.FieldValue;
                        LoggingManager.Info("SecurityCode field value received");
                    }
                    else if (string.Equals(item.FieldName, "FlightDetails", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.FlightDetails = item.FieldValue;
                        LoggingManager.Info("FlightDetails field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "ArrivalTime", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.ArrivalTime = item.FieldValue;
                        LoggingManager.Info("ArrivalTime field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "TravellerAdditionalRequest", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.TravellerAdditionalRequest = item.FieldValue;
                        LoggingManager.Info("TravellerAdditionalRequest field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "RentalCharges", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // True only for the exact, case-sensitive value "Accepted". Anything else,
                        // including missing, leaves the charge false.
                        cardDetails.RentalCharges = item.FieldValue == "Accepted" ? true : false;
                        LoggingManager.Info("RentalCharges field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "PetDepositCharge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.PetDepositCharge = item.FieldValue == "Accepted" ? true : false;
                        LoggingManager.Info("PetDepositCharge field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "ParkingCharge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.ParkingCharge = item.FieldValue == "Accepted" ? true : false;
                        LoggingManager.Info("ParkingCharge field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "SecurityDepositCharge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.SecurityDepositCharge = item.FieldValue == "Accepted" ? true : false;
                        LoggingManager.Info("SecurityDepositCharge field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "PropertyId", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A null value gives 0. Non-numeric text throws FormatException, the catch
                        // below logs it, and nothing is saved.
                        cardDetails.PropertyId = Convert.ToInt32(item.FieldValue);
                        LoggingManager.Info("PropertyId field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "TravellerTelephone", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.ContactNumber = item.FieldValue;
                        LoggingManager.Info("ContactNumber field value is: " + item.FieldValue);
                    }
                    else if (string.Equals(item.FieldName, "TravellerEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                    {
                        cardDetails.CustomerContactEmail = item.FieldValue;
                        LoggingManager.Info("emailAddress field value is: " + item.FieldValue);
                    }
                }
                // The enquiry code passed in always replaces any EnquiryId set earlier.
                cardDetails.EnquiryId = enquiryEnCode;
                ValidatingCardDetails(cardDetails);
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error Occurred while creating entries: " + ex);
            }
        }

        private bool ValidatingCardDetails(PaymentCardDetails enquiryDetails)
        {
            LoggingManager.Debug("Entered into ValidatingCardDetails method");
            var expDateStatus = false;
            // Checks the model state of the current request's binding. When it holds errors,
            // nothing below runs.
            if (!ModelState.IsValid)
            {
                LoggingManager.Debug("Card details are not valid");
                return false;
            }
            // Accepts MM/YY or MM/YYYY with a two-digit month from 01 to 12, so "07/27" passes and
            // "7/27" fails. A null ExpiryDate throws and is caught by the caller's handler.
            var regex = new Regex(@"^(0[1-9]|1[0-2])\/([0-9]{4}|[0-9]{2})$");
            if (regex.IsMatch(enquiryDetails.ExpiryDate))
            {
                expDateStatus = CheckValidcardNumbers(enquiryDetails);
            }
            // Steps run in order: number check, encrypted save and remote post, tracking record,
            // then status update. Each one runs only if the previous one succeeded.
            if (expDateStatus)
            {
                var cardDetailsStatus = SaveBillingDetails(enquiryDetails);
                if (cardDetailsStatus)
                {
                    var trackRecordStatus = SaveTrackingRecordWhenSavedBillingDetails(enquiryDetails);
                    if (trackRecordStatus)
                    {
                        if (UpdateSecureBookingFormStatus(enquiryDetails))
                            return true;
                    }
                    // The result follows the tracking record. A failed status update is logged
                    // inside UpdateSecureBookingFormStatus and does not turn this into false.
                    LoggingManager.Info("Exited from ValidatingCardDetails method");
                    return trackRecordStatus;
                }
                return false;
            }
            LoggingManager.Debug("Card details are not valid");
            return false;
        }
        private bool UpdateSecureBookingFormStatus(PaymentCardDetails cardDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into UpdateSecureBookingFormStatus method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    // The property row is matched on both enquiry code and property code, so only
                    // the property the card was given for is marked.
                    var property = context.Properties.FirstOrDefault(x => x.prEnCode == cardDetails.EnquiryId && x.prPropertyCode == cardDetails.PropertyId);
                    if (property != null)
                    {
                        property.prSecureBookingStatus = true;
                        context.SaveChanges();
                    }
                    // The enquiry is saved before AddEnquiry is called, so the search index is
                    // refreshed from the stored "Book Now" state.
                    var enquiry = context.Enquiries.FirstOrDefault(x => x.enCode == cardDetails.EnquiryId);
                    if (enquiry != null)
                    {
                        enquiry.enManualStatus = "Book Now";
                        enquiry.enProgress = "70";
                        context.SaveChanges();
                        new ContinuousService.Common.Entities.SolrService().AddEnquiry(enquiry.enCode);
                    }
                    // Returns true even when neither the property nor the enquiry is found.
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return false;
        }

        private bool SaveTrackingRecordWhenSavedBillingDetails(PaymentCardDetails enquiryDetails)
        {
            LoggingManager.Info("Entered into SaveTrackingRecordWhenSavedBillingDetails method");
            try
            {
                // Uses velbeVoEntities rather than the lazy-disabled context used elsewhere in
                // this controller.
                using (var context = new velbeVoEntities())
                {
                    TrackingRecord trackRecord = new TrackingRecord();
                    trackRecord.trenCode = enquiryDetails.EnquiryId;
                    trackRecord.trStatus = "L";
                    // The date is stored without a time. The time is kept separately as "HH:mm"
                    // text, for example "14:05".
                    trackRecord.trDateStamp = DateTime.Today;
                    trackRecord.trTimeStamp = DateTime.Now.ToString("HH:mm");
                    trackRecord.trDescription = "Saved Payment Details using Secure Booking Form, see shortlist tab for cc icon";
                    // The next action is set for the same clock time one day later.
                    trackRecord.trNextActionDate = DateTime.Now.AddDays(1);
                    trackRecord.trNextActionTime = DateTime.Now.ToShortTimeString();
                    context.TrackingRecords.Add(trackRecord);
                    context.SaveChanges();
                    LoggingManager.Info("Exited from SaveTrackingRecordWhenSavedBillingDetails method");
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return false;
        }

        private bool CheckValidcardNumbers(PaymentCardDetails enquiryDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into CheckValidcardNumbers method");
                // Whitespace is removed first, so "4111 1111 1111 1111" is checked as 16 digits. A
                // null number throws, is caught below and gives false.
                var cardNumber = Regex.Replace(enquiryDetails.CardNumber, @"\s+", "");
                // Card type names must match exactly, including case. Any other type gives false.
                if (enquiryDetails.CardType == "American Express" && new Regex("^3[47][0-9]{13}$").IsMatch(cardNumber)) { return true; }
                // Visa: 13 or 16 digits starting with 4.
                if (enquiryDetails.CardType == "Visa" && new Regex("^4[0-9]{12}(?:[0-9]{3})?$").IsMatch(cardNumber)) { return true; }
                // Master Card: 16 digits starting 51 to 55.
                if (enquiryDetails.CardType == "Master Card" && new Regex("^5[1-5][0-9]{14}$").IsMatch(cardNumber)) { return true; }
                // Debit/electron/maestro: starts with 4, 5 or 6, then 13 digits or 16 to 19 digits
                // in all.
                if (enquiryDetails.CardType == "VISA debit/electron/maestro" && new Regex("^(4|5|6)[0-9]{12}(?:[0-9]{3,6})?$").IsMatch(cardNumber)) { return true; }
                // VISA credit: 15 or 16 digits starting with 4 or 6.
                if (enquiryDetails.CardType == "VISA credit" && new Regex("^(4|6)[0-9]{14}(?:[0-9]{1})?$").IsMatch(cardNumber)) { return true; }
            }
            catch (Exception ex)
            {
                LoggingManager.Debug("Card details are not valid");
                LoggingManager.Error(ex);
            }

            LoggingManager.Debug("Card details are not valid");
            LoggingManager.Debug("Exited from CheckValidcardNumbers method");
            return false;
        }
        /// <summary>
        /// One context lives for the whole controller instance and is shared by every
        /// SaveBillingDetails call on it.
        /// </summary>
        private readonly velbeVoEntities _velbeVoEntities = new velbeVoEntities();

        private bool SaveBillingDetails(PaymentCardDetails enquiryDetails)
        {
            LoggingManager.Info("Entered into SaveBillingDetails method");
            try
            {
                var cardNumber = Regex.Replace(enquiryDetails.CardNumber, @"\s+", "");
                var cardDetails = enquiryDetails.CardholderName + "-" + enquiryDetails.CardhorderBillingAddress + "-" + enquiryDetails.CardType + "-" + cardNumber + "-" + enquiryDetails.ExpiryDate + "-";
                // The fields are joined in a fixed order with "-" between them and a trailing "-";
                // whatever reads the decrypted text depends on this order. The security code is
                // not part of it.
                var encryptedValue = Encryption(cardDetails);

                if (encryptedValue != null)
                {
                    // The base64 text is split into two halves. The first half is stored locally
                    // and the second is posted to the remote service. A 1024-bit key gives 128
                    // bytes of ciphertext, which is 172 base64 characters, so each side holds 86
                    // characters.
                    int encrytedStrLength = encryptedValue.Length;
                    var data = encryptedValue.Substring(0, encrytedStrLength / 2);
                    // Base64 length is always a multiple of four, so length / 2 is exact and the
                    // two halves meet with no character left out.
                    var encryptData = encryptedValue.Substring(encryptedValue.Length - (encrytedStrLength / 2), (encrytedStrLength / 2));

                    var paymentDetail = new PaymentDetail
                    {
                        pdEnCode = enquiryDetails.EnquiryId,
                        pdPrCode = enquiryDetails.PropertyId,
                        pdEncryptedData = data,
                        pdCardHolderName = enquiryDetails.CardholderName,
                        pdCardHolderAddress = enquiryDetails.CardhorderBillingAddress,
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
                    // Saved before the remote post so that pdID is generated and can be sent as
                    // VelbeVoId.
                    _velbeVoEntities.PaymentDetails.Add(paymentDetail);
                    _velbeVoEntities.SaveChanges();

                    var fivewinPaymentDetails = new FivewinPaymentDetails
                    {
                        VelbeVoId = paymentDetail.pdID,
                        EnCode = enquiryDetails.EnquiryId,
                        PrCode = enquiryDetails.PropertyId,
                        Encrypteddata = encryptData
                    };

                    using (var httpClient = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["FivewinUrl"]) })
                    {
                        // Blocks on the HTTP call. The local PaymentDetail row is already
                        // committed, so it stays even when the post fails or throws. The method's
                        // result is only the remote status.
                        var response = httpClient.PostAsJsonAsync("FivewinApi/SavePaymentDetailsOfDocusign/", fivewinPaymentDetails).Result;
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            LoggingManager.Debug("Exception while saving payment details");
            LoggingManager.Debug("Exited from SaveBillingDetails method");
            return false;
        }

        public static string Encryption(string strText)
        {
            var publicKey = ConfigurationManager.AppSettings["RsaEncryptionKey"];
            var testData = Encoding.UTF8.GetBytes(strText);

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                try
                {
                    // The key comes from app settings as an XML key string, and its size replaces
                    // the 1024 passed to the constructor. Only public-key parameters are needed to
                    // encrypt.
                    rsa.FromXmlString(publicKey);
                    // The "true" argument selects OAEP padding. With a 1024-bit key and SHA-1 OAEP
                    // the plaintext may be at most 128 - 42 = 86 UTF-8 bytes. Longer card text
                    // throws CryptographicException, which the catch below turns into a false
                    // result with nothing saved.
                    var encryptedData = rsa.Encrypt(testData, true);
                    var base64Encrypted = Convert.ToBase64String(encryptedData);
                    return base64Encrypted;
                }
                finally
                {
                    // Runs even when import or encryption throws, so the imported key is not kept
                    // in the key container after disposal.
                    rsa.PersistKeyInCsp = false;
                }
            }
        }

        [AllowAnonymous]
        public string GetSuccessMessage(int enCode)
        {
            LoggingManager.Info("Entered into SuccessMessage Method");
            var headerToken = System.Web.HttpContext.Current.Request.Headers["Token"];
            // Puts the body stream back at the start for any later reader. This action does not
            // read it itself.
            Request.InputStream.Seek(0, SeekOrigin.Begin);
            var isUnauthorizedException = false;
            try
            {
                if (!string.IsNullOrEmpty(headerToken) && headerToken == ConfigurationManager.AppSettings["Token"])
                {
                    try
                    {
                        LoggingManager.Debug("Entering into SuccessMessage method");
                        using (var context = new velbeVoLazyDisabledEntities())
                        {
                            var enquiryDetails = context.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                            // A missing enquiry makes enquiryDetails null, so building this query
                            // throws NullReferenceException. The inner catch logs it and returns
                            // null.
                            var bookingTemplate = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L");
                            if (bookingTemplate == null)
                            {

                                // Falls back to a template for the DEFAULT source or for source
                                // code 0. Returns null when neither exists.
                                var defaultSource = SourceService.GetSourceId("DEFAULT");

                                // Unlike the error-message path, this returns the fallback result
                                // directly, including null.
                                return context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == defaultSource || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L")?.etTemplate;
                            }
                            return bookingTemplate.etTemplate;

                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(ex);
                        return null;
                    }
                }
                isUnauthorizedException = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception ex)
            {
                if (isUnauthorizedException)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error(ex);
            }

            return null;
        }

        [AllowAnonymous]
        public string GetErrorMessage(int enCode)
        {
            LoggingManager.Info("Entered into SuccessMessage Method");
            var headerToken = System.Web.HttpContext.Current.Request.Headers["Token"];
            Request.InputStream.Seek(0, SeekOrigin.Begin);
            var isUnauthorizedException = false;
            try
            {
                if (!string.IsNullOrEmpty(headerToken) && headerToken == ConfigurationManager.AppSettings["Token"])
                {
                    try
                    {
                        LoggingManager.Debug("Entering into ErrorMessage method");
                        using (var context = new velbeVoLazyDisabledEntities())
                        {
                            var enquiryDetails = context.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                            // Same lookup as GetSuccessMessage but for the error-message template
                            // type. A null enquiry throws here as well and ends in null.
                            var bookingTemplate = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L");
                            if (bookingTemplate == null)
                            {
                                var defaultSource = SourceService.GetSourceId("DEFAULT");
                                // Fallback order is: source-specific template first, then DEFAULT
                                // or source 0, then null.
                                var template = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == defaultSource || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L");
                                if (template != null)
                                {
                                    return template.etTemplate;
                                }
                            }
                            if (bookingTemplate != null)
                            {
                                return bookingTemplate.etTemplate;
                            }
                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(ex);
                        return null;
                    }
                }
                isUnauthorizedException = true;
                throw new HttpException(401, "Unauthorized access");
            }
            catch (Exception ex)
            {
                if (isUnauthorizedException)
                {
                    throw new HttpException(401, "Unauthorized access");
                }
                LoggingManager.Error(ex);
            }

            return null;
        }
    }
}
