/*
 * Takes posted booking forms, enquiry edits and supplier checks from JSON clients, and reads and
 * writes enquiry, property and booking data through the Entity Framework contexts. FormSubmit is
 * the main path. It checks the posted Token, records a mail row of the fields with card data left
 * out, and stores every field as a BookingForms row under a new PostId. It then reads those rows
 * back and passes them to SaveBookingConfirmationDetailsAsync, which maps known field names onto a
 * BookingConfirmation and either creates a new enquiry or updates the referenced one. The other
 * actions each open their own context per request, look rows up by the posted enCode, and answer
 * with small anonymous JSON objects.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.Services;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {
        /// <summary>
        /// Anonymous access is allowed, so the shared Token in the form is the only gate. The
        /// result is {Result:"Success", NewEnquiryRef} on success, {Result:""} when any other error
        /// is logged, and an HttpException 401 when the token is missing or wrong.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult FormSubmit(FormCollection collection)
        {
            // Holding the lock on Obj means calls that lock the same object run one at a time, so
            // the save, the read-back by PostId and the confirmation step for one post finish
            // before the next post starts.
            lock (Obj)
            {
                LoggingManager.Info("Entered into FormSubmit Method");
                var unAuthorized = false;
                int newEnquiryRef = 0;
                try
                {
                    using (var entities = new velbeVoEntities())
                    {
                        // The token must be present and equal the Token app setting exactly,
                        // including case. Because Token is itself a form key, every accepted post
                        // stores at least one row.
                        if (collection.AllKeys.Contains("Token") && collection["Token"] == ConfigurationManager.AppSettings["Token"])
                        {
                            var details = new List<BookingDetails>();
                            LoggingManager.Info("getting all key value pairs in form submit");
                            foreach (var key in collection.AllKeys)
                            {
                                var collectionDetails = new BookingDetails { FieldName = key, FieldValue = collection[key] };
                                details.Add(collectionDetails);
                            }

                            // CardNumber and SecurityCode are filtered out only from this
                            // serialised mail body. The full list of key/value pairs becomes the
                            // JSON body of the notification row.
                            var serialized = JsonConvert.SerializeObject(details.Where(x => !IsCardNumberOrSecurityCode(x.FieldName)).ToList());
                            var subject = "Booking details of FormSubmit method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss");
                            LoggingManager.Info("subject is:" + subject);
                            SendBookingDetails(serialized, subject);

                            // The PostId is the local time to the second followed by the 32 hex
                            // digits of a new Guid. It groups all fields of this one post so they
                            // can be read back together below.
                            string postId = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                            LoggingManager.Info("postId value is: " + postId);
                            foreach (var key in collection.AllKeys)
                            {
                                // Every posted key is stored here, including Token and any card
                                // fields, because this loop is not filtered.
                                entities.BookingForms.Add(new BookingForm() { FieldName = key, FieldValue = collection[key], PostId = postId });
                            }

                            LoggingManager.Info("Saving details to bookingform table");
                            entities.SaveChanges();
                            LoggingManager.Info("Successfully saved details into bookingform table");

                            // The rows are read back from the database after SaveChanges, so the
                            // confirmation step works on the stored BookingForm entities rather
                            // than on the raw collection.
                            var bookingDetails = entities.BookingForms.Where(x => x.PostId == postId).ToList();

                            if (bookingDetails.Count > 0)
                            {
                                LoggingManager.Info("Booking details count is greater than 0");
                                // Blocks on the async method's Result until it completes. The
                                // returned ref is non-zero only when a new enquiry was created,
                                // and it is 0 when an existing VelbevoRef was updated or when that
                                // method logged an error.
                                newEnquiryRef = SaveBookingConfirmationDetailsAsync(bookingDetails).Result;
                            }
                            return Json(new
                            {
                                Result = "Success",
                                NewEnquiryRef = newEnquiryRef
                            });
                        }

                        LoggingManager.Info("Invalid token value");
                        unAuthorized = true;
                        // This 401 is thrown inside the try, so the catch below sees it first. The
                        // unAuthorized flag is what lets the catch rethrow it instead of logging
                        // it and returning an empty result.
                        throw new HttpException(401, "Unauthorized access");
                    }
                }
                catch (Exception ex)
                {
                    // Only the token failure sets the flag. Database, mail or parsing errors fall
                    // through to the log and the {Result:""} reply.
                    if (unAuthorized)
                    {
                        LoggingManager.Info("Unauthorized access in FormSubmit method");
                        throw new HttpException(401, "Unauthorized access");
                    }
                    LoggingManager.Error("Error occurred in FormSubmit method with exception: " + ex?.ToString());
                }
                return Json(new
                {
                    Result = ""
                });
            }
        }

        /// <summary>
        /// Attribute-level anonymous access is allowed, but the method itself requires an
        /// authenticated request. It returns the Enquiry entity as JSON after filling split fax
        /// numbers, looked-up names and date/time parts the client form expects, and returns
        /// {Result:"failed"} if anything throws.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult getEnquiryByEncode()
        {
            // The check sits before the try, so the 401 reaches the caller instead of being turned
            // into the "failed" reply.
            if (!Request.IsAuthenticated)
            {
                throw new HttpException(401, "Unauthorized access");
            }
            try
            {

                string enCode = Request.Form["enCode"];
                LoggingManager.Info("GetEnquiry: " + enCode);

                using (var entities = new velbeVoLazyDisabledEntities())
                {
                    // A non-numeric enCode throws here and ends in the "failed" reply. Find
                    // returns null for an unknown key, and the property access right after then
                    // throws into the same catch.
                    int queryId = Convert.ToInt32(enCode);
                    Enquiry enquiry = entities.Enquiries.Find(queryId);
                    var resultJson = enquiry;
                    if (resultJson.enCDTelephone1 != null)
                    {
                        if (resultJson.enCDTelephone1.ToUpper().Contains("FAX:"))
                        {
                            // A telephone stored with an embedded fax number is split on "fax:" in
                            // any case. For example, "0123 Fax: 0456" becomes telephone "0123 "
                            // and fax " 0456", keeping the spaces around the marker.
                            string[] faxnoArray = Regex.Split(resultJson.enCDTelephone1, "fax:", RegexOptions.IgnoreCase);
                            resultJson.enCDTelephone1 = faxnoArray[0];
                            resultJson.enCDFaxNo = faxnoArray[1];
                        }
                    }
                    if (resultJson.enTRTelephone1 != null)
                    {
                        if (resultJson.enTRTelephone1.ToUpper().Contains("FAX:"))
                        {
                            string[] faxnoArray = Regex.Split(resultJson.enTRTelephone1, "fax:", RegexOptions.IgnoreCase);
                            resultJson.enTRTelephone1 = faxnoArray[0];
                            resultJson.enTRFaxNo = faxnoArray[1];
                        }
                    }

                    if (resultJson.enEDCorrectedCityCode.HasValue)
                    {
                        // Names are filled only when a code is set. Otherwise the stored name
                        // fields are left as they are.
                        resultJson.enEDCorrectedCity = CityService.GetCityName(resultJson.enEDCorrectedCityCode);
                    }
                    if (resultJson.enECCountryCode.HasValue)
                    {
                        resultJson.enECClosureCountry = CountryService.GetCountryName(resultJson.enECCountryCode);
                    }
                    if (resultJson.enECCityCode.HasValue)
                    {
                        resultJson.enECCityName = CityService.GetCityName(resultJson.enECCityCode);
                    }

                    // All three values come from separate calls to DateTime.Now, and
                    // nextActionDate is two hours ahead. A request at 23:30 therefore gives a
                    // next-action day, and possibly month or year, of the following day at 01:30.
                    var today = DateTime.Now;
                    var tommorowDate = DateTime.Now.AddDays(1);
                    var nextActionDate = DateTime.Now.AddHours(2);
                    // Defaults apply only when both dates are missing: arrival today, departure
                    // tomorrow and 1 night. When just one date is set, only that date's parts are
                    // filled and the other parts keep their entity values.
                    if (!enquiry.enEDDateOfArrival.HasValue && !enquiry.enEDDepartureDate.HasValue)
                    {
                        //set default values to arrival date,departure date and nights
                        resultJson.MonthOfArrival = today.Month;
                        resultJson.dayOfArrival = today.Day;
                        resultJson.YearOfArrival = today.Year;
                        resultJson.DepartureMonth = (tommorowDate).Month;
                        resultJson.DepartureDay = tommorowDate.Day;
                        resultJson.DepartureYear = tommorowDate.Year;
                        resultJson.enEDNights = 1;
                    }
                    else
                    {
                        if (enquiry.enEDDateOfArrival.HasValue)
                        {
                            var arrivalDate = enquiry.enEDDateOfArrival.Value;
                            resultJson.MonthOfArrival = arrivalDate.Month;
                            resultJson.dayOfArrival = arrivalDate.Day;
                            resultJson.YearOfArrival = arrivalDate.Year;
                        }
                        if (enquiry.enEDDepartureDate.HasValue)
                        {
                            var departureDate = enquiry.enEDDepartureDate.Value;
                            resultJson.DepartureMonth = departureDate.Month;
                            resultJson.DepartureDay = departureDate.Day;
                            resultJson.DepartureYear = departureDate.Year;
                        }
                    }

                    // The same rule as for arrival and departure holds: today and now+2h are used
                    // only when neither action date is stored.
                    if (!enquiry.enEDDateNextAction.HasValue && !enquiry.enEDDateLastActioned.HasValue)
                    {
                        //Set todays date as Last Action date
                        resultJson.enEDMonthLastActioned = today.Month;
                        resultJson.enEDDayLastActioned = today.Day;
                        resultJson.enEDYearLastActioned = today.Year;
                        // Hour and minute are padded to two digits, so 9:05 becomes "09:05" and
                        // 14:30 stays "14:30".
                        resultJson.enEDLastTimeActioned = (today.Hour.ToString().Length == 1 ? ("0" + today.Hour.ToString()) : today.Hour.ToString()) + (":") + (today.Minute.ToString().Length == 1 ? ("0" + today.Minute.ToString()) : today.Minute.ToString());

                        //Set current time +2 hrs as next Action Date
                        resultJson.enEDMonthNextActioned = nextActionDate.Month;
                        resultJson.enEDDayNextActioned = nextActionDate.Day;
                        resultJson.enEDYearNextActioned = nextActionDate.Year;
                        resultJson.enEDNextTimeActioned = (nextActionDate.Hour.ToString().Length == 1 ? ("0" + nextActionDate.Hour.ToString()) : nextActionDate.Hour.ToString()) + (":") + (nextActionDate.Minute.ToString().Length == 1 ? ("0" + nextActionDate.Minute.ToString()) : nextActionDate.Minute.ToString());
                    }
                    else
                    {
                        if (enquiry.enEDDateLastActioned.HasValue)
                        {
                            var lastActionDate = enquiry.enEDDateLastActioned.Value;
                            resultJson.enEDMonthLastActioned = lastActionDate.Month;
                            resultJson.enEDDayLastActioned = lastActionDate.Day;
                            resultJson.enEDYearLastActioned = lastActionDate.Year;
                            resultJson.enEDLastTimeActioned = (lastActionDate.Hour.ToString().Length == 1 ? ("0" + lastActionDate.Hour.ToString()) : lastActionDate.Hour.ToString()) + (":") + (lastActionDate.Minute.ToString().Length == 1 ? ("0" + lastActionDate.Minute.ToString()) : lastActionDate.Minute.ToString());
                        }
                        if (enquiry.enEDDateNextAction.HasValue)
                        {
                            var nextActionDateValue = enquiry.enEDDateNextAction.Value;
                            resultJson.enEDMonthNextActioned = nextActionDateValue.Month;
                            resultJson.enEDDayNextActioned = nextActionDateValue.Day;
                            resultJson.enEDYearNextActioned = nextActionDateValue.Year;
                            resultJson.enEDNextTimeActioned = (nextActionDateValue.Hour.ToString().Length == 1 ? ("0" + nextActionDateValue.Hour.ToString()) : nextActionDateValue.Hour.ToString()) + (":") + (nextActionDateValue.Minute.ToString().Length == 1 ? ("0" + nextActionDateValue.Minute.ToString()) : nextActionDateValue.Minute.ToString());
                        }
                    }

                    // Each blank UTC offset field is filled independently from
                    // Utilities.GetUTCDifference. Fields that already hold a value are kept.
                    if (string.IsNullOrWhiteSpace(resultJson.enEDUTCLastActioned))
                    {
                        resultJson.enEDUTCLastActioned = Utilities.GetUTCDifference();
                    }

                    if (string.IsNullOrWhiteSpace(resultJson.enEDUTCNextActioned))
                    {
                        resultJson.enEDUTCNextActioned = Utilities.GetUTCDifference();
                    }

                    if (string.IsNullOrWhiteSpace(resultJson.enEDUTCDateAdded))
                    {
                        resultJson.enEDUTCDateAdded = Utilities.GetUTCDifference();
                    }

                    // An unknown source code gives a null description through the null-conditional
                    // operator instead of throwing.
                    resultJson.enEDSouceCodeName = entities.Sources.Find(enquiry.enEDSourceCode)?.soDescription;

                    return Json(resultJson);
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This is reached only after an exception was logged, because the success path returns
            // from inside the using block.
            return Json(new { Result = "failed" });
        }

        /// <summary>
        /// Returns {email} for the contact of the posted emailType on the enquiry's first property.
        /// The email is null when there is no property, no contacts or no contact of that type.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult GetSupplierEmailByType()
        {
            string type = Request.Form["emailType"];
            string enCode = Request.Form["enCode"];

            using (velbeVoEntities velbeVo = new velbeVoLazyDisabledEntities())
            {
                // EF passes enCode as the {0} parameter of the raw SQL rather than splicing it
                // into the text.
                var properties = velbeVo.Properties.SqlQuery("SELECT DISTINCT * FROM Properties  WHERE prEnCode = {0} ", enCode).AsQueryable();

                foreach (var property in properties)
                {
                    try
                    {
                        // Contacts for each property come from the remote properties endpoint, not
                        // from the database. The response body is read as text, trimmed and
                        // deserialised into a PropertyJsonEntity.
                        var result = new StreamReader(WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + property.prPropertyCode.ToString()).GetResponse().GetResponseStream()).ReadToEnd().Trim();
                        PropertyJsonEntity requiredProrert = JsonConvert.DeserializeObject<PropertyJsonEntity>(result);
                        property.Contacts = requiredProrert.Contacts;
                    }
                    catch (Exception ex)
                    {
                        // A failed call or bad JSON for one property is logged and the loop moves
                        // on, so the other properties still get their contacts.
                        LoggingManager.Error(ex);
                    }
                }

                // Only the first property row and the first contact whose Type equals the posted
                // type exactly are used.
                string email = properties.FirstOrDefault()?.Contacts?.FirstOrDefault(x => x.Type == type)?.Email;


                return Json(new
                {
                    email = email
                });
            }
        }


        /// <summary>
        /// Reports whether the supplier accepted the availability email for this enquiry's first
        /// property, and whether the posted number of hours has passed since it was sent. Both
        /// flags stay false when no property or verification row exists.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult CheckSupplierRespondedToEmail()
        {
            // A missing form value converts to 0 through Convert.ToInt32 of a null string, while
            // non-numeric text throws.
            int enCode = Convert.ToInt32(Request.Form["enCode"]);
            int hoursNeedToBeWait = Convert.ToInt32(Request.Form["hoursNeedToBeWait"]);
            bool avAcceptedAt = false;
            bool ishoursNeedToBeWaitCompleted = false;

            using (velbeVoEntities velbeVo = new velbeVoLazyDisabledEntities())
            {
                var property = velbeVo.Properties.FirstOrDefault(x => x.prEnCode == enCode);

                if (property != null)
                {
                    var emailApartmentVerification = velbeVo.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enCode && x.avPropertyId == property.prPropertyCode);

                    if (emailApartmentVerification != null)
                    {
                        // Any stored acceptance date counts as accepted, whatever its value.
                        if (emailApartmentVerification.avDateAccepted != null)
                        {
                            avAcceptedAt = true;
                        }
                        // For example, sent at 10:00 with hoursNeedToBeWait 24 gives true only
                        // after 10:00 on the next day. A wait of 0 is true as soon as the current
                        // time is past the sent time.
                        if (emailApartmentVerification != null && (DateTime.Now > emailApartmentVerification.avDateSent.Value.AddHours(hoursNeedToBeWait)))
                        {
                            ishoursNeedToBeWaitCompleted = true;
                        }
                    }
                }
            }
            return Json(new
            {
                avAcceptedAt = avAcceptedAt,
                ishoursNeedToBeWaitCompleted = ishoursNeedToBeWaitCompleted
            });
        }


        /// <summary>
        /// Hands the enquiry, its first property and any existing verification row to the
        /// AutomatedProcessOfEnquiriesService together with the template number. It replies
        /// "success" whether or not a property was found.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult SendCheckAvailabilityEmail()
        {
            string enCode = Request.Form["enCode"];
            string template = Request.Form["template"];

            using (velbeVoEntities velbeVo = new velbeVoLazyDisabledEntities())
            {
                // An unknown enCode gives a null enquiry, which throws at the property lookup
                // below because this action has no catch.
                Enquiry enquiry = velbeVo.Enquiries.Find(Convert.ToInt32(enCode));
                AutomatedProcessOfEnquiriesService apemailservice = new AutomatedProcessOfEnquiriesService();
                var property = velbeVo.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);
                if (property != null)
                {
                    LoggingManager.Debug("Property Id: " + property.prPropertyCode.ToString());

                    // The verification row may be null here, and it is passed on as it is.
                    var emailApartmentVerification = velbeVo.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);

                    LoggingManager.Debug("Checking for Check Availability Sent or not");

                    apemailservice.SendCheckAvailabilityEmailToLandlord(enquiry, emailApartmentVerification, property, Convert.ToInt32(template));

                }
            }

            return Json(new { Result = "success" });
        }

        /// <summary>
        /// Copies every posted form key onto the Enquiry property of the same name by reflection,
        /// then saves and re-indexes the enquiry. Keys that match no property, or values that don't
        /// convert, are logged and skipped one by one.
        /// </summary>
        [AllowAnonymous]
        [HttpPost()]
        public JsonResult UpdateEnquiry()
        {
            string[] fields = Request.Form.AllKeys;
            string enCode = Request.Form["enCode"];
            using (velbeVoEntities velbeVo = new velbeVoLazyDisabledEntities())
            {
                Enquiry enquiry = velbeVo.Enquiries.Find(Convert.ToInt32(enCode));
                foreach (var field in fields)
                {
                    try
                    {

                        object item = Request.Form[field];
                        // When the form value is null, the current property value is reused, so
                        // that field is written back unchanged.
                        var existingValue = item == null ? enquiry.GetType().GetProperty(field).GetValue(enquiry, null) : null;
                        item = item == null ? existingValue : item;

                        var prop = enquiry.GetType().GetProperty(field);
                        // The string is converted to the property's type, unwrapping Nullable. For
                        // example, "3" for an int? property becomes 3, while "" for an int?
                        // property throws and leaves that field as it was.
                        prop.SetValue(enquiry, Convert.ChangeType(item, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType), null);
                    }

                    catch (Exception ex)
                    {



                        // A key with no matching property, such as a control field, makes
                        // GetProperty return null. The resulting error is logged here rather than
                        // stopping the other fields.
                        LoggingManager.Error(ex);
                    }
                }
                // The update stamp is set after the loop, so a posted value for this field is
                // always replaced by the server's local time.
                enquiry.enEDLastUpdateDateTime = DateTime.Now;
                // Marking the whole entity Modified makes SaveChanges write every mapped column,
                // not only the fields changed above.
                velbeVo.Entry(enquiry).State = System.Data.Entity.EntityState.Modified;

                LoggingManager.Info("enquiry closed date after assigning close date" + enquiry.enECCloseDate.ToString() + "for enquiry"+enquiry.enCode);
                velbeVo.SaveChanges();
                LoggingManager.Info("enquiry closed date after saving close date" + enquiry.enECCloseDate.ToString() + "for enquiry" + enquiry.enCode);

                // Runs only after SaveChanges succeeds, so the index is rebuilt from the saved
                // enquiry.
                SolrService s = new SolrService();
                s.AddEnquiry(enquiry.enCode);
            }


            return Json(new { Result = "success" });
        }
        /// <summary>The form fields that the booking details mails leave out.</summary>
        private static bool IsCardNumberOrSecurityCode(string fieldName)
        {
            // The comparison ignores case, so "cardnumber" and "SECURITYCODE" are dropped as well.
            return string.Equals(fieldName, "CardNumber", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(fieldName, "SecurityCode", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Stores a notification as an EmailSends row addressed from the BookingNotification app
        /// settings, with the given subject and body and the current local time as seDateSent. Any
        /// error is logged and not rethrown, so FormSubmit carries on to store the form.
        /// </summary>
        public void SendBookingDetails(string details, string subject)
        {
            LoggingManager.Info("Entered into SendBookingDetails method");
            try
            {
                using (var entities = new velbeVoEntities())
                {
                    // To, CC and BCC are read from configuration on every call, and the display-to
                    // value is the same setting as the To address.
                    var message = new EmailSend()
                    {
                        seFrom = "velbevo@lettings.example",
                        seDisplayTo = ConfigurationManager.AppSettings["BookingNotificationTo"],
                        seTo = ConfigurationManager.AppSettings["BookingNotificationTo"],
                        seCC = ConfigurationManager.AppSettings["BookingNotificationCC"],
                        seBCC = ConfigurationManager.AppSettings["BookingNotificationBCC"],
                        seSubject = subject,
                        seBody = details,
                        seDateSent = DateTime.Now
                    };

                    entities.EmailSends.Add(message);
                    entities.SaveChanges();
                    LoggingManager.Info("Exiting from SendBookingDetails method");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in SendBookingDetails method with exception: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Builds one BookingConfirmation from the stored form rows and links it to an enquiry: a
        /// new one made by CreateNewEnquiry when VelbevoRef is blank or missing, otherwise the
        /// existing enquiry with that ref, updated through the awaited UpdateEnquiry overload.
        /// Returns the new enquiry ref, or 0 when an existing ref was used or an error was logged.
        /// </summary>
        private async Task<int> SaveBookingConfirmationDetailsAsync(List<BookingForm> bookingDetails)
        {
            LoggingManager.Info("Entered into SaveBookingConfirmationDetails Method");

            try
            {
                using (var velbeVoEntities = new velbeVoEntities())
                {
                    // enCode stays "" unless a VelbevoRef field appears, and that empty value is
                    // what selects the create-new-enquiry branch below.
                    var enCode = "";
                    var privateNotes = "";
                    int enqRef = 0;
                    BookingConfirmation bookingConfirmationDetails = new BookingConfirmation();
                    foreach (var data in bookingDetails)
                    {
                        try
                        {
                            if (string.Equals(data.FieldName, "VelbevoRef", StringComparison.InvariantCultureIgnoreCase))
                            {
                                enCode = data.FieldValue;
                                // enCode is assigned before this check, so a blank ref still leads
                                // to a new enquiry and leaves bk_Enqref to be set from that
                                // enquiry.
                                if (string.IsNullOrWhiteSpace(data.FieldValue))
                                {
                                    continue;
                                }
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                // A non-numeric ref throws here and the error is logged by the
                                // per-field catch. Because enCode is already set, the update
                                // branch is still taken. For example, "abc" finds no enquiry and
                                // is logged as not found.
                                bookingConfirmationDetails.bk_Enqref = int.Parse(data.FieldValue);
                            }
                            else if (string.Equals(data.FieldName, "BookerName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_Name = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "BookerEmail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_Email = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "BookerContactNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_ContactNumber = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "IsUKResidence", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                // Only "yes" in any case counts as true, so "Y", "No" or blank all
                                // give false.
                                var result = string.Equals(data.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase);
                                bookingConfirmationDetails.bk_GuestUKResidence = result;
                            }
                            else if (string.Equals(data.FieldName, "AdditionalOccupantsNames", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_GuestAdditionalOccupantNames = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "NumberOfGuests", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                // A blank guest count becomes 0. Non-numeric text throws, is
                                // logged, and leaves the default value.
                                if (!string.IsNullOrWhiteSpace(data.FieldValue))
                                {
                                    bookingConfirmationDetails.bk_GuestNumberOfGuests = int.Parse(data.FieldValue);
                                }
                                else
                                {
                                    bookingConfirmationDetails.bk_GuestNumberOfGuests = 0;
                                }
                            }
                            else if (string.Equals(data.FieldName, "GuestCompanyName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_GuestCompanyName = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "GuestContactNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_GuestContactNumber = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "FlightDetails", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_GuestFlightDetails = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "GuestNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_GuestNotes = data.FieldValue;

                            }
                            else if (string.Equals(data.FieldName, "AdditionalRequests", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_AdditionalRequests = data.FieldValue;

                            }
                            else if (string.Equals(data.FieldName, "InvoiceContactPerson", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_InvoiceContactPerson = data.FieldValue;

                            }
                            else if (string.Equals(data.FieldName, "InvoiceContactEmail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_InvoiceContactEmail = data.FieldValue;

                            }
                            else if (string.Equals(data.FieldName, "InvoiceAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_InvoiceAddress = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "InvoiceContactTelephone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_InvoiceContactNumber = data.FieldValue;
                            }
                            else if (string.Equals(data.FieldName, "InvoiceReferenceNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + data.FieldValue);
                                bookingConfirmationDetails.bk_InvoiceReferenceNumber = data.FieldValue;
                            }
                            else
                            {
                                // The Token value is masked only in this log line.
                                LoggingManager.Info(data.FieldName + " value in SaveBookingConfirmationDetails is " + (string.Equals(data.FieldName, "Token", StringComparison.InvariantCultureIgnoreCase) ? "***" : data.FieldValue));
                                // Every unrecognised field is appended as " name:value", so fields
                                // Foo=1 and Bar=2 give Text " Foo:1 Bar:2". Text is overwritten
                                // with the whole running string on each append.
                                privateNotes = privateNotes + " " + data.FieldName + ":" + data.FieldValue;
                                bookingConfirmationDetails.Text = privateNotes;
                            }

                        }
                        catch (Exception ex)
                        {
                            LoggingManager.Error("Error occurred while updating the Booking details: " + ex?.ToString());
                        }
                    }


                    // Runs once after all fields are read, so the choice depends only on whether
                    // any VelbevoRef with text was seen.
                    if (string.IsNullOrWhiteSpace(enCode))
                    {
                        LoggingManager.Info("VelbevoRef value is null");
                        LoggingManager.Info("Started creating new enquiry");
                        enqRef = CreateNewEnquiry(bookingDetails);
                        LoggingManager.Info("Finished executing CreateNewEnquiry method. New enquiry ref value is: " + enqRef.ToString());
                        bookingConfirmationDetails.bk_Enqref = enqRef;
                    }
                    else
                    {
                        LoggingManager.Info("VelbevoRef value is not null and is: " + enCode);

                        LoggingManager.Info("getting details of enquiry with VelbevoRef " + enCode);

                        // The stored numeric ref is compared as text against the posted value.
                        var enquiry = velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enCode);
                        if (enquiry != null)
                        {
                            LoggingManager.Info("Started updating the enquiry for enquiry reference: " + enquiry.enCode.ToString());
                            // The external update is awaited before the confirmation row is added.
                            // An exception here skips the save below and returns 0 from the outer
                            // catch.
                            await UpdateEnquiry(enquiry, ConfigurationManager.AppSettings["BtrakUrl"], ConfigurationManager.AppSettings["BtrakAccessToken"], bookingDetails);
                        }
                        else
                        {
                            LoggingManager.Info("Enquiry is not found with " + enCode);
                        }
                    }

                    // The confirmation is saved in both branches, including when the referenced
                    // enquiry was not found.
                    velbeVoEntities.BookingConfirmations.Add(bookingConfirmationDetails);
                    velbeVoEntities.SaveChanges();
                    // enqRef is only assigned in the new-enquiry branch, so this is 0 whenever an
                    // existing ref was used.
                    return enqRef;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in SaveBookingConfirmationDetails" + ex?.ToString());
                LoggingManager.Error(ex);
            }
            return 0;
        }

        /// <summary>
        /// Sets the private notes on the property that matches both the enquiry ref and the
        /// property code. Whenever enCode is given, it then re-indexes the enquiry, even if no
        /// property matched. Errors are logged and not rethrown.
        /// </summary>
        private void AddPrivateNotes(int? enCode, int? prEncode, string privateNotes)
        {
            LoggingManager.Info("entered into AddPrivateNotes");
            try
            {
                using (var supplierEntities = new velbeVoEntities())
                {
                    // Both keys must match. A null in either argument matches only rows whose
                    // column is also null.
                    var property = supplierEntities.Properties.FirstOrDefault(x => x.prEnCode == enCode && x.prPropertyCode == prEncode);
                    if (property != null)
                    {
                        property.prPrivateNotes = privateNotes;
                    }
                    // The save runs whether or not a property was found, and writes nothing when
                    // no property matched.
                    supplierEntities.SaveChanges();
                    if (enCode != null)
                    {
                        SolrService s = new SolrService();
                        s.AddEnquiry(enCode.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in AddPrivateNotes with exception" + ex?.ToString());
            }
        }
    }
}
