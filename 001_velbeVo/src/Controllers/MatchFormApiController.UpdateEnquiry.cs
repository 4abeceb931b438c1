/*
 * Applies a submitted booking form, given as a list of name and value pairs, to an existing
 * enquiry and then passes the result on to the systems that follow it. Control runs in stages.
 * First a copy of the payload is sent off. Next each pair is matched to a column or lookup in one
 * long branch chain. Then lookups that depend on other fields, such as cities and currencies, are
 * created, and derived values are set: primary contact, passenger total and closure state. The
 * enquiry is then saved through a fresh database context. After that, unmapped fields are upserted
 * as client variables, the search index is refreshed, tracking is recorded and a workflow endpoint
 * is called. Locals declared before the loop carry values from the loop to these later stages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {

        /// <summary>
        /// Copies a completed booking form onto an existing enquiry. Each entry is matched by
        /// FieldName, ignoring case. Lookup values (groups, countries, sources, time zones,
        /// apartment types, budget categories, dead reasons) are created when not found. Unmapped
        /// fields go into the notes and into client variable values. The method then saves,
        /// reindexes, records tracking and calls the workflow endpoint. A null enquiry makes the
        /// method do nothing beyond logging.
        /// </summary>
        public async Task UpdateEnquiry(Enquiry enquiry, string BtrakUrl, string BtrakAccessToken, List<BookingForm> bookingDetails)
        {
            // Every await in the method sits inside this try. The returned Task therefore
            // completes normally even when a step fails, so a caller cannot use the Task's state
            // to detect an error.
            try
            {
                // This is logged before the null check, so a call with a null enquiry leaves only
                // this entry and the context creation below.
                LoggingManager.Info("Entered into UpdateEnquiry method in MatchformApiController");
                // A new context is opened for this call and disposed when the block ends. The time
                // zone lookups, the final Find and SaveChanges all use it, so they share one unit
                // of work.
                using (var entities = new velbeVoEntities())
                {
                    // A null bookingDetails list is not checked here. The Where call below then
                    // throws ArgumentNullException, which the outer catch logs before any field is
                    // applied.
                    if (enquiry != null)
                    {
                        // Holds the status handed to the tracking step after saving. ManualStatus
                        // fills it, and the closing block replaces it with "Closed".
                        var trackingStatus = "";
                        var velbevoRef = "";
                        // Defaults used when the form has no LastActioned or NextAction. For
                        // example, running at 10:00 records 10:00 as last actioned and 12:00 as
                        // the next action.
                        DateTime? dateLastActioned = DateTime.Now;
                        DateTime? dateNextAction = DateTime.Now.AddHours(2.0);
                        // These five strings hold names that could not be resolved to a code
                        // inside the loop. They are created after the loop, once every country
                        // field has been read. An empty string means there is nothing to create.
                        var cityName = "";
                        var correctedCityName = "";
                        var currency = "";
                        var closureCityName = "";
                        var offeredCurrencyAmazon = "";
                        // 0 and null both mean "no lookup code". Every later check treats them the
                        // same way.
                        int? cityId = 0;
                        int? sourceId = 0;
                        // Keeps the last SpecificApartment value. The apartment loading and the
                        // single-value copy after the loop work from it.
                        var specificApartment = "";
                        // vmNotes collects text from two kinds of branch. Fields that also fill a
                        // column add "\nName : value", and catch-all fields add " Name : value,
                        // \n". For example, GlCostCentre "X1" followed by an unknown field Foo
                        // "bar" gives "\nGlCostCentre : X1 Foo : bar, \n".
                        var vmNotes = "";
                        // Starts false, so a form without IsTasEnquiry writes false to
                        // enSourceReadOnly whenever a source is resolved. That clears a read-only
                        // flag set by an earlier form.
                        var isTasEnquiry = false;
                        // The forwarded header wins over the socket address when present. It can
                        // hold a comma-separated chain, which is copied unchanged into the consent
                        // notes.
                        var ipAddress = Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"];
                        var propertyPrivateNotes = "";
                        var propertyId = 0;
                        // Collects fields with no column of their own. They are passed to
                        // UpsertClientVariableValues only after the save.
                        var enquiryNotesAdded = new List<BookingForm>();
                        

                        #region Logging Booking detail for Enquiry

                        // The payload, less the card number and security code, is sent before any
                        // mapping, so it is on record even if a field fails or the outer try aborts.
                        var bookingDetail = JsonConvert.SerializeObject(bookingDetails.Where(x => !IsCardNumberOrSecurityCode(x.FieldName)).ToList());
                        // The label joins the enquiry code with a UTC timestamp, and the "MMM"
                        // part follows the current culture's month names. The serialized payload
                        // is a JSON array of the remaining entries in form order.
                        this.SendBookingDetails(bookingDetail,
                            $"Booking details of UpdateEnquiry method for enquiry ref {enquiry.enCode} at {DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss")}");

                        #endregion Logging Booking detail for Enquiry

                        // Fields are applied in the order received. A field name that appears
                        // twice keeps the last value for plain columns. Note-style fields
                        // (EnquiryNotes, consent entries) are prepended each time, so the later
                        // one ends up on top.
                        foreach (BookingForm booking in bookingDetails)
                        {
                            // Each field has its own try, so one bad value only skips that field
                            // and the rest of the form is still applied. For example, "abc" in
                            // Guest1Age throws FormatException. Null FieldName values fall through
                            // every comparison to the catch-all branch.
                            try
                            {
                                // The reference is kept in a local and written to the log. No
                                // enquiry column is set from it here.
                                if (string.Equals(booking.FieldName, "VelbevoRef", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    velbevoRef = booking.FieldValue;
                                    LoggingManager.Info("VelbevoRef value in UpdateEnquiry is: " + velbevoRef);
                                }
                                else if (string.Equals(booking.FieldName, "ManualStatus", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    #region Look up entries

                                    // Most branches log the raw value before applying it. When a
                                    // conversion throws, the value that caused it is then in the
                                    // log just above the error from the per-field catch.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // If FieldValue is null, trackingStatus keeps that null after
                                    // the clean-up line throws. Unless a dead reason later sets
                                    // "Closed", that null is what reaches the tracking step.
                                    trackingStatus = booking.FieldValue;
                                    // Double quotes become spaces, then the value is trimmed. For
                                    // example, "\"Confirmed\"" becomes "Confirmed". An empty value
                                    // becomes "Booking Form Received". A null value makes Replace
                                    // throw, and the field is skipped.
                                    trackingStatus = (trackingStatus != "") ? trackingStatus.Replace('"', ' ').Trim() : "Booking Form Received";
                                    // From here enManualStatus and trackingStatus carry the same
                                    // cleaned text, and the closing block changes them together.
                                    enquiry.enManualStatus = trackingStatus;
                                    #endregion Look up entries
                                }
                                #region Enquiry Table entries

                                else if (string.Equals(booking.FieldName, "NumberOfAdults", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Adult and child counts are stored as text, so any value is
                                    // accepted here. They are parsed only when the passenger total
                                    // is derived after the loop.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDNoAdultPassengers = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "NumberOfChildren", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDNoChildren = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "GuestEmail", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // GuestEmail fills guest 1's email column. Guest 2 has its own
                                    // field, Guest2Email.
                                    enquiry.enED1EmailAddress = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "EstimatedArrivalTime", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The arrival time is kept as free text, and no time parsing
                                    // is attempted, unlike FlightDate.
                                    enquiry.enEDTimeOfArrival = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Plain text copies like this one write FieldValue as given.
                                    // An empty value blanks the column and a null value writes
                                    // null.
                                    enquiry.enCDClientName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DuplicateWarning", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enDuplicateWarning = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "CompanyName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDCompanyName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientGroup", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);

                                    // Lookup-or-create: a null or 0 code means no match. A new
                                    // group is added only for a non-blank name, so a blank name
                                    // leaves the code null or 0.
                                    enquiry.enCDClientGroup = ClientGroupService.GetClientGroupCode(booking.FieldValue);

                                    if (enquiry.enCDClientGroup == null || enquiry.enCDClientGroup == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            // With the null-conditional, a null result from
                                            // AddClientGroup leaves the group code null rather
                                            // than throwing.
                                            enquiry.enCDClientGroup = ClientGroupService.AddClientGroup(booking.FieldValue)?.cgCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "PrimaryContactAsClient", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Only "YES" in any case, or "1", sets the flag. Any other
                                    // value, including blank, sets 0 and clears an earlier flag.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || booking.FieldValue == "1")
                                    {
                                        enquiry.enCDPrimaryContact = 1;
                                    }
                                    else
                                    {
                                        // Writing 0 here, rather than keeping the old flag, lets a
                                        // later form pass the primary contact to the traveller or
                                        // guest 1.
                                        enquiry.enCDPrimaryContact = 0;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "PetsRequired", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Only YES or NO in any case changes the flag. Blank or other
                                    // text leaves the stored value as it was.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(booking.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        bool isPetsSelected = string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                        enquiry.enEDPetsRequired = isPetsSelected;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "PetsType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Pet type is stored on its own. A NO in PetsRequired does not
                                    // clear it.
                                    enquiry.enEDPetsType = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ParkingRequired", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Same YES/NO rule as PetsRequired: unrecognised text leaves
                                    // the parking flag unchanged.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(booking.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The local named isPetsSelected holds the parking answer
                                        // here and only feeds enEDParkingRequired.
                                        bool isPetsSelected = string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                        enquiry.enEDParkingRequired = isPetsSelected;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "IsAutomatedEnquiry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Same YES/NO rule: other values leave the automated flag
                                    // unchanged.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(booking.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        bool isAutomatedEnquiry = string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                        enquiry.enEDIsAutomatedEnquiry = isAutomatedEnquiry;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClientTitle", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDTitle = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientFirstName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDFirstName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientLastName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDLastName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientJobTitle", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDJobTitle = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientAddress1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The five address lines map one to one onto the client
                                    // address columns. None is combined with another or trimmed.
                                    enquiry.enCDAddress1 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientAddress2", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDAddress2 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientAddress3", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDAddress3 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientAddress4", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDAddress4 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientAddress5", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDAddress5 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientPostCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDPostCode = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // ClientEmailAddress, GuestEmail and TravellerEmailAddress
                                    // each fill their own column and never copy into one another.
                                    enquiry.enCDEmailAddress = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientSkype", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDSkype = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientTelephone", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The single telephone field fills only the first telephone
                                    // column.
                                    enquiry.enCDTelephone1 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientTimeZone", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var timeZone = booking.FieldValue;
                                    // A blank time zone clears the code. An unknown description is
                                    // added as a new time zone. The match is an exact comparison
                                    // on tzDescription, done by the database.
                                    if (!string.IsNullOrWhiteSpace(timeZone))
                                    {
                                        // The lookup runs against this method's own context. With
                                        // no match, FirstOrDefault yields null and ?.tzCode gives
                                        // null, which the next test treats like 0.
                                        enquiry.enCDTimeZone = entities.UserTimeZones.FirstOrDefault(x => x.tzDescription == timeZone)?.tzCode;

                                        if (enquiry.enCDTimeZone == null || enquiry.enCDTimeZone == 0)
                                        {
                                            // AddTimeZone's result becomes the code directly, with
                                            // no further null or 0 check.
                                            enquiry.enCDTimeZone = AddTimeZone(timeZone);
                                        }
                                    }
                                    else
                                    {
                                        // The country and group branches keep whatever their
                                        // lookup returned for a blank name. A blank time zone
                                        // instead sets the code to null.
                                        enquiry.enCDTimeZone = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClientCountry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Countries are matched by name, and a new one is created only
                                    // for a non-blank name.
                                    enquiry.enCDCountryCode = CountryService.GetCountryId(booking.FieldValue);

                                    if (enquiry.enCDCountryCode == null || enquiry.enCDCountryCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enCDCountryCode = CountryService.AddCountry(booking.FieldValue)?.coCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClientFaxNumber", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDFaxNo = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientTASAccountOwner", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDTASAccountOwner = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientGroupContact", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDGroupContact = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientGroupName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enCDGroupName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClientNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // ClientNotes replaces the client notes column outright.
                                    // EnquiryNotes further down prepends to the enquiry notes
                                    // instead.
                                    enquiry.enCDNotes = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerClientName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The traveller block mirrors the client block field for field
                                    // and writes the enTR columns.
                                    enquiry.enTRClientName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerCompanyName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRCompanyName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerGroup", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);

                                    // Same lookup-or-create rule as ClientGroup, applied to the
                                    // traveller group.
                                    enquiry.enTRClientGroup = ClientGroupService.GetClientGroupCode(booking.FieldValue);

                                    if (enquiry.enTRClientGroup == null || enquiry.enTRClientGroup == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enTRClientGroup = ClientGroupService.AddClientGroup(booking.FieldValue)?.cgCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "PrimaryContactAsTraveller", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The traveller flag follows the same YES or "1" rule.
                                    // Anything else writes 0.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || booking.FieldValue == "1")
                                    {
                                        enquiry.enTRPrimaryContact = 1;
                                    }
                                    else
                                    {
                                        enquiry.enTRPrimaryContact = 0;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "TravellerTitle", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRTitle = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerFirstName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRFirstName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerLastName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRLastName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerJobTitle", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRJobTitle = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerAddress1", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRAddress1 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerAddress2", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRAddress2 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerAddress3", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRAddress3 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerAddress4", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRAddress4 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerAddress5", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRAddress5 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerPostCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRPostCode = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTREmailAddress = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "DrateVexBudgetAmount", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The DrateVex fields are copied as text into the enSf
                                    // columns. DrateVexBudgetAmount stays a string, while
                                    // NightlyAmount is converted to an integer.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enSfBudgetAmount = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DrateVexAssigneeOfficeAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enSfAssigneeOfficeAddress = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DrateVexInvoiceAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enSfInvoiceAddress = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DrateVexInvoiceEmail", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enSfInvoiceEmail = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DrateVexOfficeAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enSfOfficeAddress = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "TravellerSkype", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRSkype = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "TravellerTelephone", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRTelephone1 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerTimeZone", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var timeZone = booking.FieldValue;
                                    // Same rule as ClientTimeZone: blank clears, unknown creates.
                                    if (!string.IsNullOrWhiteSpace(timeZone))
                                    {
                                        // This is the same query as the client time zone, written
                                        // as Where then FirstOrDefault, and it gives the same
                                        // result.
                                        enquiry.enTRTimeZone = entities.UserTimeZones.Where(x => x.tzDescription == timeZone).FirstOrDefault()?.tzCode;

                                        if (enquiry.enTRTimeZone == null || enquiry.enTRTimeZone == 0)
                                        {
                                            enquiry.enTRTimeZone = AddTimeZone(timeZone);
                                        }
                                    }
                                    else
                                    {
                                        enquiry.enTRTimeZone = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "TravellerCountry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The raw lookup result is stored without turning 0 into null,
                                    // so a blank name keeps whatever GetCountryId returned.
                                    enquiry.enTRCountryCode = CountryService.GetCountryId(booking.FieldValue);

                                    if (enquiry.enTRCountryCode == null || enquiry.enTRCountryCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enTRCountryCode = CountryService.AddCountry(booking.FieldValue)?.coCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "TravellerFaxNumber", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRFaxNo = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerTASAccountOwner", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRTASAccountOwner = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerGroupName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRGroupName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TravellerNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enTRNotes = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "EnquirySource", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The source code is held back and applied after the loop, so
                                    // a failed lookup never overwrites the stored source.
                                    sourceId = SourceService.GetSourceId(booking.FieldValue);
                                    if (sourceId == null || sourceId == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            sourceId = SourceService.AddSource(booking.FieldValue)?.soCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "AssignedUser", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The tracking record after the save reads the assigned user
                                    // from this column.
                                    enquiry.enEDUserAssigned = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "PreferredContact", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDPreferredContact = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "OrderReference", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDOrderRef = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "SpecialInterest", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDSpecialInterest = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryAddedDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDDateAdded = enquiry.enEDDateAdded;
                                    enquiry.enEDUTCDateAdded = enquiry.enEDUTCDateAdded;
                                }
                                else if (string.Equals(booking.FieldName, "LastActioned", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // A blank value keeps the default of now. Convert.ToDateTime
                                    // parses using the server culture, and an unparseable date
                                    // skips the field, keeping that default.
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        dateLastActioned = Convert.ToDateTime(booking.FieldValue);
                                        // This UTC column is set only after Convert.ToDateTime
                                        // succeeds, because a throw on the line above skips it. A
                                        // blank value leaves the stored UTC value as it was.
                                        enquiry.enEDUTCLastActioned = Utilities.GetUTCDifference();
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "NextAction", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Same parsing rule as LastActioned. A blank or unparseable
                                    // value keeps the default of now plus two hours.
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        dateNextAction = Convert.ToDateTime(booking.FieldValue);
                                        // Same order as LastActioned: the UTC next-action column
                                        // changes only when the date parsed.
                                        enquiry.enEDUTCNextActioned = Utilities.GetUTCDifference();
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "TripType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDTripType = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryApartmentType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var id = ApartmentTypeService.GetApartmentTypeCode(booking.FieldValue);
                                    // A 0 from the lookup is turned into null before the not-found
                                    // test, so a blank name leaves the column null.
                                    enquiry.enEDApartmentTypeCode = id == 0 ? null : id;
                                    if (enquiry.enEDApartmentTypeCode == null || enquiry.enEDApartmentTypeCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enEDApartmentTypeCode = ApartmentTypeService.AddApartmentType(booking.FieldValue)?.atCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "BudgetCategeory", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The field name is matched with the spelling shown, ignoring
                                    // case only. A form that sends another spelling lands in the
                                    // catch-all branch and in the notes.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var id = BudgetCategoryService.GetBudgetCategoryCode(booking.FieldValue);
                                    // A 0 from the lookup becomes null here, as it does for
                                    // apartment types, so a blank category stays null.
                                    enquiry.enEDBudgetCategoryCode = id == 0 ? null : id;

                                    if (enquiry.enEDBudgetCategoryCode == null || enquiry.enEDBudgetCategoryCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enEDBudgetCategoryCode = BudgetCategoryService.AddBudgetCategeory(booking.FieldValue)?.bcCode;
                                        }
                                    }
                                }

                                else if (string.Equals(booking.FieldName, "SpecificApartment", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    specificApartment = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "EnquiryCountry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The enquiry country is the parent passed when a new enquiry
                                    // city or corrected city is created after the loop.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var id = CountryService.GetCountryId(booking.FieldValue);
                                    enquiry.enEDCountryCode = id == 0 ? null : id;

                                    if (enquiry.enEDCountryCode == null || enquiry.enEDCountryCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enEDCountryCode = CountryService.AddCountry(booking.FieldValue)?.coCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryCity", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The raw city name is always stored. The code is left null
                                    // and creation is deferred when the name is unknown.
                                    enquiry.enEDCityName = booking.FieldValue;
                                    // Only the name is passed to GetCityId, not the country.
                                    var id = CityService.GetCityId(booking.FieldValue);
                                    enquiry.enEDCityCode = id == 0 ? null : id;
                                    if (enquiry.enEDCityCode == null || enquiry.enEDCityCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            cityName = booking.FieldValue;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryCorrectedCity", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The raw corrected name is stored first. It is replaced below
                                    // by the name from the city table for the looked-up id.
                                    enquiry.enEDCorrectedCity = booking.FieldValue;
                                    var id = CityService.GetCityId(booking.FieldValue);
                                    enquiry.enEDCorrectedCityCode = id == 0 ? null : id;

                                    if (enquiry.enEDCorrectedCityCode == null || enquiry.enEDCorrectedCityCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            correctedCityName = booking.FieldValue;
                                        }
                                    }

                                    if (enquiry.enEDCorrectedCityCode != null || enquiry.enEDCorrectedCityCode != 0)
                                    {
                                        enquiry.enEDCorrectedCity = CityService.GetCityName(id);
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ArrivalDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDDateOfArrival = enquiry.enEDDateOfArrival;
                                }
                                else if (string.Equals(booking.FieldName, "DepartureDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDDepartureDate = enquiry.enEDDepartureDate;
                                }
                                else if (string.Equals(booking.FieldName, "Nights", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDNights = enquiry.enEDNights;
                                }
                                else if (string.Equals(booking.FieldName, "MaximumDistance", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Maximum distance is stored as text, with no unit or number
                                    // check.
                                    enquiry.enEDMaxDistance = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "DesiredLocationInfo", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDDesiredLocationInfo = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryGroupName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enGroupName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "PrimaryContactAsGuest", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The guest 1 flag uses the same YES or "1" rule, and it feeds
                                    // the primary contact precedence after the loop.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || booking.FieldValue == "1")
                                    {
                                        enquiry.enED1PrimaryContact = 1;
                                    }
                                    else
                                    {
                                        enquiry.enED1PrimaryContact = 0;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "Guest1Title", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Guest 1's name parts build the contact name and salutation
                                    // when guest 1 is flagged and neither the client nor the
                                    // traveller is.
                                    enquiry.enED1Title = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest1FirstName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED1FirstName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest1LastName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED1LastName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest1Age", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Must be a whole number. "30.5" throws and keeps the
                                        // previous age, while blank clears it to null.
                                        enquiry.enED1Age = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enED1Age = null;
                                    }
                                }

                                else if (string.Equals(booking.FieldName, "Guest1RelationShip", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED1Relationship = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest2Title", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Guest 2 fields fill the enED2 columns. Guest 2 never takes
                                    // part in choosing the primary contact.
                                    enquiry.enED2Title = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest2FirstName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED2FirstName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest2LastName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED2LastName = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest2Age", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Same whole-number rule as Guest1Age: blank clears to
                                        // null, and text skips the field.
                                        enquiry.enED2Age = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enED2Age = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "Guest2RelationShip", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED2Relationship = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "Guest2Email", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enED2EmailAddress = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "TotalPassengers", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enEDTotalPassengers = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ChildrenAges", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Children's ages are stored as free text, apart from the
                                    // numeric children count.
                                    enquiry.enEDChildrensAges = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "DoubleBedroom", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Bedroom counts must be whole numbers. Blank clears to
                                        // null, and text skips the field.
                                        enquiry.enEDDoubleBedroom = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enEDDoubleBedroom = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "NightlyAmount", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // NightlyAmount is stored as an integer budget. "99.50"
                                        // throws and leaves the earlier amount.
                                        enquiry.enEDBudgetAmount = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enEDBudgetAmount = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "BudgetCurrency", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // A blank currency leaves the stored one. An unknown code
                                        // is remembered here and created after the loop.
                                        enquiry.enEDBudgetCurrency = BudgetCategoryService.GetCurrencyId(booking.FieldValue);

                                        // Until the currency is created after the loop, the column
                                        // keeps the null or 0 that GetCurrencyId returned.
                                        if (enquiry.enEDBudgetCurrency == null || enquiry.enEDBudgetCurrency == 0)
                                        {
                                            if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                            {
                                                currency = booking.FieldValue;
                                            }
                                        }
                                    }
                                }

                                else if (string.Equals(booking.FieldName, "TwinBedroom", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Twin, single and extra bed counts follow the
                                        // DoubleBedroom rule: whole numbers only, and blank clears
                                        // to null.
                                        enquiry.enEDTwinBedroom = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enEDTwinBedroom = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "SingleBedroom", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        enquiry.enEDSingleBedroom = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enEDSingleBedroom = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ExtraBeds", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        enquiry.enEDExtraBeds = Convert.ToInt32(booking.FieldValue);
                                    }
                                    else
                                    {
                                        enquiry.enEDExtraBeds = null;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClosureHomeAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECHomeAddress = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ClosureCountry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var id = CountryService.GetCountryId(booking.FieldValue);
                                    // As with the enquiry country, a 0 lookup becomes null before
                                    // the not-found test.
                                    enquiry.enECCountryCode = id == 0 ? null : id;

                                    if (enquiry.enECCountryCode == null || enquiry.enECCountryCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enECCountryCode = CountryService.AddCountry(booking.FieldValue)?.coCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClosureCity", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    var id = CityService.GetCityId(booking.FieldValue);
                                    // A closure city not found is created after the loop, under
                                    // the closure country.
                                    enquiry.enECCityCode = id == 0 ? null : id;

                                    if (enquiry.enECCityCode == null || enquiry.enECCityCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            closureCityName = booking.FieldValue;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClosurePostCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECPoCode = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "FivestarReference", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECFiveStarRef = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "IsTasEnquiry", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // The field's presence alone marks the enquiry as TAS. Its
                                    // value is never read, so "NO" still sets true.
                                    isTasEnquiry = true;
                                }
                                else if (string.Equals(booking.FieldName, "ClosureReason", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // A non-zero dead reason code here triggers the closing step
                                    // after the loop.
                                    enquiry.enECDeadReasonCode = DeadReasonService.GetDeadReasonCode(booking.FieldValue);

                                    if (enquiry.enECDeadReasonCode == null || enquiry.enECDeadReasonCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                        {
                                            enquiry.enECDeadReasonCode = DeadReasonService.AddDeadReason(booking.FieldValue)?.drCode;
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryReOpen", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // "YES" or "1" reopens, and anything else writes 0.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || booking.FieldValue == "1")
                                    {
                                        enquiry.enECReOpen = 1;
                                    }
                                    else
                                    {
                                        enquiry.enECReOpen = 0;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "ClosureTelephone", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECTelephone1 = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ECIDNumber", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECIDNumber = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "ECIDType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECIDType = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "LowestOfferedRate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Offered rates are copied as text. They are not converted or
                                    // compared with each other.
                                    enquiry.enECLowestOfferedRate = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "HighestOfferedRate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECHighestOfferedRate = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "OfferedCurrency", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Same deferred creation as BudgetCurrency, held in
                                        // offeredCurrencyAmazon.
                                        enquiry.enECOfferedCurrency = BudgetCategoryService.GetCurrencyId(booking.FieldValue);

                                        if (enquiry.enECOfferedCurrency == null || enquiry.enECOfferedCurrency == 0)
                                        {
                                            if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                            {
                                                // Only the last unknown offered currency is kept.
                                                // Until then the column holds the lookup's null or
                                                // 0.
                                                offeredCurrencyAmazon = booking.FieldValue;
                                            }
                                        }
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "EmergencyContact", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECEmergencyContact = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "FlightNumber", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECFlightNo = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "FlightDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        // Parsed with the server culture. Blank clears to null,
                                        // and an unparseable date keeps the old one.
                                        enquiry.enECFlightDate = Convert.ToDateTime(booking.FieldValue);
                                    }
                                    else
                                    {
                                        // A blank flight date clears the column. A blank
                                        // LastActioned, by contrast, keeps the default.
                                        enquiry.enECFlightDate = null;
                                    }
                                }

                                else if (string.Equals(booking.FieldName, "ArrivalFrom", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECArrivingFrom = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TransferRequired", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // "YES" or "1" gives 1, and anything else gives 0.
                                    if (string.Equals(booking.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || booking.FieldValue == "1")
                                    {
                                        enquiry.enECTransferRequired = 1;
                                    }
                                    else
                                    {
                                        enquiry.enECTransferRequired = 0;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "TransferBookingInfo", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.enECTransferBookingInfo = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "BookingNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // BookingNotes replaces the closure booking notes column
                                    // rather than adding to it.
                                    enquiry.enECBookingNotes = booking.FieldValue;
                                }
                                // Set Enquiry Details
                                else if (string.Equals(booking.FieldName, "PropertyId", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // A blank PropertyId throws FormatException, which the
                                    // per-field catch swallows. propertyId then stays 0, and no
                                    // private notes are written.
                                    propertyId = Convert.ToInt32(booking.FieldValue);
                                }
                                else if (string.Equals(booking.FieldName, "PrivateNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    propertyPrivateNotes = booking.FieldValue;
                                }
                                else if (string.Equals(booking.FieldName, "TermsandConditionsIn", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The log line always says TRUE, whatever value the form sent.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: TRUE");
                                    enquiry.termsAndConditionsIn = true;
                                    // The consent record is prepended with a UTC time and the
                                    // request IP. The form value is ignored; presence alone sets
                                    // the flag.
                                    enquiry.enEnquiryNotes = "Terms and conditions are accepted on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + "UTC with IP: " + ipAddress + " from machform\n---------------------------------------\n" + enquiry.enEnquiryNotes;
                                }
                                else if (string.Equals(booking.FieldName, "GdprIn", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    enquiry.gdprIn = true;
                                    // Same as terms: presence sets gdprIn and prepends a
                                    // timestamped note with the IP.
                                    enquiry.enEnquiryNotes = "Privacy Policy is accepted on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + "UTC with IP: " + ipAddress + " from machform\n---------------------------------------\n" + enquiry.enEnquiryNotes;
                                }
                                else if (string.Equals(booking.FieldName, "SpecialRequestNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // This value is logged once on entry and, when non-blank,
                                    // again just before it is applied.
                                    LoggingManager.Info("SpecialRequestNotes field value: " + booking.FieldValue);
                                    if (!string.IsNullOrWhiteSpace(booking.FieldValue))
                                    {
                                        LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                        // Replaces the comments rather than appending, stamped
                                        // with the UTC time. A blank value keeps the earlier
                                        // comments.
                                        enquiry.enEDComments = DateTime.UtcNow.ToString("ddMMMyyyy HH:mm") + " UTC - " + booking.FieldValue;
                                    }
                                }
                                else if (string.Equals(booking.FieldName, "EnquiryNotes", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // Prepended with a UTC stamp even when the value is blank,
                                    // which adds an empty dated entry.
                                    enquiry.enEnquiryNotes = DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC - " + booking.FieldValue + "\n---------------------------------------\n" + enquiry.enEnquiryNotes;
                                }
                                else if (string.Equals(booking.FieldName, "CountyOrState", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // County or state is free text, not a lookup.
                                    enquiry.enEDState = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "TMCType", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // TMCType is written to the enEDRMC column.
                                    enquiry.enEDRMC = booking.FieldValue;
                                }

                                else if (string.Equals(booking.FieldName, "EmployeeId", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue);
                                    // EmployeeId fills enEmployeeID. EmployeeOrContractorId,
                                    // further down, fills a separate column.
                                    enquiry.enEmployeeID = booking.FieldValue;
                                }

                                #endregion Enquiry Table entries

                                else if (string.Equals(booking.FieldName, "LineManagersEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Unlike the catch-all branch, these echoed fields are not
                                    // added to enquiryNotesAdded, so they never reach
                                    // UpsertClientVariableValues.
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enLineManagersEmailAddress = booking.FieldValue;
                                    // These fields are stored in their own column and also echoed
                                    // into the notes block as "\nName : value".
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "GlCompanyCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enGlCompanyCode = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "GlLocationCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enGlLocationCode = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "GlCostCentre", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enGlCostCentre = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "EmployeeOrContractorId", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enEmployeeOrContractorId = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "SvpName", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enSvpName = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "TravelTrackingCode", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enTravelTrackingCode = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "Gender", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // Gender and DateOfBirth are stored as text. DateOfBirth is
                                    // not parsed as a date, unlike FlightDate.
                                    enquiry.enGender = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "DateOfBirth", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enDateOfBirth = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "FlightComments", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // Flight comments go into their own column and the notes,
                                    // apart from FlightNumber and FlightDate.
                                    enquiry.enFlightComments = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "CheckInBagRequired", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enCheckInBagRequired = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "AmazonBadgeColour", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enAmazonBadgeColour = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "DepartureAirport", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // Airport names are stored as text with no lookup, unlike the
                                    // country and city fields.
                                    enquiry.enDepartureAirport = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "ReturnAirport", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enReturnAirport = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "NumberOfRooms", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // NumberOfRooms is kept as a string, while the bedroom counts
                                    // are converted to integers.
                                    enquiry.enNumberOfRooms = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "Amenities", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enAmenities = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "IsUrgent", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // IsUrgent is stored as given, and no YES/NO mapping applies.
                                    enquiry.enIsUrgent = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "LineManagerAddress", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enLineManagerAddress = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }

                                else if (string.Equals(booking.FieldName, "AirportStationDepartureDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // These airport and station dates are stored as text without
                                    // parsing.
                                    enquiry.enAirportStationDepartureDate = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "AirportStationReturnDate", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enAirportStationReturnDate = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "VirtualPaymentRequiredApartment", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enVirtualPaymentRequiredApartment = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "RoomRequirement", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    enquiry.enRoomRequirement = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                else if (string.Equals(booking.FieldName, "SpecialRemarks", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info($"updating {booking.FieldName} with value {booking.FieldValue}");
                                    // SpecialRemarks fills its own column and the notes.
                                    // SpecialRequestNotes is a separate field that replaces the
                                    // comments.
                                    enquiry.enEDSpecialRemarks = booking.FieldValue;
                                    vmNotes += $"\n{booking.FieldName} : {booking.FieldValue}";
                                }
                                // this fields not required to save into Comments
                                else if (!string.Equals(booking.FieldName, "FormID", StringComparison.InvariantCultureIgnoreCase) &&
                                         !string.Equals(booking.FieldName, "EntryNumber", StringComparison.InvariantCultureIgnoreCase) &&
                                         !string.Equals(booking.FieldName, "DateCreated", StringComparison.InvariantCultureIgnoreCase) &&
                                         !string.Equals(booking.FieldName, "IpAddress", StringComparison.InvariantCultureIgnoreCase) &&
                                         !string.Equals(booking.FieldName, "Token", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    //Not required to e mapped in db. So we are mapping it to entity comments field.
                                    LoggingManager.Info("Updating " + booking.FieldName + " field value to: " + booking.FieldValue + " into comments");
                                    // Unmapped fields go into the notes as " Name : value, \n" and
                                    // are also kept for the client variable upsert after saving.
                                    vmNotes += " " + booking.FieldName + " : " + booking.FieldValue + ", \n";

                                    // The excluded names above (FormID, EntryNumber, DateCreated,
                                    // IpAddress and Token) reach neither the notes nor the client
                                    // variables. Every other unmatched name reaches both.
                                    BookingForm formEntry = new BookingForm();
                                    formEntry.FieldName = booking.FieldName;
                                    formEntry.FieldValue = booking.FieldValue;

                                    // A copy of the entry is added rather than the loop item
                                    // itself, so the list holds only name and value.
                                    enquiryNotesAdded.Add(formEntry);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The message carries the exception but not the field name. For
                                // most branches the Info line just before it names the field.
                                LoggingManager.Error("Error occurred while updating the entries: " + ex.ToString());
                            }
                        }

                        // All mapped and unmapped note lines go in as one block with a UTC time
                        // header. The block is prepended, so the newest form is at the top. For
                        // example: "-------------------05 Mar 2024 10:00:00 UTC
                        // -----------------\n" followed by the lines.
                        if (!string.IsNullOrWhiteSpace(vmNotes))
                        {
                            LoggingManager.Info("Updating enquiry notes field value to: " + vmNotes);
                            enquiry.enEnquiryNotes = "-------------------" + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC -----------------\n" + vmNotes + "\n---------------------------------------\n" + enquiry.enEnquiryNotes;
                        }

                        // To show Client or Traveller or Guest1 Information
                        if (enquiry.enCDPrimaryContact == 1)
                        {
                            // Primary contact precedence: client first, then traveller, then guest
                            // 1. The display name puts " / " before the last name. For example,
                            // title "Dr", first "A", last "B" gives "Dr A / B", and the salutation
                            // gives "Dr A B". Blank parts leave extra spaces in the name; only the
                            // salutation is trimmed.
                            enquiry.enPrimaryContactName = enquiry.enCDTitle + " " + enquiry.enCDFirstName + " / " + enquiry.enCDLastName;
                            enquiry.enPrimarySalutation = (enquiry.enCDTitle + " " + enquiry.enCDFirstName + " " + enquiry.enCDLastName).Trim();
                        }
                        else if (enquiry.enTRPrimaryContact == 1)
                        {
                            // The flags are read from the enquiry, not only from this form. A
                            // client flag of 1 saved by an earlier form still wins over a
                            // traveller flag sent now.
                            enquiry.enPrimaryContactName = enquiry.enTRTitle + " " + enquiry.enTRFirstName + " / " + enquiry.enTRLastName;
                            enquiry.enPrimarySalutation = (enquiry.enTRTitle + " " + enquiry.enTRFirstName + " " + enquiry.enTRLastName).Trim();
                        }
                        else if (enquiry.enED1PrimaryContact == 1)
                        {
                            enquiry.enPrimaryContactName = enquiry.enED1Title + " " + enquiry.enED1FirstName + " / " + enquiry.enED1LastName;
                            enquiry.enPrimarySalutation = (enquiry.enED1Title + " " + enquiry.enED1FirstName + " " + enquiry.enED1LastName).Trim();
                        }
                        else
                        {
                            // With no primary contact flagged, both display fields are cleared
                            // rather than left as they were.
                            enquiry.enPrimaryContactName = null;
                            enquiry.enPrimarySalutation = null;
                        }

                        // City creation waits until after the loop because AddCity needs
                        // enEDCountryCode, and EnquiryCountry may come later in the form than
                        // EnquiryCity. By now the country lookup or creation has run, whatever the
                        // field order.
                        if (!string.IsNullOrWhiteSpace(cityName))
                        {
                            // If no enquiry country was resolved in this form, the country passed
                            // is whatever enEDCountryCode already held.
                            enquiry.enEDCityCode = CityService.AddCity(enquiry.enEDCountryCode, cityName)?.ciCode;
                        }

                        // Same deferral as the enquiry city. The corrected city is created under
                        // the enquiry country, and its stored name is then read back from the city
                        // table rather than taken from the raw form text.
                        if (!string.IsNullOrWhiteSpace(correctedCityName))
                        {
                            cityId = CityService.AddCity(enquiry.enEDCountryCode, correctedCityName)?.ciCode;
                            enquiry.enEDCorrectedCityCode = CityService.AddCity(enquiry.enEDCountryCode, correctedCityName)?.ciCode;
                            enquiry.enEDCorrectedCity = CityService.GetCityName(cityId);
                        }

                        // An unknown budget currency is added only after the loop. If AddCurrency
                        // returns null, Convert.ToInt32 of a null value gives 0, so the column
                        // ends up 0 rather than null.
                        if (!string.IsNullOrWhiteSpace(currency))
                        {
                            enquiry.enEDBudgetCurrency = Convert.ToInt32(BudgetCategoryService.AddCurrency(currency)?.cu_Id);
                        }
                        // The closure city is created under the closure country, not the enquiry
                        // country. So ClosureCountry must be resolved first, which the loop
                        // guarantees whatever the field order.
                        if (!string.IsNullOrWhiteSpace(closureCityName))
                        {
                            // enECCountryCode may be null here when ClosureCountry was blank or
                            // absent, and it is passed as is.
                            enquiry.enECCityCode = CityService.AddCity(enquiry.enECCountryCode, closureCityName)?.ciCode;
                        }

                        // An unknown offered currency follows the same rule as the budget
                        // currency: it is created after the loop, and a null result is stored as
                        // 0.
                        if (!string.IsNullOrWhiteSpace(offeredCurrencyAmazon))
                        {
                            enquiry.enECOfferedCurrency = Convert.ToInt32(BudgetCategoryService.AddCurrency(offeredCurrencyAmazon)?.cu_Id);
                        }

                        #region Calculate Total Passengers

                        // Passenger total is only derived when the form left it blank and gave a
                        // child count. Adults alone never trigger it. For example 2 adults and 1
                        // child give "3", and 1 child with no adult count gives "1". A
                        // non-numeric count such as "two" leaves the total blank.
                        if (string.IsNullOrWhiteSpace(enquiry.enEDTotalPassengers) && int.TryParse(enquiry.enEDNoChildren, out int children))
                        {
                            if (!string.IsNullOrWhiteSpace(enquiry.enEDNoAdultPassengers))
                            {
                                if (int.TryParse(enquiry.enEDNoAdultPassengers, out int adults))
                                    enquiry.enEDTotalPassengers = (children + adults).ToString();
                            }
                            else
                            {
                                enquiry.enEDTotalPassengers = children.ToString();
                            }

                        }

                        #endregion Calculate Total Passengers

                        // The source and its read-only flag change only when EnquirySource
                        // resolved to a code. So IsTasEnquiry without a source has no effect.
                        if (sourceId != null && sourceId != 0)
                        {
                            enquiry.enSourceReadOnly = isTasEnquiry;
                            enquiry.enEDSourceCode = sourceId;
                        }

                        // When the form names a different apartment from the one already stored,
                        // the old one is removed before the new one is loaded. A form value equal
                        // to the stored one skips both steps.
                        if (!string.IsNullOrWhiteSpace(enquiry.enEDSpecificApartment) && !string.IsNullOrWhiteSpace(specificApartment) && enquiry.enEDSpecificApartment != specificApartment)
                        {
                            LoggingManager.Info("Checking the specific apartment");
                            // Both calls run before enEDSpecificApartment is updated further down.
                            // The enquiry still carries the previously stored apartment value
                            // while they run.
                            RemovePreviousSpecificApartmentFromEnquiry(enquiry, specificApartment);
                            LoadSpecificApartment(enquiry, specificApartment);
                        }
                        else if (!string.IsNullOrWhiteSpace(specificApartment))
                        {
                            // Reached when the enquiry had no stored apartment, or when the stored
                            // value equals the form value. In both cases only the load runs.
                            LoadSpecificApartment(enquiry, specificApartment);
                        }
                        // The value may be a comma-separated list, and every entry is loaded
                        // above. Only a single value is copied into enEDSpecificApartment. For
                        // example, "12" is stored, but "12,15" leaves the previous value in place.
                        if (!string.IsNullOrWhiteSpace(specificApartment) && specificApartment.Split(',').ToList().Count == 1)
                        {
                            enquiry.enEDSpecificApartment = specificApartment;
                        }
                        // Update the closure information when a dead reason is set
                        if (enquiry.enECDeadReasonCode != null && enquiry.enECDeadReasonCode != 0)
                        {
                            // A non-zero dead reason closes the enquiry. The manual status set
                            // from the form is overridden with "Closed", and the close dates are
                            // stamped with the current time.
                            LoggingManager.Info("Enquiry Closed Reason:" + enquiry.enECDeadReasonCode.ToString());
                            // The test reads the dead reason code from the enquiry, so a code kept
                            // from earlier is enough. An already closed enquiry is closed again on
                            // each later update, with fresh close dates, and "Closed" replaces any
                            // ManualStatus sent now.
                            enquiry.enECCloseDate = DateTime.Now;
                            enquiry.enECCloseDateUTC = Utilities.GetUTCDifference();
                            enquiry.enProgress = "40";
                            enquiry.enManualStatus = "Closed";
                            trackingStatus = "Closed";
                            LoggingManager.Info("Enquiry Closed Date:" + enquiry.enECCloseDate);
                        }

                        // Private notes are written only when the form supplied both a property id
                        // and non-blank notes. The text is stored against the property for this
                        // enquiry code, not on the enquiry row.
                        if (propertyId != 0 && !string.IsNullOrWhiteSpace(propertyPrivateNotes))
                        {
                            // Notes are keyed by enquiry code and property id.
                            AddPrivateNotes(enquiry.enCode, propertyId, propertyPrivateNotes);
                        }

                        LoggingManager.Info("Updating the progress value of an Enquiry");
                        #region Calculate Enquiry Progress

                        // Progress is set to 70 on every run, after the closing block, whatever
                        // status the enquiry ends in.
                        enquiry.enProgress = "70";
                        LoggingManager.Info("Progress value after update is: " + enquiry.enProgress);

                        #endregion Calculate Enquiry Progress

                        // The action dates are written once, after the loop. The last LastActioned
                        // or NextAction value in the form applies, or else the defaults taken when
                        // the method started.
                        enquiry.enEDDateLastActioned = dateLastActioned;
                        enquiry.enEDDateNextAction = dateNextAction;
                        // Save first, so that the client variable upsert, the search reindex and
                        // the tracking record all work from the persisted enquiry. The enquiry
                        // belongs to the caller's context, so its values are copied onto this
                        // context's row, and the closing and progress values set above are written here.
                        entities.Entry(entities.Enquiries.Find(enquiry.enCode)).CurrentValues.SetValues(enquiry);
                        // If Find returns null because no row has this code, Entry throws
                        // ArgumentNullException before this save, and the outer catch leaves the
                        // enquiry row unchanged.
                        entities.SaveChanges();

                        #region Update Client Variable Values

                        LoggingManager.Info("Getting details from UpsertClientVariableValues for enquiry : " + enquiry.enCode);
                        // Runs after SaveChanges and receives only the unmapped, non-excluded
                        // fields gathered in the loop. An empty list still makes the call.
                        UpsertClientVariableValues(enquiryNotesAdded, enquiry.enCode);
                        LoggingManager.Info("Exiting from UpsertClientVariableValues");

                        #endregion Update Client Variable Values

                        // The search index is refreshed only after the save, so it picks up the
                        // new values. A failure here lands in the outer catch and skips the
                        // tracking record and the workflow call, although the save has already
                        // happened.
                        new velbeVo.ContinuousService.Common.Entities.SolrService().AddEnquiry(enquiry.enCode);

                        #region Save Tracking Record
                        // trackingStatus holds the cleaned ManualStatus, or "Closed" when a dead
                        // reason was set. It stays empty when the form had neither.
                        this.SaveTrackingRecordWhenUpdatedManualStatus(enquiry.enCode, trackingStatus);

                        // The source name is looked up from the saved code, which may be the one
                        // just applied or the earlier one.
                        var sourceName = SourceService.GetSourceName(enquiry.enEDSourceCode);
                        // The event carries three string values. A null assigned user is passed as
                        // a null dictionary value, which Dictionary allows.
                        TrackingAPI.InsertTrackingRecord("Updated Enquiry from MatchForm",
                          new Dictionary<string, string> {
                            { "EnquiryCode", enquiry.enCode.ToString() },
                            { "SourceName", sourceName},
                            {"AssignedUser", enquiry.enEDUserAssigned }
                         });
                        #endregion Save Tracking Record

                        #region Trigger Work flow API.

                        // Workflow errors are caught separately, so an unreachable endpoint never
                        // undoes the save or the tracking already done.
                        try
                        {
                            // The base address is read from app settings at call time.
                            var btrakUrl = ConfigurationManager.AppSettings["BtrakUrl"];
                            // When BtrakUrl is not configured the call is skipped, and nothing but
                            // the log line below records that.
                            if (!string.IsNullOrEmpty(btrakUrl))
                            {
                                // A new HttpClient is created for each call and disposed when the
                                // using block ends.
                                using (var httpClient = new HttpClient())
                                {
                                    var addres = @"api/camundaapi/workflow-trigger";
                                    // new Uri throws UriFormatException when the setting is not an
                                    // absolute URI. The catch below logs it, and since this is the
                                    // last step nothing else is skipped.
                                    httpClient.BaseAddress = new Uri(btrakUrl);
                                    // The bearer token is read from app settings and sent with the
                                    // request.
                                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + ConfigurationManager.AppSettings["BtrakAccessToken"]);
                                    // Asks for a JSON reply. The reply body is only logged.
                                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                    // Only the application name, the trigger names and the enquiry
                                    // code are sent. The receiver looks up the rest itself.
                                    dynamic enquiryToPass = new System.Dynamic.ExpandoObject();
                                    // If the setting is absent, the value is null and is
                                    // serialized as a JSON null.
                                    enquiryToPass.CustomApplicationName = ConfigurationManager.AppSettings["CustomApplicationName"];
                                    // Both trigger names travel as one comma-separated string. The
                                    // receiver splits them, so no spaces may be added.
                                    enquiryToPass.CustomApplicationWorkflowTrigger = "enquiry-create,enquiry-edit";
                                    enquiryToPass.enCode = enquiry.enCode;
                                    // Serialized on one line, with the three properties in the
                                    // order they were set.
                                    var json = enquiry != null ? JsonConvert.SerializeObject(enquiryToPass, Formatting.None) : string.Empty;
                                    // The body is sent as UTF-8 with a content type of
                                    // application/json.
                                    var strPostData = new StringContent(json, Encoding.UTF8, "application/json");
                                    // The address is built by plain string joining. The configured
                                    // base must end with "/" so that "api/..." lands after it,
                                    // rather than being glued onto the host or the last path
                                    // segment.
                                    var response = await httpClient.PostAsync(new Uri($"{btrakUrl}{addres}"), strPostData);
                                    // The body is read in both outcomes, so a success can be
                                    // logged. On failure the whole response object is logged
                                    // instead.
                                    string responseBody = await response.Content.ReadAsStringAsync();
                                    // A non-success status is logged but not thrown, so the caller
                                    // sees the same outcome either way.
                                    if (response.IsSuccessStatusCode)
                                        LoggingManager.Info(responseBody);
                                    else
                                        LoggingManager.PrintObject(response);
                                }
                            }
                            // Written whether or not the call was made or succeeded.
                            LoggingManager.Info("Work fow api triggered for enquiry with ");
                        }
                        catch (Exception e)
                        {
                            LoggingManager.Info("exception occurred while triggering work flow for enquiry with id ");
                            LoggingManager.Error(e);
                        }

                        #endregion

                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed here, so the caller never learns whether
                // the update ran. If the failure happens before SaveChanges, none of the mapped
                // values are persisted.
                LoggingManager.Error(ex);
            }
        }

    }
}
