/*
 * Turns placeholder text from automation scripts into concrete values by testing the input against
 * a fixed sequence of literals and prefix or suffix patterns and returning at the first branch
 * that yields a value. Values come from the shared ScriptContext (current enquiry, property,
 * landlord chase audit, booking details), from database queries, from app settings and from an
 * HTTP booking lookup. The $Fivewin$ $IsExists$ branch stores BookingDetails in the context, and
 * the other $Fivewin$ branches only read it, so that lookup must run first. Failures are logged
 * and swallowed, and unmatched or failing text comes back unchanged.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.Models;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.WindowsService.Services;
using log4net;
using System.Configuration;
using System.IO;
using Newtonsoft.Json;
using velbeVo.Common;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    /// <summary>
    /// One instance works on one ScriptContext for its whole life. Nothing is cached between
    /// Resolve calls except what branches write into that context, such as BookingDetails.
    /// </summary>
    public class ResolutionService
    {
        /// <summary>
        /// Shared script state. Nothing here checks it or its members for null. A branch that
        /// dereferences a missing enquiry, property or chase audit throws, and the enclosing catch
        /// logs it, so the input text is returned instead.
        /// </summary>
        private readonly ScriptContext _scriptContext;

        /// <summary>
        /// Stores the context as given. A null context only shows up later, when a branch touches
        /// it; the resulting exception is then caught and logged.
        /// </summary>
        public ResolutionService(ScriptContext scriptContext)
        {
            _scriptContext = scriptContext;
        }

        /// <summary>
        /// Resolves the aliases / placeholders into actual values
        /// </summary>
        /// <param name="xmlNode">Node holding the attribute to be resolved</param>
        /// <param name="attributeName">Name of the attribute to be resolved</param>
        /// <returns>The resolved value</returns>
        public string Resolve(XmlNode xmlNode, string attributeName)
        {
            // Every method here fetches the same named log4net logger, ScriptsLog, on each call
            // rather than keeping it in a field.
            ILog log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Debug("getting attribute value - Attribute : " + attributeName);
                // Attributes is null for node kinds that carry no attributes, such as text nodes,
                // and that case skips straight to returning null.
                if (xmlNode.Attributes != null)
                {
                    // The indexer yields null when the node has no attribute of that name, so
                    // reading .Value throws. The catch below logs it as not found and this
                    // overload returns null, whereas Resolve(string) hands back its input.
                    var inputText = xmlNode.Attributes[attributeName].Value;

                    log.Debug("Attribute value: " + inputText);

                    // The string overload can itself return null from some branches, for example a
                    // missing booking status, so a null result here does not always mean the
                    // attribute was missing.
                    return Resolve(inputText);
                }
            }
            catch (Exception ex)
            {
                log.Error("Attribute Not found: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Resolves the aliases / placeholders into actual values
        /// </summary>
        /// <param name="inputText">Text to be resolved</param>
        /// <returns>The resolved value</returns>
        public string Resolve(string inputText)
        {
            // Branch order matters: exact literals come first, then DeptDays and $Source$, then
            // the category blocks in turn. A category block that matches but does not return lets
            // control fall into the later blocks with the same text.
            ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("entered into Resolution service method");

            // A null inputText passes the == tests but throws at the first StartsWith. That
            // exception, and any other that escapes the inner blocks, is logged at the end, and
            // the input (here null) is returned.
            try
            {
                log.Info("inputText in resolution service is: " + inputText);
                // Tooling
                if (inputText == "AutoUser") return "Auto User";

                if (inputText == "TODAY()") return DateTime.Today.ToString("MM-dd-yyyy");

                // Fixed codes are returned for these two words. The $closedStatusValue$ and
                // $ActionedStatusValue$ enquiry placeholders produce the same two values.
                if (inputText == "Action Required") return "70";

                if (inputText == "Closed") return "40";

                // The value returned is tomorrow's local date in day-first form (dd-MM-yyyy).
                if (inputText == "Tomorrow()")
                {
                    log.Info("Tomorrow's date: " + DateTime.Today.AddDays(1).ToString("MM-dd-yyyy"));
                    return DateTime.Today.AddDays(1).ToString("dd-MM-yyyy");
                }

                // Local time, day-first with a 24-hour clock, so an afternoon time shows as 14:05
                // rather than 2:05.
                if (inputText == "$CurrentDate$")
                    return DateTime.Now.ToString("dd-MM-yyyy HH:mm");

                // Resolved only when the context holds an email. Otherwise no later pattern
                // matches this text, so it comes back unchanged.
                if (inputText == "$Email$.$CameFrom$" && _scriptContext.CurrentEmail != null)
                    return _scriptContext.CurrentEmail.CameFrom;

                // Local time one hour ahead, in the same day-first 24-hour format as
                // $CurrentDate$. Crossing midnight moves the date forward as well.
                if (inputText == "$OneHourAfter$")
                    return DateTime.Now.AddHours(1).ToString("dd-MM-yyyy HH:mm");

                // DeptDaysCount
                if (inputText.StartsWith("DeptDays"))
                {
                    // The lazy quantifier stops at the first closing dollar, so "DeptDays$3$x$7$"
                    // takes "$3$" and ignores the rest.
                    Match m = Regex.Match(inputText, @"(\$.*?\$)");
                    if (m.Success)
                    {
                        var deptDaysValue = m.Groups[1].Value;
                        deptDaysValue = deptDaysValue.Replace("$", "");
                        return DateTime.Now.AddDays(-Convert.ToDouble(deptDaysValue)).ToString("dd-MM-yyyy");
                    }
                }
                // sourceId in the incoming mail
                if (inputText.StartsWith("$Source$",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    // Group 1 runs from the first dot to the end of the text. For
                    // "$Source$.$Portal$" it is ".$Portal$". Removing every dot and dollar and
                    // then trimming leaves "Portal", which SourceService maps to an id. Dots
                    // inside the name are stripped too, so "a.b" is looked up as "ab".
                    Match sourceMatch = Regex.Match(inputText, @"(\.(.*))");

                    if (sourceMatch.Success)
                    {
                        int? sourceID = SourceService.GetSourceId(sourceMatch.Groups[1].Value.Replace(".", "").Replace("$", "").Trim());

                        // A nullable int with no value prints as an empty string, so an unknown
                        // source gives "" rather than the input.
                        return sourceID.ToString();
                    }
                }
                // Fivewin variables
                if (IsFivewinVariable(inputText))
                {
                    log.Info("Entered into IsFivewinVariable in resolution service for inputtext: " + inputText);
                    try
                    {
                        // This reads CurrentEnquiry before the null tests in the conditions below.
                        // With no enquiry, the exception is caught at the end of this block, and
                        // the text continues into the later categories, which normally leave it
                        // unchanged.
                        log.Info("current enquiry in IsFivewin variable in resolution service for input text is: " + _scriptContext.CurrentEnquiry.enCode);
                        // Matching is by suffix, so any $Fivewin$ text ending in $IsExists$ lands
                        // here. The first suffix that matches wins.
                        if (inputText.EndsWith("$IsExists$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            try
                            {
                                log.Info("Entered into $IsExists$ with enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                log.Info("getting fivewin api details for velbeVoEnquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                        " with fivestar ref value " + _scriptContext.CurrentEnquiry.enECFiveStarRef);
                                // The request URL is built from the FivewinUrl app setting, the
                                // enquiry's enECFiveStarRef and the Token app setting.
                                var fivewinApiUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                                log.Info("Fivewin url: " + fivewinApiUrl);
                                WebRequest fivewinRequest = WebRequest.Create(fivewinApiUrl + "/FivewinApi/GetBookingDetails?fiveStarRef=" + _scriptContext.CurrentEnquiry.enECFiveStarRef + "&token=" + ConfigurationManager.AppSettings["Token"]);
                                // A WebProxy with no address makes the request go directly to the
                                // host instead of through the system default proxy.
                                fivewinRequest.Proxy = new WebProxy();
                                // The whole response body is read, trimmed and parsed as JSON into
                                // BookingDetails. A body holding JSON null yields null, which
                                // gives "False" below. A non-success HTTP status makes GetResponse
                                // throw a WebException, and malformed JSON makes the parser throw;
                                // both land in the catch below.
                                var bookingDetails = JsonConvert.DeserializeObject<BookingDetails>
                                    (new StreamReader(fivewinRequest.GetResponse().GetResponseStream()).ReadToEnd().Trim());
                                if (bookingDetails != null)
                                {
                                    log.Info("assigning the fivewin booking details to script variable for velbevo enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                    // Saved into the shared context, so later $Fivewin$
                                    // placeholders in the same script can read status, dates,
                                    // nights and property type without another request.
                                    _scriptContext.BookingDetails = bookingDetails;
                                    return "True";
                                }
                                else
                                {
                                    log.Info("Details are not available in fivewin database with velbevo enquiry ref: " + _scriptContext.CurrentEnquiry.enCode);
                                    return "False";
                                }
                            }
                            catch (Exception exIsExistsFivewin)
                            {
                                // A notification mail goes out only while enFivewinReminder is
                                // null. Once that field is set, failures are logged without
                                // mailing. No value is returned here: control falls through the
                                // remaining suffix tests, none of which match $IsExists$, and the
                                // text is eventually returned unchanged.
                                if (_scriptContext.CurrentEnquiry.enFivewinReminder == null)
                                {
                                    log.Info("Sending fivewin notification mail");
                                    ScriptEngineSendMail.SendFivewinNotificationMail(_scriptContext);
                                }
                                log.Error("error occurred in $IsExistsInFivewin$ with exception: " + exIsExistsFivewin);
                            }
                        }
                        // Returns BookingStatus as stored by $IsExists$. With no stored
                        // BookingDetails, the null-conditional gives null, and that null is
                        // returned rather than the input text.
                        if (inputText.EndsWith("$Status$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Checking the fivewin booking status for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivewin booking Id " + _scriptContext.BookingDetails?.BookingCode);
                            var bookingStatus = _scriptContext.BookingDetails?.BookingStatus;
                            log.Info("BookingStatus is: " + bookingStatus);
                            return bookingStatus;
                        }
                        // Whole days from today's date to the arrival date: an arrival three days
                        // ahead gives "3", and yesterday gives "-1". TimeSpan.Days truncates
                        // toward zero, so if ArrivalDate carries a time of day, 2 days 18 hours
                        // ahead still gives "2". With no arrival date nothing is returned here,
                        // and the later tests run.
                        if (inputText.EndsWith("$PreArrivalDays$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Entered into $PreArrivalDays$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var arrivalDate = _scriptContext.BookingDetails?.ArrivalDate;
                            log.Info("Arrival date for enquiry " + _scriptContext.CurrentEnquiry.enCode + " is " + arrivalDate);
                            if (arrivalDate != null)
                            {
                                var preArrDaysDiff = (arrivalDate.Value - DateTime.Now.Date).Days.ToString();
                                log.Info("preArrDaysDiff value is: " + preArrDaysDiff);
                                return preArrDaysDiff;
                            }
                        }
                        // The same difference with the sign reversed: an arrival four days ago
                        // gives "4", and an arrival tomorrow gives "-1".
                        if (inputText.EndsWith("$PostArrivalDays$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Entered into $PostArrivalDays$ for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                            var arrivalDate = _scriptContext.BookingDetails?.ArrivalDate;
                            log.Info("arrival date for enquiry " + _scriptContext.CurrentEnquiry.enCode + " is " + arrivalDate);
                            if (arrivalDate != null)
                            {
                                var postArrDays = (DateTime.Now.Date - arrivalDate.Value).Days.ToString();
                                log.Info("postArrDays value is: " + postArrDays);
                                return postArrDays;
                            }
                        }
                        // Days until departure, computed like $PreArrivalDays$. The same suffix
                        // appears in the enquiry block, which only sees $Enquiry$-prefixed text
                        // and returns a formatted date there instead of a count.
                        if (inputText.EndsWith("$PreDepartureDays$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Entered into $PreDepartureDays$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var departureDate = _scriptContext.BookingDetails?.DepartureDate;
                            log.Info("Departure date for enquiry " + _scriptContext.CurrentEnquiry.enCode + " is " + departureDate);
                            if (departureDate != null)
                            {
                                var preDeptDaysDiff = (departureDate.Value - DateTime.Now.Date).Days.ToString();
                                log.Info("preArrDaysDiff value is: " + preDeptDaysDiff);
                                return preDeptDaysDiff;
                            }
                        }
                        // Days since departure, negative while the departure is still ahead.
                        if (inputText.EndsWith("$PostDepartureDays$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Entered into $PostDepartureDays$ for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                            var departureDate = _scriptContext.BookingDetails?.DepartureDate;
                            log.Info("departure date for enquiry " + _scriptContext.CurrentEnquiry.enCode + " is " + departureDate);
                            if (departureDate != null)
                            {
                                var postDeptDays = (DateTime.Now.Date - departureDate.Value).Days.ToString();
                                log.Info("postDeptDays value is: " + postDeptDays);
                                return postDeptDays;
                            }
                        }
                        // Returns NumberOfNights from the stored booking as it is, or null when no
                        // booking details were stored.
                        if (inputText.EndsWith("$NightStay$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("Entered into $NightStay$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var nightsStay = _scriptContext.BookingDetails?.NumberOfNights;
                            log.Info("Nights stay for enquiry: " + _scriptContext.CurrentEnquiry.enCode
                                                + " with booking code value " + _scriptContext.BookingDetails?.BookingCode + " is " + nightsStay);
                            return nightsStay;
                        }
                        // These "sent" checks need stored BookingDetails; without them the
                        // condition is false and the text falls through unchanged. BookingCode is
                        // converted to an int to match GsnFivewinId: a null code becomes 0, and a
                        // non-numeric code throws and is caught at the end of this block. The
                        // first GuestServiceNotifications row for the enquiry and booking decides,
                        // and no row gives "False".
                        if (inputText.EndsWith("$IsPreArrivalSent$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into fivewin $IsPreArrivalSent$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails.BookingCode);
                            var entities = new velbeVoEntities();
                            var fivewinId = Convert.ToInt32(_scriptContext.BookingDetails.BookingCode);
                            log.Info("getting guest service details for preArrival");
                            var guestServiceDetails = entities.GuestServiceNotifications.FirstOrDefault(x =>
                                                                                                            x.GsnEnquiryId == _scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                            if (guestServiceDetails != null)
                            {
                                log.Info("fivewin notification record is available");
                                var preArrivalDateTime = guestServiceDetails.GsnPreArrSent;
                                log.Info("preArrival value is: " + preArrivalDateTime);
                                // Any stored pre-arrival timestamp counts as sent; only its
                                // presence is tested.
                                return preArrivalDateTime != null ? "True" : "False";
                            }
                            return "False";
                        }
                        // The same lookup as the pre-arrival check, reading GsnPostArrSent
                        // instead.
                        if (inputText.EndsWith("$IsPostArrivalSent$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into fivewin $IsPostArrivalSent$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails.BookingCode);
                            var entities = new velbeVoEntities();
                            var fivewinId = Convert.ToInt32(_scriptContext.BookingDetails.BookingCode);
                            log.Info("getting guest service details for post arrival");
                            var guestServiceDetails = entities.GuestServiceNotifications.FirstOrDefault(x =>
                                                                                                            x.GsnEnquiryId == _scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                            if (guestServiceDetails != null)
                            {
                                var postArrivalDateTime = guestServiceDetails.GsnPostArrSent;
                                return postArrivalDateTime != null ? "True" : "False";
                            }
                            return "False";
                        }
                        // Reads GsnPreDeptSent. This suffix differs from $IsPreDeparture1Sent$ by
                        // the "1" before "Sent", so neither test catches the other's text.
                        if (inputText.EndsWith("$IsPreDepartureSent$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into fivewin $IsPreDepartureSent$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails.BookingCode);
                            var entities = new velbeVoEntities();
                            var fivewinId = Convert.ToInt32(_scriptContext.BookingDetails.BookingCode);
                            log.Info("getting guest service details for predeparture");
                            var guestServiceDetails = entities.GuestServiceNotifications.FirstOrDefault(x =>
                                                                                x.GsnEnquiryId == _scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                            if (guestServiceDetails != null)
                            {
                                var preDepartureDateTime = guestServiceDetails.GsnPreDeptSent;
                                return preDepartureDateTime != null ? "True" : "False";
                            }
                            return "False";
                        }
                        // Reads the second pre-departure column, GsnPreDeptSent1, using the same
                        // row match on enquiry code and booking code.
                        if (inputText.EndsWith("$IsPreDeparture1Sent$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into fivewin $IsPreDeparture1Sent$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails.BookingCode);
                            var entities = new velbeVoEntities();
                            var fivewinId = Convert.ToInt32(_scriptContext.BookingDetails.BookingCode);
                            log.Info("getting guest service details for pre departure 1");
                            var guestServiceDetails = entities.GuestServiceNotifications.FirstOrDefault(x =>
                                                                                x.GsnEnquiryId == _scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                            if (guestServiceDetails != null)
                            {
                                var preDepartureDateTime = guestServiceDetails.GsnPreDeptSent1;
                                return preDepartureDateTime != null ? "True" : "False";
                            }
                            return "False";
                        }
                        // Reads GsnPostDeptSent using the same enquiry and booking-code match.
                        if (inputText.EndsWith("$IsPostDepartureSent$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into fivewin $IsPostDepartureSent$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails.BookingCode);
                            var entities = new velbeVoEntities();
                            var fivewinId = Convert.ToInt32(_scriptContext.BookingDetails.BookingCode);
                            log.Info("getting guest service details for post departure");
                            var guestServiceDetails = entities.GuestServiceNotifications.FirstOrDefault(x =>
                                                                                                            x.GsnEnquiryId == _scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                            if (guestServiceDetails != null)
                            {
                                var postDepartureDateTime = guestServiceDetails.GsnPostDeptSent;
                                return postDepartureDateTime != null ? "True" : "False";
                            }
                            return "False";
                        }
                        // Needs stored BookingDetails and returns its PropertyType, which may
                        // itself be null.
                        if (inputText.EndsWith("$PropertyType$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null && _scriptContext.BookingDetails != null)
                        {
                            log.Info("Entered into $PropertyType$ for enquiry " + _scriptContext.CurrentEnquiry.enCode +
                                                " with fivestar reference " + _scriptContext.BookingDetails?.BookingCode);
                            var propertyType = _scriptContext.BookingDetails?.PropertyType;
                            log.Info("$PropertyType$ is: " + propertyType);
                            return propertyType;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only logged. No value is returned, so the same text goes on to the
                        // enquiry, property, table, template, conditional and date tests below.
                        log.Error("Error occurred in IsFivewinVariable in resolution service with exception: " + ex);
                    }
                }
                // Enquiry variables
                if (IsEnquiryVariable(inputText))
                {
                    log.Info("entered into IsEnquiryVariable in ResolutionService for inputText: " + inputText);
                    try
                    {
                        // The same object as _scriptContext.CurrentEnquiry; branches below use
                        // either name.
                        var enquiry = _scriptContext.CurrentEnquiry;
                        // A null current enquiry throws here, before any suffix test. The catch
                        // logs it, and every enquiry placeholder then falls through unresolved.
                        log.Info("current enquiry value in ResolutionService is: " + _scriptContext.CurrentEnquiry.enCode);
                        // This test and the next two compare with the current culture, while most
                        // others use the invariant culture. All of them ignore case.
                        if (inputText.EndsWith("$enManualStatus$", StringComparison.CurrentCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enManualStatus;

                        if (inputText.EndsWith("$ManualStatus$", StringComparison.CurrentCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enManualStatus;

                        if (inputText.EndsWith("$enProgress$", StringComparison.CurrentCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enProgress;

                        // The result of ToString on the flag, so "True" or "False" when it holds a
                        // value.
                        if (inputText.EndsWith("$enEDIsAutomatedEnquiry$", StringComparison.InvariantCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enEDIsAutomatedEnquiry.ToString();

                        // Dead-reason phrases resolve only while the enquiry has no dead reason
                        // code. The phrase is matched exactly against drReason, and the first
                        // drCode is returned as text. If the enquiry already has a code, nothing
                        // returns here and no later enquiry test matches, so the phrase comes back
                        // unchanged unless the text also starts with $Table$.$DeadReasons$.
                        if (inputText.EndsWith("$Client did not respond$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.CurrentEnquiry.enECDeadReasonCode == null)
                            {
                                log.Info("deadreason code for enquiry ref " + _scriptContext.CurrentEnquiry?.enCode + " is " + _scriptContext.CurrentEnquiry?.enECDeadReasonCode);
                                return _scriptContext.VelbeVoEntities.DeadReasons.Where(x => x.drReason == "Client did not respond").Select(x => x.drCode).FirstOrDefault().ToString();
                            }
                        }
                        // The same rule for the second phrase, matched exactly against drReason.
                        if (inputText.EndsWith("$No reply after chasing$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.CurrentEnquiry.enECDeadReasonCode == null)
                            {
                                log.Info("deadreason code for enquiry ref " + _scriptContext.CurrentEnquiry?.enCode + " is " + _scriptContext.CurrentEnquiry?.enECDeadReasonCode);
                                return _scriptContext.VelbeVoEntities.DeadReasons.Where(x => x.drReason == "No reply after chasing").Select(x => x.drCode).FirstOrDefault().ToString();
                            }
                        }
                        // Returns the assigned user's code as stored; $AssigneeEmailAddress$
                        // further down turns that code into an address.
                        if (inputText.EndsWith("$Assignee$", StringComparison.InvariantCultureIgnoreCase))
                            return enquiry.enEDUserAssigned;

                        // Month-first date (MM-dd-yyyy) of enEDDateOfArrival. With no date it is
                        // only logged and the remaining tests run; none of them match, so the text
                        // is returned unchanged.
                        if (inputText.EndsWith("$ArrivalDate$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("$ArrivalDate$: " + enquiry.enEDDateOfArrival);
                            if (enquiry.enEDDateOfArrival != null)
                            {
                                return (enquiry.enEDDateOfArrival).Value.ToString("MM-dd-yyyy");
                            }
                            log.Debug("Arrival date for enquiry is null");
                        }

                        // Gives "True" or "False" depending on whether the context holds an
                        // EmailApartmentVerification record at all.
                        if (inputText.EndsWith("$IsCheckAvailabilityAlreadySent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (_scriptContext.EmailApartmentVerification != null).ToString();
                        }

                        // Whole minutes since the check-availability request was recorded.
                        // TotalMinutes is cast to int, which truncates, so 90.9 minutes gives
                        // "90". No recorded time gives an empty string. A null LandlordChaseAudit
                        // throws and is caught at the end of the enquiry block.
                        if (inputText.EndsWith("$TimeSinceWhenLandlordLastResponded$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_CheckAvailabilityDateSent != null)
                            {
                                var landLordLastResponseTime = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_CheckAvailabilityDateSent.Value).TotalMinutes;
                                log.Info("Time since landlord last responded in minutes is " + (int)landLordLastResponseTime + " for enquiry ref " + _scriptContext.CurrentEnquiry?.enCode);
                                return ((int)landLordLastResponseTime).ToString();
                            }
                            return string.Empty;
                        }

                        // The same minute count, measured from the enquiry's enEDDateLastActioned;
                        // an empty string when that is unset.
                        if (inputText.EndsWith("$TimeSinceLastActioned$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.CurrentEnquiry.enEDDateLastActioned != null)
                            {
                                var landLordLastActionedTime = (DateTime.Now - _scriptContext.CurrentEnquiry.enEDDateLastActioned.Value).TotalMinutes;
                                log.Info("Time since last actioned in minutes is " + (int)landLordLastActionedTime + " for enquiry ref " + _scriptContext.CurrentEnquiry?.enCode);
                                return ((int)landLordLastActionedTime).ToString();
                            }
                            return string.Empty;
                        }

                        // Fixed values, the same ones returned for the literal words "Closed" and
                        // "Action Required" at the top.
                        if (inputText.EndsWith("$closedStatusValue$", StringComparison.InvariantCultureIgnoreCase))
                            return "40";

                        if (inputText.EndsWith("$ActionedStatusValue$", StringComparison.InvariantCultureIgnoreCase))
                            return "70";

                        // Gives the stored landlord-updated flag as "True" or "False", and an
                        // unset flag also gives "False". A null Property in the context throws and
                        // is caught.
                        if (inputText.EndsWith("$CheckAvailabilityResponded$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prHasLandLordUpdated != null)
                            {
                                log.Info("check availability responded value is " + _scriptContext.Property.prHasLandLordUpdated.Value +
                                                        " for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                return _scriptContext.Property.prHasLandLordUpdated.Value.ToString();
                            }
                            return "False";
                        }

                        // Minutes since chase 1, truncated like the other time-since values. The
                        // leading dollar in each suffix keeps this one apart from
                        // "$CheckAvailabilityChase1Sent$", which needs a dollar right before
                        // "CheckAvailability".
                        if (inputText.EndsWith("$TimeSinceCheckAvailabilityChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase1 != null)
                            {

                                log.Info("TimeWhenCheckAvailabilityChase1Sent: " + _scriptContext.LandlordChaseAudit.lc_Chase1.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var CAChase1TotalMinutes = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_Chase1.Value).TotalMinutes;
                                log.Info("Total minutes: " + (int)CAChase1TotalMinutes + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)CAChase1TotalMinutes).ToString();
                            }
                            return string.Empty;
                        }
                        if (inputText.EndsWith("$TimeSinceCheckAvailabilityChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase1 != null)
                            {
                                var landLordChase1Time = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_Chase1.Value).TotalMinutes;
                                log.Info("Time since check availability chase1 sent is " + (int)landLordChase1Time + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)landLordChase1Time).ToString();
                            }
                            return string.Empty;
                        }

                        // The same count measured from lc_Chase2; an empty string when chase 2 has
                        // not been recorded.
                        if (inputText.EndsWith("$TimeSinceCheckAvailabilityChase2Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase2 != null)
                            {

                                log.Info("TimeWhenCheckAvailabilityChase2Sent: " + _scriptContext.LandlordChaseAudit.lc_Chase2.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var CAChase2TotalMinutes = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_Chase2.Value).TotalMinutes;
                                log.Info("Total minutes for CA chase2: " + (int)CAChase2TotalMinutes + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)CAChase2TotalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // Gives "True" only when lc_IsClientProposalSent compares equal to false;
                        // a true flag gives "False".
                        if (inputText.EndsWith("$EmailSentToResTeamWhenExclusiveClientGroup$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (_scriptContext.LandlordChaseAudit.lc_IsClientProposalSent == false).ToString();
                        }

                        // Presence test: "True" once lc_ResteamChaseLRNS holds a value.
                        if (inputText.EndsWith("$EmailSentToResTeamWhenLandlordResponseNotSatisfactory$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (_scriptContext.LandlordChaseAudit.lc_ResteamChaseLRNS != null).ToString();
                        }

                        // Presence of lc_ResteamChaseLNR. The non-exclusive variant below reads
                        // the same field, so both placeholders give the same answer for a given
                        // audit.
                        if (inputText.EndsWith("$EmailSentToResTeamWhenExclusiveClientGroupAndWhenLandlordNotResponded$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (_scriptContext.LandlordChaseAudit.lc_ResteamChaseLNR != null).ToString();
                        }

                        if (inputText.EndsWith("$EmailSentToResTeamWhenNotExclusiveClientGroupAndWhenLandlordNotResponded$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (_scriptContext.LandlordChaseAudit.lc_ResteamChaseLNR != null).ToString();
                        }

                        // Minutes since chase 3, or an empty string when it has not been recorded.
                        if (inputText.EndsWith("$TimeSinceCheckAvailabilityChase3Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase3 != null)
                            {

                                log.Info("TimeWhenCheckAvailabilityChase3Sent: " + _scriptContext.LandlordChaseAudit.lc_Chase3.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var CAChase3TotalMinutes = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_Chase3.Value).TotalMinutes;
                                log.Info("Total minutes for CA chase3: " + (int)CAChase3TotalMinutes + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)CAChase3TotalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // The three chase-sent flags only test whether the matching timestamp is
                        // set.
                        if (inputText.EndsWith("$CheckAvailabilityChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase1 != null)
                            {
                                log.Info("check availability chase1 has sent for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        if (inputText.EndsWith("$CheckAvailabilityChase2Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase2 != null)
                            {
                                log.Info("check availability chase2 sent for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        if (inputText.EndsWith("$CheckAvailabilityChase3Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_Chase3 != null)
                            {
                                log.Info("check availability chase3 sent for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // "True" once a client proposal send time is on the chase audit.
                        if (inputText.EndsWith("$IsGenerateProposalEmailSent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent != null)
                            {
                                log.Info("generate proposal mail sent for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // Any stored secure booking status, true or false, counts as responded
                        // here. IsPaymentDone, by contrast, needs the status to be true.
                        if (inputText.EndsWith("$ClientProposalResponded$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prSecureBookingStatus != null)
                            {
                                log.Info("client proposal responded for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // Presence of the first client proposal chase time.
                        if (inputText.EndsWith("$ClientProposalChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalChase1 != null)
                            {
                                log.Info("client proposal chase1 sent for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // Presence of the second client proposal chase time.
                        if (inputText.EndsWith("$ClientProposalChase2Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalChase2 != null)
                            {
                                log.Info("client proposal chase2 sent for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // Minutes since the client proposal was sent, truncated to a whole number;
                        // empty when it has not been sent.
                        if (inputText.EndsWith("$TimeSinceClientNotRespondedToGenerateProposalEmail$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent != null)
                            {

                                log.Info("TimeSinceClientNotRespondedToGenerateProposalEmail: " + _scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var clientGenerateProposalTotalMinutes = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent.Value).TotalMinutes;
                                log.Info("Total minutes for client not responded is: " + (int)clientGenerateProposalTotalMinutes + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)clientGenerateProposalTotalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // Measures minutes since lc_ClientProposalChase1 was stored, using the
                        // same truncation, or returns empty when it is unset.
                        if (inputText.EndsWith("$ClientProposalChase1RespondedTime$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalChase1 != null)
                            {

                                log.Info("ClientProposalChase1RespondedTime: " + _scriptContext.LandlordChaseAudit.lc_ClientProposalChase1.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var clientProposalChase1Time = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_ClientProposalChase1.Value).TotalMinutes;
                                log.Info("Total minutes for client proposal chase1 responded time is: " + (int)clientProposalChase1Time + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)clientProposalChase1Time).ToString();
                            }
                            return string.Empty;
                        }

                        // Unlike most suffixes here, this one includes the "$Enquiry$." part, so
                        // the text must end with the full qualified name.
                        if (inputText.EndsWith("$Enquiry$.$ClientProposalChase2RespondedTime$",
                        StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalChase2 != null)
                            {

                                log.Info("ClientProposalChase2RespondedTime: " + _scriptContext.LandlordChaseAudit.lc_ClientProposalChase2.Value.ToString());
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var clientProposalChase2Time = (DateTime.Now - _scriptContext.LandlordChaseAudit.lc_ClientProposalChase2.Value).TotalMinutes;
                                log.Info("Total minutes for client proposal chase2 sent is: " + (int)clientProposalChase2Time + " for enquiry ref " + _scriptContext.CurrentEnquiry.enCode);
                                return ((int)clientProposalChase2Time).ToString();
                            }
                            return string.Empty;
                        }

                        // The client email address from the enquiry.
                        if (inputText.EndsWith("$Enquiry$.$Client$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return enquiry.enCDEmailAddress;

                        // The same value as $enEDIsAutomatedEnquiry$ above, reached through the
                        // qualified name.
                        if (inputText.EndsWith("$Enquiry$.$IsAutomatedEnquiry$", StringComparison.InvariantCultureIgnoreCase))
                            return enquiry.enEDIsAutomatedEnquiry.ToString();

                        // Resolves to an empty string in every case.
                        if (inputText.EndsWith("$Enquiry$.$IsLandlordResponded$", StringComparison.InvariantCultureIgnoreCase))
                            return string.Empty;

                        // Queries the client tables through IsExclusiveClientGroup; lookup errors
                        // come back as "False".
                        if (inputText.EndsWith("$Enquiry$.$IsExclusiveClientGroup$", StringComparison.InvariantCultureIgnoreCase))
                            return IsExclusiveClientGroup(_scriptContext.CurrentEnquiry).ToString();

                        if (inputText.EndsWith("$Enquiry$.$IsLandlordResponseSatisfactory$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The commission text is stripped to digits and dots before comparing, so "10%"
                            // gives 10, which passes the "> 8" test, and "7.5%" gives 7.5. Text with no digits makes
                            // decimal.Parse throw, and the raw input is returned. The apartment type
                            // must also equal the one looked up for the enquiry.
                            if (_scriptContext.Property.prCommissionIncludedUpdated == true &&
                                decimal.Parse(Regex.Replace(_scriptContext.Property.prCommissionIncluded, "[^\\d.]", ""), System.Globalization.CultureInfo.InvariantCulture) > 8 &&
                                ApartmentTypeService.GetApartmentType(_scriptContext.CurrentEnquiry.enEDApartmentTypeCode) == _scriptContext.Property.prApartmentType)
                            {
                                return "True";
                            }
                            // This branch returns lower-case "false", unlike the capitalised
                            // "False" used elsewhere, which matters to any case-sensitive
                            // comparison by the caller.
                            return "false";
                        }

                        // "True" only when the property linked to the enquiry has a secure booking
                        // status of true.
                        if (inputText.EndsWith("$Enquiry$.$IsPaymentDoneByClient$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return IsPaymentDone(_scriptContext.CurrentEnquiry).ToString();

                        // The elapsed-time component since the proposal was sent, in units chosen
                        // by the context's DifferenceType; the rules are in
                        // ChekDaysPastFromProposalSentDate.
                        if (inputText.EndsWith("$Enquiry$.$GenerateProposalDateSent$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return ChekDaysPastFromProposalSentDate(_scriptContext.CurrentEnquiry).ToString();

                        // All three check-availability suffixes call LandlordChases, so they yield
                        // the same number for a given state: time since the latest landlord step
                        // that has not yet been followed by a chase.
                        if (inputText.EndsWith("$Enquiry$.$CheckAvailabilityDateSent$",
                           StringComparison.InvariantCultureIgnoreCase))
                            return LandlordChases(_scriptContext.CurrentEnquiry).ToString();

                        if (inputText.EndsWith("$Enquiry$.$CheckAvailabilityChase1DateSent$",
                           StringComparison.InvariantCultureIgnoreCase))
                            return LandlordChases(_scriptContext.CurrentEnquiry).ToString();

                        if (inputText.EndsWith("$Enquiry$.$CheckAvailabilityChase2DateSent$",
                           StringComparison.InvariantCultureIgnoreCase))
                            return LandlordChases(_scriptContext.CurrentEnquiry).ToString();

                        // Both client chase suffixes call ClientChases and so return the same
                        // value for a given state.
                        if (inputText.EndsWith("$Enquiry$.$Chase1DateSent$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return ClientChases(_scriptContext.CurrentEnquiry).ToString();

                        if (inputText.EndsWith("$Enquiry$.$Chase2DateSent$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return ClientChases(_scriptContext.CurrentEnquiry).ToString();

                        if (inputText.EndsWith("$Enquiry$.$Client$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enCDEmailAddress;

                        if (inputText.EndsWith("$Enquiry$.$Client$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return _scriptContext.CurrentEnquiry.enCDEmailAddress;

                        // Any enquiry-category text ending in "True", in any casing, resolves to
                        // "True".
                        if (inputText.EndsWith("True",
                            StringComparison.InvariantCultureIgnoreCase))
                            return "True";

                        // Looks up the assigned user's email in a new entity context; no matching
                        // usCode gives null.
                        if (inputText.EndsWith("$AssigneeEmailAddress$",
                            StringComparison.InvariantCultureIgnoreCase))

                            return new velbeVoEntities().Users.Where(x => x.usCode == enquiry.enEDUserAssigned).Select(x => x.usEmailAddress).FirstOrDefault();

                        if (inputText.EndsWith("$AssigneeEmailAddress$",
                            StringComparison.InvariantCultureIgnoreCase))
                            return new velbeVoEntities().Users.Where(x => x.usCode == enquiry.enEDUserAssigned).Select(x => x.usEmailAddress).FirstOrDefault();

                        // Presence of prProposalDateSent on the context's property, compared with
                        // the current culture and ignoring case.
                        if (inputText.EndsWith("$IsSecureCreditFormSent$", StringComparison.CurrentCultureIgnoreCase))
                        {
                            log.Info("checking whether secure propsal is sent or not for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                            if (_scriptContext.Property.prProposalDateSent != null)
                            {
                                log.Info("secure proposal sent for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            return "False";
                        }

                        // Presence of the first secure-form chase date on the property.
                        if (inputText.EndsWith("$IsSecureFormChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("checking whether secure form chase1 is sent or not for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                            if (_scriptContext.Property.prProposalChase1DateSent != null) return "True";
                            return "False";
                        }

                        // Presence of the second secure-form chase date on the property.
                        if (inputText.EndsWith("$IsSecureFormChase2Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prProposalChase2DateSent != null) return "True";
                            return "False";
                        }

                        if (inputText.EndsWith("$IsGenerateProposalEmailSent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent != null) return "True";
                            return "False";
                        }

                        // Minutes since prProposalDateSent, truncated; empty when it is unset.
                        if (inputText.EndsWith("$TimeSinceSecureCreditFormSent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prProposalDateSent != null)
                            {

                                log.Info("Time Since SecureCreditForm Sent: " + _scriptContext.Property.prProposalDateSent);
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var totalMinutes = (DateTime.Now - (_scriptContext.Property.prProposalDateSent).Value).TotalMinutes;
                                log.Info("Total minutes: " + ((int)totalMinutes).ToString());
                                return ((int)totalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // Minutes since the first secure-form chase, or empty when none is
                        // recorded.
                        if (inputText.EndsWith("$TimeSinceSecureFormChase1Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prProposalChase1DateSent != null)
                            {

                                log.Info("Time Since SecureCreditForm chase1 Sent: " + _scriptContext.Property.prProposalChase1DateSent);
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var totalMinutes = (DateTime.Now - (_scriptContext.Property.prProposalChase1DateSent).Value).TotalMinutes;
                                log.Info("Total minutes: " + ((int)totalMinutes).ToString());
                                return ((int)totalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // Minutes since the second secure-form chase, or empty when none is
                        // recorded.
                        if (inputText.EndsWith("$TimeSinceSecureFormChase2Sent$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property.prProposalChase2DateSent != null)
                            {

                                log.Info("Time Since SecureCreditForm chase2 Sent: " + _scriptContext.Property.prProposalChase2DateSent);
                                log.Info("DateTime.Now: " + DateTime.Now.ToString());
                                var totalMinutes = (DateTime.Now - (_scriptContext.Property.prProposalChase2DateSent).Value).TotalMinutes;
                                log.Info("Total minutes: " + ((int)totalMinutes).ToString());
                                return ((int)totalMinutes).ToString();
                            }
                            return string.Empty;
                        }

                        // Guest email with a fallback: a null, empty or whitespace
                        // enED1EmailAddress makes it return enTREmailAddress instead, which may
                        // itself be empty.
                        if (inputText.EndsWith("$Enquiry$.$GuestMail$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("resolving $GuestMail$");
                            if (_scriptContext.CurrentEnquiry != null)
                            {
                                log.Info("getting Guest mail value for enquiry: " + _scriptContext.CurrentEnquiry?.enCode);
                                var guestMailAddress = _scriptContext.CurrentEnquiry.enED1EmailAddress;
                                if (!string.IsNullOrWhiteSpace(guestMailAddress))
                                {
                                    log.Info("guest email value is " + guestMailAddress + " for enquiry " + _scriptContext.CurrentEnquiry.enCode);
                                    return guestMailAddress;
                                }
                                else
                                {
                                    log.Info("guest email value is null for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                    var travellerMailAddress = _scriptContext.CurrentEnquiry.enTREmailAddress;
                                    log.Info("Returning traveller mail address " + travellerMailAddress + " for enquiry " + _scriptContext.CurrentEnquiry.enCode + " as guest mail is null");
                                    return travellerMailAddress;
                                }
                            }
                        }

                        // The primary contact flags are tried in the order client, traveller,
                        // guest, and the first equal to 1 decides whose email is returned. If
                        // several are 1, the client wins. If none is, null is returned rather than
                        // the input text.
                        if (inputText.EndsWith("$PrimaryContact$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("Entered into resolving $PrimaryContact$");
                            if (_scriptContext.CurrentEnquiry != null)
                            {
                                log.Info("Getting $PrimaryContact$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                if (_scriptContext.CurrentEnquiry.enCDPrimaryContact == 1)
                                {
                                    log.Info("primary contact is client");
                                    log.Info("Client email address is: " + _scriptContext.CurrentEnquiry.enCDEmailAddress);
                                    return _scriptContext.CurrentEnquiry.enCDEmailAddress;
                                }
                                if (_scriptContext.CurrentEnquiry.enTRPrimaryContact == 1)
                                {
                                    log.Info("primary contact is traveller");
                                    log.Info("Traveller email address is: " + _scriptContext.CurrentEnquiry.enTREmailAddress);
                                    return _scriptContext.CurrentEnquiry.enTREmailAddress;
                                }
                                if (_scriptContext.CurrentEnquiry?.enED1PrimaryContact == 1)
                                {
                                    log.Info("primary contact is guest");
                                    log.Info("Guest email address is: " + _scriptContext.CurrentEnquiry.enED1EmailAddress);
                                    return _scriptContext.CurrentEnquiry.enED1EmailAddress;
                                }
                                log.Info("Primary contact field is null for enquiry ref: " + _scriptContext.CurrentEnquiry.enCode);
                                return null;
                            }
                        }

                        // The night count from the enquiry, as text.
                        if (inputText.EndsWith("$NightsDuration$", StringComparison.InvariantCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting NightsDuration value for enquiry: " + _scriptContext.CurrentEnquiry.enCode + " with nights count as " + _scriptContext.CurrentEnquiry.enEDNights);
                            return _scriptContext.CurrentEnquiry.enEDNights.ToString();
                        }

                        // For $Enquiry$ text this returns the departure date formatted day-first,
                        // not a day count as the $Fivewin$ branch does. It returns null when no
                        // departure date is set.
                        if (inputText.EndsWith("$PreDepartureDays$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $PreDepartureDays$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var preDepartureDate = _scriptContext.CurrentEnquiry.enEDDepartureDate;
                            preDepartureDate?.ToString("dd-MM-yyyy");
                            return preDepartureDate?.ToString("dd-MM-yyyy");
                        }

                        // "True" when enPreDeptSent holds a value.
                        if (inputText.EndsWith("$PreDepartureMessageSent$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $PreDepartureMessageSent$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var preDeptSent = _scriptContext.CurrentEnquiry.enPreDeptSent;
                            if (preDeptSent != null)
                            {
                                log.Info("pre departure message has sent for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            log.Info("pre departure message hasn't sent for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            return "False";
                        }

                        // The same test on enPreDeptSent1. "$PreDepartureMessage1Sent$" does not
                        // end with "$PreDepartureMessageSent$", so the order of these two tests
                        // does not matter.
                        if (inputText.EndsWith("$PreDepartureMessage1Sent$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $PreDepartureMessage1Sent$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var preDeptSent = _scriptContext.CurrentEnquiry.enPreDeptSent1;
                            if (preDeptSent != null)
                            {
                                log.Info("pre departure message 1 has sent for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                                return "True";
                            }
                            log.Info("pre departure message hasn't sent for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            return "False";
                        }


                        // The guest-service switches come from the enquiry's client group. A group
                        // code of 0 gives "False" without a query. Otherwise the first
                        // ClientGroups row with that code is read, and only a flag equal to true
                        // gives "True"; a missing group or an unset flag gives "False".
                        if (inputText.EndsWith("$SendGuestServicePreArr$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $SendGuestServicePreArr$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var clientCode = _scriptContext.CurrentEnquiry.enCDClientGroup;
                            if (clientCode != 0)
                            {
                                log.Info("client code is: " + clientCode);
                                var preArrivalValue = _scriptContext.VelbeVoEntities.ClientGroups.FirstOrDefault(x => x.cgCode == clientCode)?.cgSendGSPreArr;
                                log.Info("pre arrival value for client code " + clientCode + " is " + preArrivalValue);
                                return preArrivalValue == true ? "True" : "False";

                            }
                            return "False";
                        }

                        // This guard compares with null instead of 0, so a code of 0 still runs
                        // the lookup, which gives "False" unless some group has code 0.
                        if (inputText.EndsWith("$SendGuestServicePostArr$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $SendGuestServicePostArr$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var clientCode = _scriptContext.CurrentEnquiry.enCDClientGroup;
                            if (clientCode != null)
                            {
                                log.Info("client code is: " + clientCode);
                                var postArrivalValue = _scriptContext.VelbeVoEntities.ClientGroups.FirstOrDefault(x => x.cgCode == clientCode)?.cgSendGSPostArr;
                                log.Info("post arrival value for client code " + clientCode + " is " + postArrivalValue);
                                return postArrivalValue == true ? "True" : "False";

                            }
                            return "False";
                        }

                        // Reads cgSendGSPreDep with the same zero-code guard.
                        if (inputText.EndsWith("$SendGuestServicePreDept$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $SendGuestServicePreDept$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var clientCode = _scriptContext.CurrentEnquiry.enCDClientGroup;
                            if (clientCode != 0)
                            {
                                log.Info("client code is: " + clientCode);
                                var preDepartureValue = _scriptContext.VelbeVoEntities.ClientGroups.FirstOrDefault(x => x.cgCode == clientCode)?.cgSendGSPreDep;
                                log.Info("post dept 1 value for client code " + clientCode + " is " + preDepartureValue);
                                return (preDepartureValue == true ? "True" : "False");

                            }
                            return "False";
                        }

                        // Reads cgSendGSPreDep1. The "$SendGuestServicePreDept$" test above does
                        // not match this text because of the trailing "1".
                        if (inputText.EndsWith("$SendGuestServicePreDept1$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $SendGuestServicePreDept1$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var clientCode = _scriptContext.CurrentEnquiry.enCDClientGroup;
                            if (clientCode != 0)
                            {
                                log.Info("client code is: " + clientCode);
                                var preDeparture1Value = _scriptContext.VelbeVoEntities.ClientGroups.FirstOrDefault(x => x.cgCode == clientCode)?.cgSendGSPreDep1;
                                log.Info("post dept 2 value for client code " + clientCode + " is " + preDeparture1Value);

                                return preDeparture1Value == true ? "True" : "False";

                            }
                            return "False";
                        }

                        // Reads cgSendGSPostDep with the same zero-code guard.
                        if (inputText.EndsWith("$SendGuestServicePostDept$", StringComparison.CurrentCultureIgnoreCase) && _scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("getting $SendGuestServicePostDept$ for enquiry: " + _scriptContext.CurrentEnquiry.enCode);
                            var clientCode = _scriptContext.CurrentEnquiry.enCDClientGroup;
                            if (clientCode != 0)
                            {
                                log.Info("client code is: " + clientCode);
                                var postDepartureValue = _scriptContext.VelbeVoEntities.ClientGroups.FirstOrDefault(x => x.cgCode == clientCode)?.cgSendGSPostDep;
                                log.Info("post departure value for client code " + clientCode + " is " + postDepartureValue);

                                return postDepartureValue == true ? "True" : "False";

                            }
                            return "False";
                        }
                    }
                    catch (Exception exIsEnquiryVariable)
                    {
                        // Logged only. The text then continues to the property, table, template,
                        // conditional and date tests.
                        log.Error("error occurred in IsEnquiryVariable with exception: " + exIsEnquiryVariable);
                    }
                }

                // Property variables
                if (IsPropertyVariable(inputText))
                {
                    try
                    {
                        log.Info("entered into IsPropertyVariable in resolution service with input text: " + inputText);
                        if (inputText.Equals("$Property$.$Landlord$", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (_scriptContext.Property != null)
                            {
                                log.Info("getting the value of $Property$.$Landlord$ for property id: " + _scriptContext.Property.ID +
                                    " with enquiry ref " + _scriptContext.Property.prEnCode);
                                // The property code is passed to PropertyTags, and its JSON is
                                // parsed into PropertyJsonEntity. The first contact typed exactly
                                // "Reservations" supplies the email. A null parse result or a null
                                // contact list throws and is caught below.
                                var landlordEmail = (JsonConvert.DeserializeObject<PropertyJsonEntity>
                                                    (PropertyTags.GetPropertyAddressDetails(_scriptContext.Property.prPropertyCode)).Contacts
                                                    .FirstOrDefault(x => x.Type == "Reservations"))?.Email;

                                // A missing or blank reservations email falls back to the
                                // landlordEmail app setting, which may itself be null.
                                if (string.IsNullOrWhiteSpace(landlordEmail))
                                {
                                    landlordEmail = ConfigurationManager.AppSettings["landlordEmail"];
                                }

                                log.Info("landlordemail is: " + landlordEmail);

                                return landlordEmail;
                            }

                            // No property in the context gives null, not the input text.
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("error occurred in IsPropertyVariable with exception: " + ex);
                    }
                }

                // The last dot-separated segment is taken verbatim as the dead reason text. For
                // "$Table$.$DeadReasons$.Client did not respond" the segment is "Client did not
                // respond". Dollar signs in the segment are kept, so a final "$X$" is looked up as
                // "$X$". A reason containing a dot would be cut at that dot.
                if (inputText.StartsWith("$Table$.$DeadReasons$", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        log.Info("checking deadreasons value in ResolutionService");
                        var lastValue = inputText.Split('.').LastOrDefault();
                        var deadReasonValue = _scriptContext.VelbeVoEntities.DeadReasons.Where(x => x.drReason == lastValue).Select(x => x.drCode).FirstOrDefault();
                        log.Info("deadreason value is: " + deadReasonValue);
                        return deadReasonValue.ToString();
                    }
                    catch (Exception ex)
                    {
                        log.Error("error occurrred in resolving deadreasons with exception: " + ex);
                    }
                }

                // Template
                if (IsTemplateVariable(inputText))
                {
                    try
                    {
                        log.Info("entered into IsTemplateVariable with input text: " + inputText);
                        // Most template names map to a fixed display name; $AssigneeEmailTemplate$
                        // and $Resteam$ share the same one.
                        if (string.Equals("$AssigneeEmailTemplate$", inputText))
                            return "ASSIGNEE EMAIL";

                        if (string.Equals("$Resteam$", inputText))
                            return "ASSIGNEE EMAIL";

                        if (string.Equals("$CheckAvailability$", inputText))
                            return "CHECK AVAILABILITY";

                        if (string.Equals("$GenerateProposal$", inputText))
                            return "GENERATE PROPOSAL";

                        if (string.Equals("$ResteamChase1Email(ExclusiveClientGroup)$", inputText))
                            return "RESTEAM CHASE1 EMAIL (EXCLUSIVE CLIENT GROUP)";

                        if (string.Equals("$ResteamChase1Email(LandlordResponse-NotSatisfactory)$", inputText))
                            return "RESTEAM CHASE1 EMAIL (Landlord Response - Not Satisfactory)";

                        if (string.Equals("$Resteam Chase1 Email (Payement Done)$", inputText))
                            return "RESTEAM CHASE1 EMAIL PAYEMENT DONE";

                        if (string.Equals("$ResteamChase1Email(PayementNotDone)$", inputText))
                            return "Resteam Chase1 Email (Payment Not Done)";

                        if (string.Equals("$Enquiry$.$GenerateProposalDateSent$", inputText))
                            return "RESTEAM CHASE1 EMAIL (EXCLUSIVE CLIENT GROUP)";

                        if (string.Equals("$AutomatedChase1EmailToLandlord$", inputText))
                            return "AUTOMATED CHASE1 EMAIL TO LANDLORD";

                        if (string.Equals("$ResteamChase1Email(LandlordNotResponded-ExclusiveClientGroup)$", inputText))
                            return "RESTEAM CHASE1 EMAIL (LANDLORD NOT RESPONDED - EXCLUSIVE CLIENT GROUP)";

                        if (string.Equals("$ResteamChase1Email(LandlordNotResponded-NotExclusiveClientGroup)$", inputText))
                            return "RESTEAM CHASE1 EMAIL (LANDLORD NOT RESPONDED - NOT EXCLUSIVE CLIENT GROUP)";

                        if (string.Equals("$AutomatedChase1EmailtoClient(LandlordNotResponsive)$", inputText))
                            return "AUTOMATED CHASE1 EMAIl TO CLIENT (LANDLORD NOT RESPONSIVE)";

                        if (string.Equals("$AutomatedChase1EmailToClient$", inputText))
                            return "AUTOMATED CHASE1 EMAIL TO CLIENT";

                        if (string.Equals("$AutomatedChase2EmailToClient$", inputText))
                            return "AUTOMATED CHASE2 EMAIL TO CLIENT";

                        if (string.Equals("$AutomatedChase2EmailToLandlord$", inputText))
                            return "AUTOMATED CHASE2 EMAIL TO LANDLORD";

                        if (string.Equals("$AutomaticEmailConfirmation(forScripts)$", inputText))
                            return "Automatic Email Confirmation (for Scripts)";

                        if (string.Equals("$Autoresponder For Weekend Received Emails$", inputText))
                            return "Autoresponder For Weekend Received Emails";

                        if (string.Equals("$ResteamEmail(PaymentDone)$", inputText))
                            return "Resteam Chase1 Email (Payment Done)";

                        if (string.Equals("$Blacklist$", inputText))
                            return "Blacklist emails";

                        if (string.Equals("$English$", inputText, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Each language placeholder resolves to the lcID of the row with the
                            // given culture code, looked up through a new entity context.
                            return new velbeVoEntities().LanguageCodes.Where(x => x.lcCode == "en-GB").Select(x => x.lcID).FirstOrDefault().ToString();
                        }

                        if (string.Equals("$Spanish$", inputText, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            return new velbeVoEntities().LanguageCodes.Where(x => x.lcCode == "es-ES").Select(x => x.lcID).FirstOrDefault().ToString();
                        }

                        if (string.Equals("$Portuguese$", inputText, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            return new velbeVoEntities().LanguageCodes.Where(x => x.lcCode == "pt-PT").Select(x => x.lcID).FirstOrDefault().ToString();
                        }

                        // $PROP_TAS-HQ$ resolves to its own name without the dollars.
                        if (string.Equals("$PROP_TAS-HQ$", inputText, System.StringComparison.InvariantCultureIgnoreCase))
                            return "PROP_TAS-HQ";
                    }
                    catch (Exception ex)
                    {
                        log.Error("error occurred in IsTemplateVariable with exception: " + ex);
                    }
                }

                // Conditional variable
                if (IsConditionalVariable(inputText))
                {
                    log.Info("entered into IsConditionalVariable with inputText: " + inputText);
                    try
                    {
                        if (string.Equals("Equals", inputText, StringComparison.InvariantCultureIgnoreCase))
                            return "==";
                        if (string.Equals("GreaterThan", inputText, StringComparison.InvariantCultureIgnoreCase))
                            return ">";
                        if (string.Equals("LessThan", inputText, StringComparison.InvariantCultureIgnoreCase))
                            return "<";
                    }
                    catch (Exception ex)
                    {
                        log.Error("error occurred in IsConditionalVariable with exception: " + ex);
                    }
                }

                // Date function
                if (IsDateFunction(inputText))
                {
                    log.Info("entered into IsDateFunction with inputText: " + inputText);
                    try
                    {
                        // Utilities.ConvertToDateFormat decides the format of today's date here.
                        if (string.Equals("today()", inputText, StringComparison.InvariantCultureIgnoreCase))
                            return Utilities.ConvertToDateFormat(DateTime.Today);

                        // "Day" always resolves to "1".
                        if (string.Equals("Day", inputText, StringComparison.InvariantCultureIgnoreCase))
                            return "1";

                        if (inputText.EndsWith("AM", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("Resolving time for scheduler...");
                            // A space is inserted before the last two characters and the text is
                            // cut at its first space. "9AM" becomes "9 AM" and then "9"; "9 AM"
                            // becomes "9  AM" and then "9". Text starting with a space has its
                            // first space at index 0, is not cut, and fails int.Parse.
                            var time = inputText.Insert(inputText.Length - 2, " ");
                            var endIndex = time.IndexOf(" ", StringComparison.Ordinal);
                            if (endIndex > 0)
                                time = time.Substring(0, endIndex);

                            // Only the hour part is used, so "9AM" resolves to "09:00" and "12AM"
                            // to "00:00". A value with minutes such as "930AM" is read as 930
                            // whole hours, taken modulo 12.
                            var res = TimeSpan.FromHours(int.Parse(time) % 12).ToString("hh':'mm");
                            log.Info("Resolved time = " + res);
                            return res;
                        }
                        if (inputText.EndsWith("PM", StringComparison.InvariantCultureIgnoreCase))
                        {
                            log.Info("Resolving time for scheduler...");
                            // The same hour extraction as the AM branch: "11PM" gives "11".
                            var time = inputText.Insert(inputText.Length - 2, " ");
                            var endIndex = time.IndexOf(" ", StringComparison.Ordinal);
                            if (endIndex > 0)
                                time = time.Substring(0, endIndex);

                            // PM adds 12 hours, so "3PM" resolves to "15:00". For "12PM", the hour
                            // is taken modulo 12 first, giving "12:00".
                            var res = TimeSpan.FromHours(int.Parse(time) % 12 + 12).ToString("hh':'mm");
                            log.Info("Resolved time = " + res);
                            return res;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("error occured in IsDateFunction with exception: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled by the inner blocks lands here, and the input is then
                // returned.
                log.Error("Error occurred in ResolutionService with exception: " + ex);
            }
            // Fallback for text that no branch resolved: the input itself, so unknown placeholders
            // pass through literally.
            return inputText;
        }

        #region Private Methods

        /// <summary>
        /// StartsWith without a comparison argument is case-sensitive and culture-sensitive. So
        /// "$property$.$Landlord$" is rejected here, even though the branch inside Resolve compares
        /// ignoring case.
        /// </summary>
        private bool IsPropertyVariable(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("IsPropertyVariable inputText is: " + inputText);
            log.Info("checking whether inputText starts with $Property$ or not");
            if (inputText.StartsWith("$Property$")) return true;
            return false;
        }

        /// <summary>
        /// Case-insensitive match of the three comparison words. string.Equals with a null argument
        /// returns false, so null gives false.
        /// </summary>
        private bool IsConditionalVariable(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("entered into IsConditionalVariable in ResolutionService with inputText: " + inputText);
            try
            {
                if (string.Equals("Equals", inputText, StringComparison.InvariantCultureIgnoreCase))
                {
                    log.Info("IsConditionalVariable is Equals");
                    return true;
                }
                if (string.Equals("GreaterThan", inputText, StringComparison.InvariantCultureIgnoreCase))
                {
                    log.Info("IsConditionalVariable is GreaterThan");
                    return true;
                }
                if (string.Equals("LessThan", inputText, StringComparison.InvariantCultureIgnoreCase))
                {
                    log.Info("IsConditionalVariable is LessThan");
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("error occurred in IsConditionalVariable with exception: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Membership test for template names, ignoring case. The list has to stay in step with the
        /// branches in Resolve: a name present in only one of the two places never resolves.
        /// </summary>
        private bool IsTemplateVariable(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("entered into IsTemplateVariable with inputText: " + inputText);
            try
            {
                if (string.Equals("$AssigneeEmailTemplate$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Resteam$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$CheckAvailability$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$GenerateProposal$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamChase1Email(ExclusiveClientGroup)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamChase1Email(LandlordResponse-NotSatisfactory)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Resteam Chase1 Email (Payement Done)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomatedChase1EmailToClient$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomatedChase2EmailToClient$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamChase1Email(PayementNotDone)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomatedChase1EmailToLandlord$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamChase1Email(LandlordNotResponded-ExclusiveClientGroup)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamChase1Email(LandlordNotResponded-NotExclusiveClientGroup)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomatedChase1EmailtoClient(LandlordNotResponsive)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomatedChase2EmailToLandlord$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$English$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Spanish$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Portuguese$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$AutomaticEmailConfirmation(forScripts)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Autoresponder For Weekend Received Emails$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$ResteamEmail(PaymentDone)$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$Blacklist$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (string.Equals("$PROP_TAS-HQ$", inputText, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            catch (Exception ex)
            {
                log.Error("error occurred in IsTemplateVariable method with exception: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Accepts "today()" and "Day" in any casing and any text ending in "AM" or "PM". The hour
        /// parse in Resolve, not this test, decides whether such text is really a time.
        /// </summary>
        private bool IsDateFunction(string inputText)
        {
            LogManager.GetLogger("ScriptsLog").Info("entered into IsDateFunction with inputText: " + inputText);

            if (string.Equals(inputText, "today()", StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (string.Equals("Day", inputText, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (inputText.EndsWith("AM", StringComparison.InvariantCultureIgnoreCase)
                || inputText.EndsWith("PM", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// True when the upper-cased text contains "HR" or "MIN" anywhere. Since "HRS" contains
        /// "HR" and "MINS" contains "MIN", the shorter substrings decide, so both "2 hrs" and
        /// "Chris" give true.
        /// </summary>
        private bool IsNumberFunction(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Info("entered into IsNumberFunction with inputText: " + inputText);
                if (inputText.ToUpper().Contains("HRS") || inputText.ToUpper().Contains("HR"))
                    return true;

                if (inputText.ToUpper().Contains("MINS") || inputText.ToUpper().Contains("MIN"))
                    return true;
            }
            catch (Exception ex)
            {
                log.Error("error occurred in IsNumberFunction with exception: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Either spelling of the prefix is matched ignoring case. Text ending with either
        /// dead-reason phrase is routed to the enquiry block whatever its prefix.
        /// </summary>
        private bool IsEnquiryVariable(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Info("entered into IsEnquiryVariable with inputText: " + inputText);
                if (inputText.StartsWith("$enquiry$", StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (inputText.StartsWith("$Enquiry$", StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (inputText.EndsWith("$Client did not respond$", StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (inputText.EndsWith("$No reply after chasing$", StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            catch (Exception ex)
            {
                log.Error("error occurred in IsEnquiryVariable method with exception: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive prefix test for $Fivewin$.
        /// </summary>
        private bool IsFivewinVariable(string inputText)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into IsFivewinVariable with input text: " + inputText);
            if (inputText.StartsWith("$Fivewin$", StringComparison.InvariantCultureIgnoreCase))
            {
                log.Info("input text is fivewin variable");
                return true;
            }
            return false;
        }

        /// <summary>
        /// A client matches when its first name, last name and email each contain the enquiry's
        /// value as a substring, so an enquiry value "ab" matches a stored "xaby", and an empty
        /// value matches any stored value. Only the first matching client is used. The result is
        /// true only if its clClientGroup names a group flagged exclusive. Errors, such as a null
        /// enquiry, give false.
        /// </summary>
        public bool IsExclusiveClientGroup(Enquiry enquiry)
        {
            bool result = false;
            ILog log = LogManager.GetLogger("ScriptsLog");

            try
            {
                log.Debug("Entered into Is Exclusive Client Group Method");

                // A velbeVoLazyDisabledEntities context is used through the velbeVoEntities type
                // and disposed when the block ends.
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    Client isExistedClient = entities.Clients.FirstOrDefault(x => x.clFirstName.Contains(enquiry.enCDFirstName) && x.clLastName.Contains(enquiry.enCDLastName) && x.clEmailAddress.Contains(enquiry.enCDEmailAddress));

                    if (isExistedClient != null)
                    {
                        log.Debug("Client Exists");

                        log.Debug("Checking for existing client group");

                        if (entities.ClientGroups.FirstOrDefault(x => x.cgCode == isExistedClient.clClientGroup && x.cgIsExclusiveClientGroup == true) != null)
                        {
                            result = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error occured while checking for exclusive client group : " + ex);
            }
            return result;
        }

        /// <summary>
        /// Finds the first property whose prEnCode equals the enquiry code. The result is true only
        /// when its prSecureBookingStatus is set and true. No property, or any exception, gives
        /// false.
        /// </summary>
        private bool IsPaymentDone(Enquiry enquiry)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            var result = false;
            try
            {
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    Property property = entities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);
                    if (property != null)
                    {
                        result = ((property.prSecureBookingStatus != null) && (bool)property.prSecureBookingStatus);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error occured while checking conditions for generate proposal: " + ex);
            }
            return result;
        }
        /// <summary>
        /// Follows the chain from property, to the apartment verification row for that enquiry and
        /// property code, to the landlord chase audit for that verification. A value is computed
        /// only when the property's availability is true and a proposal send time exists; otherwise
        /// the result is 0. TimeSpan.Hours and Minutes are components, not totals: 1 day 3 h 20 min
        /// elapsed gives 3 for "HRS" and 20 otherwise. A null DifferenceType throws, and the catch
        /// returns 0.
        /// </summary>
        private int ChekDaysPastFromProposalSentDate(Enquiry enquiry)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            var result = 0;
            try
            {
                log.Debug("Entered into Check Conditions For Generate Proposal Method");

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    Property property = entities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);

                    if (property != null)
                    {
                        var emailApartmentVerificationAudit = entities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);

                        var landlordChaseAudit = entities.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == emailApartmentVerificationAudit.ID);

                        if (landlordChaseAudit != null)
                        {
                            if (property.prAvailabilityStatus == true)
                            {
                                if (landlordChaseAudit.lc_ClientProposalDateSent != null)
                                {
                                    // Any DifferenceType containing "HRS" selects hours.
                                    // Everything else, including text containing "MINS", uses the
                                    // minutes component.
                                    if (_scriptContext.DifferenceType.ToUpper().Contains("HRS"))
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Hours;
                                    }

                                    else if (_scriptContext.DifferenceType.ToUpper().Contains("MINS"))
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Minutes;
                                    }

                                    else
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Minutes;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error occured while checking conditions for generate proposal: " + ex);
            }
            return result;
        }

        /// <summary>
        /// Variant that takes the unit as an argument, compared after upper-casing with exactly
        /// "DAYS", "HRS" or "MINS"; any other unit leaves 0. Days, Hours and Minutes are again
        /// TimeSpan components, so 2 days 5 h elapsed gives 2, 5 or 0 for the three units.
        /// </summary>
        private int ChekDaysPastFromProposalSentDate(Enquiry enquiry, string differenceType)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            var result = 0;
            try
            {
                log.Debug("Entered into Check Conditions For Generate Proposal Method");

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    Property property = entities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);

                    if (property != null)
                    {
                        var emailApartmentVerificationAudit = entities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);

                        var landlordChaseAudit = entities.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == emailApartmentVerificationAudit.ID);

                        if (landlordChaseAudit != null)
                        {
                            if (property.prAvailabilityStatus == true)
                            {
                                if (landlordChaseAudit.lc_ClientProposalDateSent != null)
                                {
                                    if (differenceType.ToUpper() == "DAYS")
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Days;
                                    }

                                    if (differenceType.ToUpper() == "HRS")
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Hours;
                                    }

                                    if (differenceType.ToUpper() == "MINS")
                                    {
                                        result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Minutes;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error occured while checking conditions for generate proposal: " + ex);
            }
            return result;
        }


        /// <summary>
        /// Works out the landlord chase stage through the same property, verification and chase
        /// audit chain, returning 0 when any link is missing. While chase 1 is unsent, it measures
        /// from the check-availability time. Once chase 1 is sent and chase 2 is not, the second
        /// block overwrites that with the time since chase 1. With both chases sent, the result
        /// stays 0. For example, 2 h 15 min since the request gives 15 for "Mins", not 135.
        /// </summary>
        private int LandlordChases(Enquiry enquiry)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            var result = 0;

            log.Debug("Entered into Check Conditions For Generate Proposal Method");

            // This method has no try/catch, so a null DifferenceType or a query failure propagates
            // to Resolve. There the enquiry-block catch logs it and lets the text fall through.
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                Property property = entities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);

                if (property != null)
                {
                    var emailApartmentVerificationAudit = entities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);

                    // A missing verification row skips the chase audit query, so the result stays
                    // 0.
                    var landlordChaseAudit = emailApartmentVerificationAudit == null ? null : entities.LandlordChaseAudits
                                                    .FirstOrDefault(x => x.lc_VerificationId == emailApartmentVerificationAudit.ID);

                    if (landlordChaseAudit != null)
                    {
                        if (landlordChaseAudit.lc_Chase1 == null)
                        {
                            if (landlordChaseAudit.lc_CheckAvailabilityDateSent != null)
                            {
                                // "HRS" anywhere in DifferenceType selects hours; the MINS branch
                                // and the fallback both give the minutes component.
                                if (_scriptContext.DifferenceType.ToUpper().Contains("HRS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_CheckAvailabilityDateSent).Hours;
                                }

                                else if (_scriptContext.DifferenceType.ToUpper().Contains("MINS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_CheckAvailabilityDateSent).Minutes;
                                }

                                else
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_CheckAvailabilityDateSent).Minutes;
                                }
                            }
                        }
                        // Runs after the block above. When chase 1 is set and chase 2 is not, this
                        // value replaces any earlier one.
                        if (landlordChaseAudit.lc_Chase2 == null)
                        {
                            if (landlordChaseAudit.lc_Chase1 != null)
                            {
                                if (_scriptContext.DifferenceType.ToUpper().Contains("HRS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_Chase1).Hours;
                                }
                                else if (_scriptContext.DifferenceType.ToUpper().Contains("MINS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_Chase1).Minutes;
                                }
                                else
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_Chase1).Minutes;
                                }
                            }
                        }
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same property, verification and chase audit chain as LandlordChases. It returns
        /// 0 when a link is missing or both client chases are recorded, and its exceptions
        /// propagate to the caller.
        /// </summary>
        private int ClientChases(Enquiry enquiry)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            var result = 0;

            log.Debug("Entered into Check Conditions For Generate Proposal Method");

            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                Property property = entities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);

                if (property != null)
                {
                    var emailApartmentVerificationAudit = entities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);

                    var landlordChaseAudit = emailApartmentVerificationAudit == null ? null : entities.LandlordChaseAudits
                                                    .FirstOrDefault(x => x.lc_VerificationId == emailApartmentVerificationAudit.ID);

                    if (landlordChaseAudit != null)
                    {
                        // This has the same shape as LandlordChases, using the client proposal
                        // send and chase times.
                        if (landlordChaseAudit.lc_ClientProposalChase1 == null)
                        {
                            if (landlordChaseAudit.lc_ClientProposalDateSent != null)
                            {
                                if (_scriptContext.DifferenceType.ToUpper().Contains("HRS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Hours;
                                }

                                else if (_scriptContext.DifferenceType.ToUpper().Contains("MINS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Minutes;
                                }

                                else
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalDateSent).Minutes;
                                }
                            }
                        }
                        // When client chase 1 is recorded and chase 2 is not, the time since chase
                        // 1 replaces the earlier result.
                        if (landlordChaseAudit.lc_ClientProposalChase2 == null)
                        {
                            if (landlordChaseAudit.lc_ClientProposalChase1 != null)
                            {
                                if (_scriptContext.DifferenceType.ToUpper().Contains("HRS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalChase1).Hours;
                                }
                                else if (_scriptContext.DifferenceType.ToUpper().Contains("MINS"))
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalChase1).Minutes;
                                }
                                else
                                {
                                    result = (DateTime.Now - (DateTime)landlordChaseAudit.lc_ClientProposalChase1).Minutes;
                                }
                            }
                        }
                    }

                }
            }
            return result;
        }
        #endregion
    }
}
