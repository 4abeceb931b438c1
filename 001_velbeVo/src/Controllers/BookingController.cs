using EnquiryTags = velbeVo.Entities.EnquiryTags;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using velbeVo.Dal;
using System.Text.RegularExpressions;
using System.IO;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Serves the secure booking form, stores encrypted card data split between this database and
    /// the Fivewin API, and shows success, error and e-signature templates.
    /// </summary>
    public class BookingController : Controller
    {
        public ActionResult Index(string enqRef, string propertyId, string templateId)
        {
            try
            {
                LoggingManager.Info("Entered into Index with enquiry " + enqRef + " " + "propertyId " +
                    propertyId + " " + "templateId " + templateId);

                ViewBag.EnCode = enqRef;
                ViewBag.PrCode = propertyId;
                ViewBag.TemplateID = templateId;
                // All fragments are read on every request before any lookup. A missing file
                // throws, and the catch returns a blank response.
                var CreditCardPath = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardHolderName.html"));
                var CreditCardbillingAddress = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardHolderBillingAddress.html"));
                var CreditCardtypes = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardType.html"));
                var CreditCardnumber = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardNumber.html"));
                var CreditCardexpirydate = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardExpiryDate.html"));
                var SecurityCode = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/CardSecurityCode.html"));
                var SubmitCCDetails = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/SubmitCCDetails.html"));
                var TravellerAdditionalRequest = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/TravellerAdditionalRequest.html"));
                var EmailAddress = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/EmailAddress.html"));
                var ContactNumber = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/ContactNumber.html"));
                var FlightDetails = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/FlightDetails.html"));
                var ArrivalTime = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/ArrivalTime.html"));
                var HasAggreedEsig = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/HasAgreedEsig.html"));
                var AdditionalRequestsInput = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/AdditionalRequestsInput.html"));
                var OtherGuestNamesInput = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/OtherGuestNamesInput.html"));
                var TermsAndConditionsInput = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/TermsAndConditionsInput.html"));
                var GDPRInput = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/GDPRInput.html"));
                var RentalCharge = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/RentalCharge.html"));
                var PetDepositCharge = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/PetDepositCharge.html"));
                var ParkingCharge = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/ParkingCharge.html"));
                var SecurityDepositCharge = System.IO.File.ReadAllText(HttpContext.Server.MapPath("~/Template/SecurityDepositCharge.html"));

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    // The value is in seconds.
                    context.Database.CommandTimeout = 10000;
                    LoggingManager.Info("BookingController - Getting data for enquiry " + enqRef);
                    var enquiryData = context.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enqRef);

                    var sourceCode = enquiryData?.enEDSourceCode;
                    LoggingManager.Info("sourceCode of the enquiry is: " + sourceCode);
                    var sourceName = SourceService.GetSourceName(sourceCode);
                    ViewBag.SourceName = sourceName;

                    var propertyData = context.Properties.FirstOrDefault(x => x.prPropertyCode.ToString() == propertyId);
                    if (enquiryData != null && propertyData != null)
                    {
                        var clientsEmailTemplates = context.EmailTemplates.FirstOrDefault(x => x.ID.ToString() == templateId);
                        if (clientsEmailTemplates != null && !string.IsNullOrWhiteSpace(clientsEmailTemplates.etTemplate)
                            && !string.IsNullOrWhiteSpace(enqRef))
                        {
                            // Reached only after enqRef matched an enCode's text, so it parses as
                            // an int.
                            var enquiryTags = JsonConvert.DeserializeObject<EnquiryTags>(EnquiryDetails.GetAllEnquiryDetails(int.Parse(enqRef)));
                            var propertyDetails = "";
                            var clientHtml = clientsEmailTemplates.etTemplate;
                            if (propertyData.prPropertyCode != 0)
                            {
                                if (propertyData.prPropertyCode != null)
                                {
                                    propertyDetails = PropertiesController.GetPropertyDetails(propertyData.prPropertyCode, clientHtml, int.Parse(enqRef));
                                }
                            }

                            string propertyConstructedDetails = EnquiryDetails.ReplaceEnquiryTags(propertyDetails, enquiryTags);

                            var lstPropertyTags = context.GenericTemplatetags.Where(x => x.gtStatus == "L").ToList();



                            // Matches tokens such as "##CardNumber##". "####" also matches, as an
                            // empty name.
                            var regex = new Regex(@"##\w*##");
                            var tags = regex.Matches(propertyConstructedDetails).Cast<Match>().
                                Select(m => m.Value).ToList();
                            // Tags with no live ("L") row are left in the text untouched. A
                            // repeated tag matches twice, but the first Replace already swaps
                            // every copy.
                            foreach (var tag in tags)
                            {
                                var showTemplateTags = lstPropertyTags.FirstOrDefault(x => x.gtTagName == tag);
                                if (showTemplateTags != null)
                                {
                                    propertyConstructedDetails = propertyConstructedDetails.Replace(tag, showTemplateTags.gtHtml);
                                }
                            }
                            // The fixed tokens are replaced after the generic tags, so any of them
                            // that appear inside gtHtml are filled in as well. Tags that gtHtml
                            // itself introduces are not expanded by the generic pass, because the
                            // tag list was taken before it ran.
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##TodayShort##", DateTime.Now.ToShortDateString());
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardHolderName##", CreditCardPath);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardHolderAddress##", CreditCardbillingAddress);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardType##", CreditCardtypes);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardNumber##", CreditCardnumber);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardExpiryDate##", CreditCardexpirydate);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##CardSecurityCode##", SecurityCode);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##HasAgreedEsig##", HasAggreedEsig);
                            // EsigTerms binds this as previousTemplateId. MVC parameter binding
                            // ignores case, so the spelling difference does not matter.
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##EsigTerms##", PropertiesController.velbeVoUrl + "Booking/EsigTerms?soCode=" + enquiryData.enEDSourceCode+ "&previousTemplateID=" + templateId);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##SubmitCCDetails##", SubmitCCDetails);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##TravellerAdditionalRequest##", TravellerAdditionalRequest);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##EmailAddress##", EmailAddress);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##ContactNumber##", ContactNumber);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##FlightDetails##", FlightDetails);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##ArrivalTime##", ArrivalTime);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##AdditionalRequestsInput##", AdditionalRequestsInput);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##OtherGuestNamesInput##", OtherGuestNamesInput);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##TermsAndConditionsIn##", TermsAndConditionsInput);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##GdprIn##", GDPRInput);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##RentalCharges##", RentalCharge);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##PetDepositCharge##", PetDepositCharge);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##ParkingCharge##", ParkingCharge);
                            propertyConstructedDetails = propertyConstructedDetails.Replace("##SecurityDepositCharge##", SecurityDepositCharge);
                            clientsEmailTemplates.etTemplate = propertyConstructedDetails;

                            return View(clientsEmailTemplates);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in Booking Controller with exception " + ex);
            }
            // Any missing enquiry, property or template, or any exception, ends here. A null
            // ActionResult gives a blank response.
            return null;
        }


        /// <summary>
        /// Returns the booking summary as JSON. Fields stay empty when the enquiry or property is
        /// not found, and the method returns null on an exception.
        /// </summary>
        public string GetDocusignInformation(int enCode, int prCode)
        {
            try
            {
                LoggingManager.Debug("Entering into GetDocusignInformation method for enquiry " + enCode);
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var enquiryInfo = context.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    var propertyInfo = context.Properties.FirstOrDefault(x => x.prEnCode == enCode && x.prPropertyCode == prCode);
                    var model = new DocusignEmailModal();
                    if (enquiryInfo != null)
                    {
                        model.BookerName = enquiryInfo.enCDFirstName + " " + enquiryInfo.enCDLastName;
                        model.BookerEmail = enquiryInfo.enCDEmailAddress;
                        model.GuestName = enquiryInfo.enED1FirstName + " " + enquiryInfo.enED1LastName;
                        model.GuestEmail = enquiryInfo.enED1EmailAddress;

                        model.NoOfGuests = enquiryInfo.enEDTotalPassengers;
                        model.ArrivalDate = Utilities.ConvertDisplayableDateTime(enquiryInfo.enEDDateOfArrival);
                        model.DepartureDate = Utilities.ConvertDisplayableDateTime(enquiryInfo.enEDDepartureDate);
                        model.NoofNights = enquiryInfo.enEDNights;
                    }
                    // These edits to propertyInfo only shape the output. The context is never
                    // saved in this method.
                    if (propertyInfo != null)
                    {
                        // Appends ".00" only when the rate has no decimal point. For example,
                        // "120" becomes "120.00", "120.5" stays as it is, and null becomes "0.00".
                        string ratepernight = ".00";
                        if (propertyInfo.prRatePerNight == null)
                        {
                            propertyInfo.prRatePerNight = "0";
                        }
                        if (propertyInfo.prRatePerNight != null && propertyInfo.prRatePerNight.Contains("."))
                        {
                            ratepernight = "";
                        }
                        // For example, "20" becomes "20% not included in rate", while "20%" keeps
                        // its own sign.
                        string percentage = "%";
                        if (propertyInfo.prTaxRate == null)
                        {
                            propertyInfo.prTaxRate = "0";
                        }
                        if (propertyInfo.prTaxRate != null && propertyInfo.prTaxRate.Contains("%"))
                        {
                            percentage = "";
                        }
                        // Only "true" or "1" counts as included; any other value, including null,
                        // reads as not included.
                        if (propertyInfo.prTaxIncluded == "true" || propertyInfo.prTaxIncluded == "1")
                        {
                            propertyInfo.prTaxIncluded = "included in rate";
                        }
                        else
                        {
                            propertyInfo.prTaxIncluded = "not included in rate";
                        }

                        string propertyAddress = PropertiesController.GetPropertyAddressDetails(propertyInfo.prPropertyCode);
                        if (propertyAddress != null)
                        {
                            var addr = JsonConvert.DeserializeObject<PropertyJsonEntity>(propertyAddress);
                            var address = addr.Address1 + addr.Address2;
                            model.PropertyAddress = address;
                        }
                        model.Property = propertyInfo.prName;
                        model.PropertyType = propertyInfo.prApartmentType;
                        model.DailyRateAgreed = propertyInfo.prCurrency + " " + propertyInfo.prRatePerNight + ratepernight;
                        model.NightlyTaxes = propertyInfo.prTaxRate + percentage + " " + propertyInfo.prTaxIncluded;
                        model.TaxNotes = propertyInfo.prTaxNotes;
                        model.CancellationPolicy = propertyInfo.prCancellationPolicy;
                        model.AccommodationOfferNotes = propertyInfo.prOfferDetails;
                        model.prSecureBookingStatus = propertyInfo.prSecureBookingStatus;
                    }



                    LoggingManager.Debug("Exiting from GetDocusignInformation method");
                    return JsonConvert.SerializeObject(model);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in GetDocusignInformation with exception " + ex);
            }
            return null;
        }
        public ActionResult BookNow(string refId)
        {
            try
            {
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    // refId must be a GUID string. Anything else throws FormatException, which is
                    // logged, and the method returns null.
                    var uniqueId = new Guid(refId);
                    var tinyUrl = context.TinyUrls.FirstOrDefault(p => p.urlId == uniqueId)?.OriginalUrl;
                    if (tinyUrl != null)
                    {
                        tinyUrl = Regex.Replace(tinyUrl, @"\t|\n|\r", "");
                        // Turns HTML-escaped "&amp;" into "&" so the redirect gets real query
                        // separators.
                        tinyUrl = Regex.Replace(tinyUrl, @"amp;", "");
                        Response.Redirect(tinyUrl);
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
        /// Returns "True", "False", a validation message, or an exception message from the save.
        /// The caller acts on the text.
        /// </summary>
        public string ValidatingCardDetails(BookingViewModel cardDetails)
        {
            LoggingManager.Debug("Exited from ValidatingCardDetails method");

            var result = false;

            if (!ModelState.IsValid)
            {
                LoggingManager.Debug("Card details are not valid");
                return "Card details are not valid";
            }

            // Month must be 01 to 12, followed by a two- or four-digit year. "07/27" and "07/2027"
            // pass; "7/27" and "13/25" fail and leave result false without checking the number.
            var regex = new Regex("^(0[1-9]|1[0-2])\\/([0-9]{4}|[0-9]{2})$");

            if (regex.IsMatch(cardDetails.bkExpiryDate))
            {
                result = CheckValidcardNumbers(cardDetails);
            }

            if (result)
            {
                var encryptedData = SaveBillingDetails(cardDetails);
                // SaveBillingDetails returns "True", "False" or an exception message. Anything but
                // "True" is returned to the client unchanged.
                if (encryptedData != "True")
                {
                    return encryptedData;
                }
                // && short-circuits: if the tracking record fails, the secure-booking status is
                // not updated.
                if (Convert.ToBoolean(encryptedData) && SaveTrackingRecordWhenSavedBillingDetails(cardDetails) && UpdateSecureBookingFormStatus(cardDetails))
                {
                    return "True";
                }
                return "False";
            }

            LoggingManager.Debug("Card details are not valid");
            return "Card details are not valid";
        }


        /// <summary>
        /// Adds an EmailSend row for the configured recipients instead of sending mail directly.
        /// Exceptions are not caught here.
        /// </summary>
        public void MailToResteam(int? enquiryRef)
        {
            LoggingManager.Info("Entered into mail To Resteam");

            using (var context = new velbeVoLazyDisabledEntities())
            {
                var message = new EmailSend
                {
                    seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                    seDisplayTo = ConfigurationManager.AppSettings["SecureFormErrorMessageTo"],
                    seTo = ConfigurationManager.AppSettings["SecureFormErrorMessageTo"],
                    seCC = ConfigurationManager.AppSettings["BookingCCMail"],
                    seBCC = ConfigurationManager.AppSettings["BookingBCCMail"],
                    seSubject = "Error occurred while submitting secure booking form for Enquiry #<" + enquiryRef + ">#",
                    seBody = "Client tried to enter CC details for Enquiry #<" + enquiryRef + ">#  at " + DateTime.Now + ".But the attempt was unsuccessful.Please check and take appropriate action (call client)",
                    seDateSent = DateTime.Now
                };

                context.EmailSends.Add(message);
                context.SaveChanges();
            }
        }

        private bool UpdateSecureBookingFormStatus(BookingViewModel cardDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into UpdateSecureBookingFormStatus method");
                using (var context = new velbeVoLazyDisabledEntities())
                {

                    // Only the current proposal (prCurrentProposal == 1) for this enquiry and
                    // property is flagged.
                    var propertyData = context.Properties.FirstOrDefault(x => x.prEnCode == cardDetails.bkEnCode && x.prPropertyCode == cardDetails.bkPrCode && x.prCurrentProposal == 1);
                    if (propertyData != null)
                    {
                        propertyData.prSecureBookingStatus = true;
                        context.SaveChanges();
                    }
                    LoggingManager.Info("Updating the secure booking status value to true for enquiry reference " + cardDetails.bkEnCode + " at " + DateTime.Now);

                    var enquiryData = context.Enquiries.FirstOrDefault(x => x.enCode == cardDetails.bkEnCode);
                    if (enquiryData != null)
                    {
                        enquiryData.enManualStatus = "Book Now";
                        enquiryData.enProgress = "70";
                        context.SaveChanges();
                        // Re-indexing happens after SaveChanges, so Solr reads the saved "Book
                        // Now" status.
                        var s = new SolrService();
                        s.AddEnquiry(enquiryData.enCode);
                    }
                    // Returns true even when neither the property nor the enquiry row was found.
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return false;
        }





        private bool CheckValidcardNumbers(BookingViewModel cardDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into CheckValidcardNumbers method");

                // Spaces are removed first, so "4111 1111 1111 1111" is tested as 16 digits. A
                // null bkCardNo throws here and lands in the catch.
                var validcardnumber = Regex.Replace(cardDetails.bkCardNo, @"\s+", "");


                var regex2 = new Regex("^3[47][0-9]{13}$");//Amex

                // Starts with 3 or 5, with 14 or 16 digits in total.
                var regex3 = new Regex(@"^(3|5)[0-9]{13}(?:[0-9]{2})?$");//Diners

                var regex4 = new Regex(@"^5[1-5][0-9]{14}$");//MasterCard

                // Starts with 4, 5 or 6, with 13 or 16 to 19 digits in total.
                var regex6 = new Regex(@"^(4|5|6)[0-9]{12}(?:[0-9]{3,6})?$");//VISA debit/electron/maestro case

                // Starts with 4 or 6, with 15 or 16 digits in total.
                var regex7 = new Regex(@"^(4|6)[0-9]{14}(?:[0-9]{1})?$");

                // bkCardType must equal one of these literal strings exactly. Only prefix and
                // length are checked for each type.
                if (cardDetails.bkCardType == "American Express" && regex2.IsMatch(validcardnumber))
                {
                    return true;
                }
                else if (cardDetails.bkCardType == "Diners Card" && regex3.IsMatch(validcardnumber))
                {
                    return true;
                }
                else if (cardDetails.bkCardType == "Master Card" && regex4.IsMatch(validcardnumber))
                {
                    return true;
                }
                else if (cardDetails.bkCardType == "VISA debit/electron/maestro" && regex6.IsMatch(validcardnumber))
                {
                    return true;
                }
                else if (cardDetails.bkCardType == "VISA credit" && regex7.IsMatch(validcardnumber))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // MailToResteam has no try of its own, so if it fails, its exception leaves this
                // method.
                LoggingManager.Debug("Card details are not valid");
                LoggingManager.Error(ex);
                MailToResteam(cardDetails.bkEnCode);
            }

            LoggingManager.Debug("Card details are not valid");
            LoggingManager.Debug("Exited from CheckValidcardNumbers method");
            return false;
        }




        private string SaveBillingDetails(BookingViewModel cardDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into SaveBillingDetails method for enquiry " + cardDetails.bkEnCode);
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var validcardnumber = Regex.Replace(cardDetails.bkCardNo, @"\s+", "");
                    //    saved as: "visa-12346-MM-YY-"
                    var encryptedData = Encryption(cardDetails.bkCardType + "-" + validcardnumber + "-" +
                                                   cardDetails.bkExpiryDate + "-");
                    LoggingManager.Info("Checking whether the encrypted data is null or not");
                    var gdpr = "not accepted";
                    if (cardDetails.bkGdpr)
                    {
                        gdpr = "accepted";
                    }
                    var tandCs = "not accepted";
                    if (cardDetails.bkTermsAndConditions)
                    {
                        tandCs = "accepted";
                    }
                    if (encryptedData != null)
                    {
                        LoggingManager.Info("encrypted data is not null");
                        var length = encryptedData.Length;
                        // The RSA output is Base64-encoded and split into two halves. firstHalf is
                        // stored locally in PaymentDetail, and secondHalf goes only to the Fivewin
                        // API, so neither store holds the whole ciphertext. With a 1024-bit key,
                        // for example, the cipher is 128 bytes, which is 172 Base64 characters, so
                        // each half is 86 and firstHalf + secondHalf rebuilds the original
                        // exactly.
                        var firstHalf = encryptedData.Substring(0, length / 2);
                        var secondHalf = encryptedData.Substring(encryptedData.Length - length / 2, length / 2);
                        var paymentDetails = new PaymentDetail
                        {
                            pdEnCode = cardDetails.bkEnCode,
                            pdPrCode = cardDetails.bkPrCode,
                            pdEncryptedData = firstHalf,
                            pdTrEmailAddress = cardDetails.bkTrEmailAddress,
                            pdTrContactNumber = cardDetails.bkTrContactNumber,
                            pdTrFlightDetails = cardDetails.bkTrFlightDetails,
                            pdTrArrivalTime = cardDetails.bkTrArrivalTime,
                            pdTrAdditionalRequest = cardDetails.bkTrAdditionalRequest,
                            pdAdditionalRequests = cardDetails.bkAdditionalRequest,
                            pdOtherGuestNames = cardDetails.bkOtherGuestDetails,
                            pdCardHolderName = cardDetails.bkCardHolderName,
                            pdCardHolderAddress = cardDetails.bkCardHolderBillingAddress,
                            HasAgreedEsigDateTime = DateTime.Now,
                            pdRentalCharge = cardDetails.pdRentalCharge,
                            pdPetDepositCharge = cardDetails.pdPetDepositCharge,
                            pdParkingCharge = cardDetails.pdParkingCharge,
                            pdSecurityDepositsCharge = cardDetails.pdSecurityDepositsCharge
                        };

                        context.PaymentDetails.Add(paymentDetails);

                        //saving guest details into enquiry table
                        var enquiry = context.Enquiries.FirstOrDefault(x => x.enCode == cardDetails.bkEnCode);

                        if (enquiry != null)
                        {
                            if (paymentDetails.pdOtherGuestNames != null)
                            {
                                var otherGuests = paymentDetails.pdOtherGuestNames.Split('\n');
                                LoggingManager.Debug("Total guests saved from secure booking form are: " + otherGuests.Length);
                                foreach (var otherGuest in otherGuests)
                                {
                                    try
                                    {
                                        // A non-numeric age makes int.Parse throw. The catch below
                                        // then stores the raw line in enEDComments, so one bad
                                        // line does not stop the other guests.
                                        var guestField = otherGuest.Split(',');
                                        if (guestField.Length == 6)
                                        {
                                            LoggingManager.Info("Guests field length is equal to 6");
                                            var enquiryData = context.Enquiries.FirstOrDefault(x => x.enCode == paymentDetails.pdEnCode);
                                            // The first well-formed guest fills the enquiry's ED2
                                            // slot. Once any ED2 field holds a value, later guests
                                            // become OtherGuests rows. Because each branch saves,
                                            // the next line sees the slot as filled.
                                            if (enquiryData != null && (enquiryData.enED2FirstName != null || enquiryData.enED2LastName != null || enquiryData.enED2Age != null || enquiryData.enED2EmailAddress != null || enquiryData.enED2Relationship != null))
                                            {
                                                var guest = new OtherGuest
                                                {
                                                    enEDOtherTitle = guestField[0],
                                                    enEDOtherFirstName = guestField[1],
                                                    enEDOtherLastName = guestField[2],
                                                    enEDOtherAge = int.Parse(guestField[3]),
                                                    enEDOtherEmailAddress = guestField[4],
                                                    enEDOtherRelationship = guestField[5],
                                                    enCode = enquiry.enCode
                                                };
                                                context.OtherGuests.Add(guest);
                                                context.SaveChanges();
                                                continue;
                                            }


                                            enquiry.enED2Title = guestField[0];
                                            enquiry.enED2FirstName = guestField[1];
                                            enquiry.enED2LastName = guestField[2];
                                            enquiry.enED2Age = int.Parse(guestField[3]);
                                            enquiry.enED2EmailAddress = guestField[4];
                                            enquiry.enED2Relationship = guestField[5];
                                            context.SaveChanges();
                                        }
                                        else
                                        {
                                            LoggingManager.Info("Current Guests field length is not equal to 6");
                                            enquiry.enEDComments = enquiry.enEDComments + '\n' + "----------" + DateTime.Now.ToString("ddMMMyyyy HH:mm") + "----------" + '\n' + "Other Guest Details: " + otherGuest;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggingManager.Error(ex);
                                        enquiry.enEDComments = enquiry.enEDComments + '\n' + "----------" + DateTime.Now.ToString("ddMMMyyyy HH:mm") + "----------" + '\n' + "Other Guest Details: " + otherGuest;
                                    }
                                }
                            }

                            //Saving traveler details in Enquiry table

                            LoggingManager.Info("Saving traveler details");

                            if (cardDetails.bkTrEmailAddress != null)
                            {
                                enquiry.enTREmailAddress = cardDetails.bkTrEmailAddress;
                            }

                            if (cardDetails.bkTrAdditionalRequest != null)
                            {
                                enquiry.enTRNotes = enquiry.enTRNotes + '\n' + "----------" + DateTime.Now.ToString("ddMMMyyyy HH:mm") + "----------" + '\n' + cardDetails.bkTrAdditionalRequest;
                            }

                            if (cardDetails.bkTrContactNumber != null)
                            {
                                enquiry.enTRTelephone1 = cardDetails.bkTrContactNumber;
                            }
                            var esig = Convert.ToBoolean(cardDetails.bkHasAgreedEsig) ? "Agreed" : "Not Agreed";
                            enquiry.termsAndConditionsIn = cardDetails.bkTermsAndConditions;
                            enquiry.gdprIn = cardDetails.bkGdpr;
                            enquiry.enEDComments = enquiry.enEDComments + '\n' + "----------" + DateTime.Now.ToString("ddMMMyyyy HH:mm") + "----------" + '\n' + "Property Additional Request: " + cardDetails.bkAdditionalRequest + '\n' + "Flight Details: " + cardDetails.bkTrFlightDetails + '\n';
                            enquiry.enEDTimeOfArrival = cardDetails.bkArrivalTime;
                            // X-Forwarded-For is preferred when present and is stored as received.
                            // A proxy chain can put several comma-separated addresses here.
                            var Ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"];
                            LoggingManager.Info("Ip address in booking controller is: " + Ip + " for enquiry ref: " + cardDetails.bkEnCode);

                            // New consent notes are prepended, newest first, whereas enEDComments
                            // entries are appended.
                            enquiry.enEnquiryNotes = "Terms and Conditions are " + tandCs + " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC with IP: " + Ip + " from Secure Booking Form" + '\n' + "Privacy Policy is " + gdpr + " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC with IP: " + Ip + " from Secure Booking Form" + '\n' + "ESIG Terms: " + esig + " at " + paymentDetails.HasAgreedEsigDateTime + '\n' + enquiry.enEnquiryNotes;
                            if (cardDetails.pdRentalCharge)
                            {
                                enquiry.enEDComments = enquiry.enEDComments + "Client agreed to pay for rental charge" + "\n";
                            }
                            if (cardDetails.pdPetDepositCharge)
                            {
                                enquiry.enEDComments = enquiry.enEDComments + "Client agreed to pay for pet deposit charge" + "\n";
                            }
                            if (cardDetails.pdParkingCharge)
                            {
                                enquiry.enEDComments = enquiry.enEDComments + "Client agreed to pay for parking charge" + "\n";
                            }
                            if (cardDetails.pdSecurityDepositsCharge)
                            {
                                enquiry.enEDComments = enquiry.enEDComments + "Client agreed to pay for security deposit charge" + "\n";
                            }
                        }

                        // One save covers the new PaymentDetail and all enquiry edits. If a guest
                        // line was saved earlier in the loop, the PaymentDetail was already
                        // written there.
                        context.SaveChanges();

                        LoggingManager.Info("Entering into Fivewin Api payment details method");
                        var ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"];
                        LoggingManager.Info("Ip value is: " + ip);

                        // gdpr and tandCs are always "accepted" or "not accepted", so both
                        // tracking records are always written.
                        if (!string.IsNullOrWhiteSpace(gdpr))
                        {

                            var log = new TrackingRecord
                            {
                                trenCode = cardDetails.bkEnCode,
                                trStatus = "L",
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trDescription = "Privacy Policy is " + gdpr +
                                                          " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC with IP: " + ip + " from Secure Booking Form"
                            };

                            context.TrackingRecords.Add(log);
                            context.SaveChanges();
                        }

                        if (!string.IsNullOrWhiteSpace(tandCs))
                        {

                            var log = new TrackingRecord
                            {
                                trenCode = cardDetails.bkEnCode,
                                trStatus = "L",
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trDescription = "Terms and conditions are " + tandCs +
                                                " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC with IP: " + ip + " from Secure Booking Form"
                            };

                            context.TrackingRecords.Add(log);
                            context.SaveChanges();
                        }
                        // pdID is read only after SaveChanges above, so a store-generated key is
                        // already filled in on paymentDetails.
                        var paymentdetailsobj = new FivewinPaymentDetails
                        {
                            VelbeVoId = paymentDetails.pdID,
                            EnCode = cardDetails.bkEnCode,
                            PrCode = cardDetails.bkPrCode,
                            Encrypteddata = secondHalf
                        };
                        using (var client = new HttpClient
                        {
                            BaseAddress = new Uri(ConfigurationManager.AppSettings["FivewinUrl"])
                        })
                        {
                            HttpResponseMessage result =
                                client.PostAsJsonAsync("FivewinApi/SavePaymentDetailsOfDocusign/", paymentdetailsobj)
                                    .Result;

                            LoggingManager.Info("Exiting from Fivewin Api payment details method");
                            // Returns "True" or "False" from the API's status code.
                            // ValidatingCardDetails compares against that exact text. A failed API
                            // call still leaves the local save in place.
                            return result.IsSuccessStatusCode.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while saving billing details with exception " + ex);
                MailToResteam(cardDetails.bkEnCode);
                // The exception text goes back to the caller as the result, and
                // ValidatingCardDetails passes it straight through.
                return ex.Message;
            }

            LoggingManager.Debug("Exception while saving payment details");
            LoggingManager.Debug("Exited from CheckValidcardNumbers method");
            return "False";
        }

        public static string Encryption(string strText)
        {
            LoggingManager.Info("entered into Encryption method");
            var publicKey = ConfigurationManager.AppSettings["RsaEncryptionKey"];
            var testData = Encoding.UTF8.GetBytes(strText);

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                try
                {
                    // client encrypting data with public key issued by server
                    rsa.FromXmlString(publicKey);
                    // The true flag selects OAEP padding, and Decrypt in GetCreditCardDetails uses
                    // the same flag. Input longer than the padding allows for the configured key
                    // makes Encrypt throw. With a 1024-bit key, the limit is 86 bytes.
                    var encryptedData = rsa.Encrypt(testData, true);
                    var base64Encrypted = Convert.ToBase64String(encryptedData);
                    return base64Encrypted;
                }
                finally
                {
                    // Keeps the key imported from configuration from being persisted in the
                    // machine's key container.
                    rsa.PersistKeyInCsp = false;
                }
            }
        }
        private bool SaveTrackingRecordWhenSavedBillingDetails(BookingViewModel cardDetails)
        {
            try
            {
                using (var context = new velbeVoEntities())
                {
                    // The follow-up is set for the same time on the next day.
                    var log = new TrackingRecord
                    {
                        trenCode = cardDetails.bkEnCode,
                        trStatus = "L",
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trDescription = "Saved Payment Details using Secure Booking Form, see shortlist tab for cc icon",
                        trNextActionDate = DateTime.Now.AddDays(1),
                        trNextActionTime = DateTime.Now.ToShortTimeString()
                    };

                    context.TrackingRecords.Add(log);
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in SaveTrackingRecordWhenSavedBillingDetails with exception " + ex);
            }
            return false;
        }
        public ActionResult SuccessMessage(int enCode, int templateId)
        {
            try
            {
                LoggingManager.Debug("Entering into SuccessMessage method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var template = context.EmailTemplates.FirstOrDefault(x => x.ID == templateId);
                    var enquiryDetails = context.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    // Lookup order: this source in the template's language, then this source in
                    // any language, then the DEFAULT source (or 0) in that language, then DEFAULT
                    // in any language. The last step can give a null model. A missing enquiry or
                    // template makes these queries throw, and the catch returns a blank response.
                    var templateData = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode); ;
                    if (templateData == null)
                    {

                        var templateDataNull = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L");
                        if (templateDataNull == null)
                        {
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var defaultTemplateNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                            if (defaultTemplateNull == null)
                            {
                                var defaultTemplateNullNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM SUCCESS MESSAGE DISPLAY" && x.etStatus == "L");
                                return View(defaultTemplateNullNull);
                            }
                            return View(defaultTemplateNull);
                        }

                        return View(templateDataNull);


                    }
                    LoggingManager.Debug("Exited from SuccessMessage method");
                    return View(templateData);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while displaying SuccessMessage with exception " + ex);
            }
            return null;
        }
        public ActionResult ErrorMessage(int enCode, int templateId)
        {
            try
            {
                LoggingManager.Debug("Entering into ErrorMessage method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var template = context.EmailTemplates.FirstOrDefault(x => x.ID == templateId);
                    var enquiryDetails = context.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    // Uses the same four-step fallback as SuccessMessage, for the error-display
                    // template type.
                    var templateData = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode); ;
                    if (templateData == null)
                    {

                        var templateDataNull = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == enquiryDetails.enEDSourceCode && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L");
                        if (templateDataNull == null)
                        {
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var defaultTemplateNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L" && x.etLanguageCode == template.etLanguageCode);
                            if (defaultTemplateNull == null)
                            {
                                var defaultTemplateNullNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "SECURE BOOKING FORM ERROR MESSAGE DISPLAY" && x.etStatus == "L");
                                return View(defaultTemplateNullNull);
                            }
                            return View(defaultTemplateNull);
                        }

                        return View(templateDataNull);


                    }
                    LoggingManager.Debug("Exited from ErrorMessage method");
                    return View(templateData);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while displaying ErrorMessage with exception " + ex);
            }
            return null;
        }
        /// <summary>
        /// Requires an authenticated user; this is the only action here that returns decrypted card
        /// data.
        /// </summary>
        [Authorize]
        public string GetCreditCardDetails(CardDetails cardDetails)
        {
            try
            {
                LoggingManager.Debug("Entered into GetCreditCardDetails method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var privateKey = ConfigurationManager.AppSettings["RsaDecryptionKey"];
                    // Newest record first, so [0] is the latest submission for this enquiry and
                    // property. With no matching rows, [0] throws, and the outer catch returns
                    // null.
                    var paymentDetails = context.PaymentDetails.Where(x => x.pdEnCode == cardDetails.EnCode && x.pdPrCode == cardDetails.PrCode)
                        .OrderByDescending(x => x.pdID).ToList();

                    if (paymentDetails[0].pdEncryptedData != null)
                    {
                        //concatenating existing and new payment details
                        var encryptedString = paymentDetails[0].pdEncryptedData + cardDetails.Data;
                        // The stored half must come first and the caller-supplied half
                        // (cardDetails.Data) second, mirroring the split in SaveBillingDetails.
                        // Any other order or a mismatched half makes FromBase64String or Decrypt
                        // throw, and the catch then returns null.
                        using (var rsa = new RSACryptoServiceProvider(1024))
                        {
                            try
                            {
                                // server decrypting data with private key
                                rsa.FromXmlString(privateKey);
                                var base64Encrypted = Convert.FromBase64String(encryptedString);
                                var resultBytes = rsa.Decrypt(base64Encrypted, true);
                                var decryptedData = Encoding.UTF8.GetString(resultBytes);
                                if (!string.IsNullOrEmpty(paymentDetails[0].pdCardHolderName) &&
                                !string.IsNullOrEmpty(paymentDetails[0].pdCardHolderAddress))
                                {
                                    var billingDetails = new List<string>();
                                    billingDetails.Add(paymentDetails[0].pdCardHolderName);
                                    billingDetails.Add(paymentDetails[0].pdCardHolderAddress);
                                    // The plaintext was written as "type-number-expiry-", so
                                    // splitting on '-' gives type, number, expiry and a trailing
                                    // empty string. For example, "Master
                                    // Card-5105105105105100-07/27-" gives ["Master Card",
                                    // "5105105105105100", "07/27", ""]. This only holds while no
                                    // card type contains '-'.
                                    var paymentData = decryptedData.Split('-').ToList();
                                    billingDetails.AddRange(paymentData);
                                    // The viewed date is read before it is stamped. On the first
                                    // view it serialises as an empty string, and that view records
                                    // the time; later views return that first time.
                                    billingDetails.Add(paymentDetails[0].pdViewedDate.ToString());
                                    if (!paymentDetails[0].pdViewedDate.HasValue)
                                    {
                                        paymentDetails[0].pdViewedDate = DateTime.Now;
                                        context.SaveChanges();
                                    }
                                    return JsonConvert.SerializeObject(billingDetails.ToArray());
                                }

                                // Without a stored holder name and address, only the decrypted
                                // parts are returned, and pdViewedDate is not stamped.
                                return JsonConvert.SerializeObject(decryptedData.Split('-'));
                            }
                            finally
                            {
                                rsa.PersistKeyInCsp = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        public ActionResult EsigTerms(int soCode,int previousTemplateId)
        {
            try
            {
                LoggingManager.Debug("Entering into EsigTerms method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var previousTemplate = context.EmailTemplates.FirstOrDefault(x => x.ID == previousTemplateId);
                    // Uses the same four-step fallback, keyed on soCode from the ##EsigTerms##
                    // link and on the language of the previous template.
                    var templateData = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == soCode && x.etTemplateType.ToUpper().Trim() == "ESIG TERMS" && x.etStatus == "L" && x.etLanguageCode == previousTemplate.etLanguageCode); ;
                    if (templateData == null)
                    {

                        var templateDataNull = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == soCode && x.etTemplateType.ToUpper().Trim() == "ESIG TERMS" && x.etStatus == "L");
                        if (templateDataNull == null)
                        {
                            var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                            var defaultTemplateNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "ESIG TERMS" && x.etStatus == "L" && x.etLanguageCode == previousTemplate.etLanguageCode);
                            if (defaultTemplateNull == null)
                            {
                                var defaultTemplateNullNull = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "ESIG TERMS" && x.etStatus == "L");
                                return View(defaultTemplateNullNull);
                            }
                            return View(defaultTemplateNull);
                        }

                        return View(templateDataNull);


                    }
                    LoggingManager.Debug("Exiting from EsigTerms method");
                    return View(templateData);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
    }
}
