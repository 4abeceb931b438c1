/*
 * Turns a submitted form, given as a flat list of field name and value pairs, into one new Enquiry
 * row, then runs the follow-up steps that depend on that row. A single loop maps each recognised
 * field name onto Enquiry properties. It turns lookup text such as countries, groups, sources,
 * time zones and currencies into codes, adding a lookup row when none matches; names it does not
 * recognise are gathered into a notes block and a list of extra client variables. After the loop
 * it fills in derived values such as nights, departure, total passengers, contact names and
 * progress, then saves the row. Only after the save, because these steps need the stored enquiry
 * code, does it write tracking records, send an acknowledgement, index the enquiry and, for
 * payment submissions, store payment details. The result is the new enquiry code, or 0 when an
 * error escapes the per-field handler.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;

/// <summary>
/// This class is used to create the enquiry from match form
/// </summary>

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {
                /// <summary>
                /// Builds and stores one Enquiry from bookingDetails and returns its enCode. The
                /// list is read in order, so when a field name appears twice the later entry
                /// usually wins for plain assignments, while notes-style fields accumulate. Callers
                /// must treat 0 as failure. Every exception outside the per-entry handler ends in
                /// the outer catch, including one raised after the first SaveChanges, so an enquiry
                /// that was already stored can still yield 0 if a later step such as an
                /// acknowledgement throws.
                /// </summary>
                private int CreateNewEnquiry(List<BookingForm> bookingDetails)
        {
            // The outer try turns any failure in setup, derivation, saving or follow-up into a
            // logged error and a 0 result, so the caller never receives an exception from this
            // method.
            try
            {
                LoggingManager.Info("Entered into CreateNewEnquiry method in MatchformApiController");
                // One context serves the whole method: the time-zone lookups, the insert, the
                // re-read of the stored row and the later acknowledgement saves all go through it.
                // It is disposed when the using block ends, which is after the enquiry code has
                // been chosen as the return value.
                using (var ctx = new velbeVoEntities())
                {
                    // Holds the manual status taken from the form. It is overwritten with "Closed"
                    // when a closure reason resolves to a code, and any non-blank value leads to a
                    // status tracking record after the save.
                    string enStatus = string.Empty;
                    string velbevoRef = string.Empty;
                    // Kept as text and compared exactly against "false" and "true" later. A flag
                    // value such as "True" or "yes" therefore matches neither: such a form is
                    // handled by the longer, payment-form exclusion list for unknown fields, but
                    // no payment details are stored at the end.
                    string bookingWithPaymentFlag = "false";
                    // Defaults for the added, last-actioned and next-action dates. Matching form
                    // fields replace them, and all three are copied onto the enquiry only after
                    // the loop. Next action defaults to two hours from now, which lines up with
                    // the next-action time text set just before saving.
                    DateTime? dtAdded = DateTime.Now;
                    DateTime? dtLastActioned = DateTime.Now;
                    DateTime? dtNextAction = DateTime.Now.AddHours(2);
                    // numberOfNights stays 0 unless a non-blank Nights field parses. Together with
                    // isDepatureDateBooked it selects which of the stay-length rules after the
                    // loop applies, so both must keep their defaults of 0 and false when the form
                    // omits them.
                    int numberOfNights = 0;
                    bool isDepatureDateBooked = false;
                    // strCity, strCorrectedCity and strDestCity hold city names that had no
                    // existing code. Adding them waits until after the loop because
                    // CityService.AddCity takes a country code, and the country field may come
                    // later in the list than the city.
                    string strCity = "";
                    string strCorrectedCity = "";
                    // Keeps the raw SpecificApartment text, which may be a comma separated list.
                    // It is passed to the acknowledgement, to LoadSpecificApartment and to the
                    // tracking record even when the enquiry property itself is left unset because
                    // the text held several items.
                    string specificApartmentValues = "";
                    string strDestCity = "";
                    // EnquiryCurrency and unknownBudgetCurrency hold currency texts that did not
                    // resolve to an id. The new currencies are added after the loop and their ids
                    // assigned to the offered and budget currency properties then.
                    string EnquiryCurrency = "";
                    string unknownBudgetCurrency = "";
                    // Collects recognised extra fields and unrecognised fields as name and value
                    // text. If it is non-blank after the loop it becomes a UTC-stamped block
                    // placed in front of the enquiry notes.
                    string comments = "";
                    // Becomes true whenever the matching origin field appears, whatever its value.
                    // It is used only after the loop, to set enSourceReadOnly when a source code
                    // was resolved from the form.
                    bool? eIsDranovanEnquiry = false;
                    // A copy of the client email, used after saving to decide whether an
                    // acknowledgement goes to the client; it holds the same value written to
                    // enCDEmailAddress.
                    string enquiryClientEmailAddress = "";
                    // Prefers the forwarded-for header over the direct remote address, so behind a
                    // proxy the recorded text is whatever that header holds, possibly several
                    // comma separated addresses. The value is used only in the acceptance lines
                    // for terms and privacy written into the notes.
                    string ipAddress = (Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"]);
                    // The enquiry is filled field by field during the loop; properties the form
                    // never mentions keep whatever value a new Enquiry starts with.
                    Enquiry newEnquiry = new Enquiry();
                    // Unrecognised fields that pass the exclusion lists are queued here. They are
                    // written as client variables for the enquiry only after SaveChanges, because
                    // that call needs the new enquiry code.
                    List<BookingForm> additionalFieldDetailsforClientVariables = new List<BookingForm>();
                    // Serialises a copy of the submission without the entries that
                    // IsCardNumberOrSecurityCode flags.
                    string specificApt = JsonConvert.SerializeObject(bookingDetails.Where(x => !IsCardNumberOrSecurityCode(x.FieldName)).ToList());
                    // The copy is handed to SendBookingDetails with a UTC timestamp before any
                    // parsing, so the incoming fields are passed on even if mapping or saving
                    // fails later.
                    SendBookingDetails(specificApt, "Booking details of NewEnquiry method at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                    // The payment flag is read before the loop so that the fallback branches for
                    // unknown fields see the same value no matter where the flag entry sits in the
                    // list. When the entry is absent the flag stays "false"; when several are
                    // present the first one counts.
                    if (bookingDetails.FirstOrDefault(x => x.FieldName == "FromDRANOVANSecureBookingForm") != null)
                    {
                        bookingWithPaymentFlag = bookingDetails.FirstOrDefault(x => x.FieldName == "FromDRANOVANSecureBookingForm").FieldValue;
                    }

                    // Each entry is compared with the known field names using a case-insensitive
                    // invariant comparison, and the first matching branch wins. The static
                    // string.Equals accepts a null FieldName and simply reports no match, so such
                    // an entry falls through to the fallback branches.
                    foreach (var entry in bookingDetails)
                    {
                        // Per-entry try: a bad value, such as non-numeric text for a number or an
                        // unparseable date, is logged and skipped. The property keeps its earlier
                        // value and processing continues with the next entry.
                        try
                        {
                            #region Accommodation_Details
                            if (string.Equals(entry.FieldName, "VelbevoRef", StringComparison.InvariantCultureIgnoreCase))
                            {
                                velbevoRef = entry.FieldValue;
                                LoggingManager.Info("VelbevoRef field value is: " + velbevoRef);
                            }
                            else if (string.Equals(entry.FieldName, "ManualStatus", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ManualStatus field value: " + entry.FieldValue);
                                // The manual status is stored on the enquiry and remembered in
                                // enStatus. After saving, a non-blank enStatus writes a status
                                // tracking record; a resolved closure reason later replaces both
                                // with "Closed".
                                enStatus = entry.FieldValue;
                                newEnquiry.enManualStatus = enStatus;
                            }
                            else if (string.Equals(entry.FieldName, "NumberOfAdults", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("NumberOfAdults field value: " + entry.FieldValue);
                                // Passenger counts are stored as text exactly as sent. They are
                                // parsed only after the loop, when a missing total passenger value
                                // has to be derived.
                                newEnquiry.enEDNoAdultPassengers = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "NumberOfChildren", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("NumberOfChildren field value: " + entry.FieldValue);
                                newEnquiry.enEDNoChildren = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "GuestEmail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("GuestEmail field value: " + entry.FieldValue);
                                newEnquiry.enED1EmailAddress = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EstimatedArrivalTime", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EstimatedArrivalTime field value: " + entry.FieldValue);
                                newEnquiry.enEDTimeOfArrival = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientName field value: " + entry.FieldValue);
                                newEnquiry.enCDClientName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "DuplicateWarning", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("DuplicateWarning field value: " + entry.FieldValue);
                                // Stored as sent; this value is separate from the duplicate check
                                // after the loop, which writes its own results to enDuplicates.
                                newEnquiry.enDuplicateWarning = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "CompanyName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("CompanyName field value: " + entry.FieldValue);
                                newEnquiry.enCDCompanyName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientGroup", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientGroup field value: " + entry.FieldValue);
                                // Lookup-or-add: the group text is turned into a code, and when
                                // the lookup gives null or 0 and the text is not blank, a new
                                // group is added and its cgCode used.
                                newEnquiry.enCDClientGroup = ClientGroupService.GetClientGroupCode(entry.FieldValue);
                                if (newEnquiry.enCDClientGroup == null || newEnquiry.enCDClientGroup == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        // If AddClientGroup returns null the code stays null.
                                        // Blank text skips the add and keeps whatever the lookup
                                        // returned.
                                        newEnquiry.enCDClientGroup = ClientGroupService.AddClientGroup(entry.FieldValue)?.cgCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "PrimaryContactAsClient", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PrimaryContactAsClient field value: " + entry.FieldValue);
                                // Only "YES" in any letter case or the exact text "1" gives 1;
                                // every other value, including blank, gives 0. When names are
                                // built after the loop, the client primary contact takes
                                // precedence over the traveller.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || entry.FieldValue == "1")
                                {
                                    newEnquiry.enCDPrimaryContact = 1;
                                }
                                else
                                {
                                    newEnquiry.enCDPrimaryContact = 0;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "PetsRequired", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PetsRequired field value: " + entry.FieldValue);
                                // Three-way handling: "YES" gives true, "NO" gives false, and any
                                // other value, including blank, leaves the property as it was
                                // instead of forcing false.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(entry.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    bool pRequired = string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                    newEnquiry.enEDPetsRequired = pRequired;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "PetsType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PetsType field value: " + entry.FieldValue);
                                newEnquiry.enEDPetsType = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ParkingRequired", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ParkingRequired field value: " + entry.FieldValue);
                                // Same YES/NO rule as pets: unexpected text leaves
                                // enEDParkingRequired untouched.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(entry.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    bool pRequired = string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                    newEnquiry.enEDParkingRequired = pRequired;
                                }
                            }
                            // Marks automated enquiries as distinct from non-automated ones
                            else if (string.Equals(entry.FieldName, "IsAutomatedEnquiry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("IsAutomatedEnquiry field value: " + entry.FieldValue);
                                // Together with IsScriptEnquiry this flag decides after saving
                                // whether the acknowledgement goes to the configured address or to
                                // the client; only both flags true picks the configured address.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(entry.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    bool status = string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;

                                    newEnquiry.enEDIsAutomatedEnquiry = status;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "NightlyAmount", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("NightlyAmount field value: " + entry.FieldValue);
                                // A whole number is required: "85" stores 85, while "85.50" makes
                                // Convert.ToInt32 throw, the per-entry handler logs it, and the
                                // budget keeps its earlier value. Blank or whitespace sets null.
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDBudgetAmount = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enEDBudgetAmount = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "DrateVexBudgetAmount", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("BudgetAmount field value: " + entry.FieldValue);
                                // The budget and address fields in this group keep their text
                                // unchanged, with no parsing; blank or whitespace input is stored
                                // as null rather than as an empty string.
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enSfBudgetAmount = (entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enSfBudgetAmount = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "DrateVexAssigneeOfficeAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("AssigneeOfficeAddress field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enSfAssigneeOfficeAddress = (entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enSfAssigneeOfficeAddress = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "DrateVexInvoiceAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("InvoiceAddress field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enSfInvoiceAddress = (entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enSfInvoiceAddress = null;
                                }
                            }

                            else if (string.Equals(entry.FieldName, "DrateVexOfficeAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("OfficeAddress field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enSfOfficeAddress = (entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enSfOfficeAddress = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "DrateVexInvoiceEmail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("InvoiceEmail field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enSfInvoiceEmail = (entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enSfInvoiceEmail = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "BudgetCurrency", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("BudgetCurrency field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // Currency text is looked up only when non-blank. When no id
                                    // is found the text is set aside and a new currency is added
                                    // after the loop, so enEDBudgetCurrency can hold null or 0
                                    // until then.
                                    newEnquiry.enEDBudgetCurrency = BudgetCategoryService.GetCurrencyId(entry.FieldValue);
                                    if (newEnquiry.enEDBudgetCurrency == null || newEnquiry.enEDBudgetCurrency == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                        {
                                            unknownBudgetCurrency = entry.FieldValue;
                                        }

                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ClientTitle", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientTitle field value: " + entry.FieldValue);
                                newEnquiry.enCDTitle = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientFirstName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientFirstName field value is: " + entry.FieldValue);
                                newEnquiry.enCDFirstName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientLastName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientLastName field value: " + entry.FieldValue);
                                newEnquiry.enCDLastName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientJobTitle", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientJobTitle field value: " + entry.FieldValue);
                                newEnquiry.enCDJobTitle = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientAddress1", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientAddress1 field value: " + entry.FieldValue);
                                newEnquiry.enCDAddress1 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientAddress2", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientAddress2 field value: " + entry.FieldValue);
                                newEnquiry.enCDAddress2 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientAddress3", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientAddress3 field value: " + entry.FieldValue);
                                newEnquiry.enCDAddress3 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientAddress4", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientAddress4 field value: " + entry.FieldValue);
                                newEnquiry.enCDAddress4 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientAddress5", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientAddress5 field value: " + entry.FieldValue);
                                newEnquiry.enCDAddress5 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientPostCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientPostCode field value: " + entry.FieldValue);
                                newEnquiry.enCDPostCode = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientEmailAddress field value: " + entry.FieldValue);
                                // The client email also decides, after the loop, whether
                                // LoadClient runs, and it is one of the values compared by the
                                // duplicate check.
                                newEnquiry.enCDEmailAddress = entry.FieldValue;
                                enquiryClientEmailAddress = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientSkype", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientSkype field value: " + entry.FieldValue);
                                newEnquiry.enCDSkype = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientTelephone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientTelephone field value: " + entry.FieldValue);
                                newEnquiry.enCDTelephone1 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientTimeZone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientTimeZone field value: " + entry.FieldValue);
                                // The time zone must match a tzDescription in UserTimeZones
                                // exactly.
                                string timezoneText = entry.FieldValue;
                                if (!string.IsNullOrWhiteSpace(timezoneText))
                                {
                                    newEnquiry.enCDTimeZone = ctx.UserTimeZones.FirstOrDefault(x => x.tzDescription == timezoneText)?.tzCode;
                                    if (newEnquiry.enCDTimeZone == null || newEnquiry.enCDTimeZone == 0)
                                    {
                                        // With no match, AddTimeZone supplies the code. Blank text
                                        // sets the client time zone to null rather than adding
                                        // anything.
                                        newEnquiry.enCDTimeZone = AddTimeZone(timezoneText);
                                    }
                                }
                                else
                                {
                                    newEnquiry.enCDTimeZone = null;
                                }

                            }
                            else if (string.Equals(entry.FieldName, "ClientCountry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientCountry field value: " + entry.FieldValue);
                                // This branch stores the lookup result directly, without first
                                // mapping 0 to null, but the following check treats null and 0
                                // alike. The effect matches the other country fields: the country
                                // is added when the text is non-blank.
                                newEnquiry.enCDCountryCode = CountryService.GetCountryId(entry.FieldValue);
                                if (newEnquiry.enCDCountryCode == null || newEnquiry.enCDCountryCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enCDCountryCode = CountryService.AddCountry(entry.FieldValue)?.coCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ClientFaxNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientFaxNumber field value: " + entry.FieldValue);
                                newEnquiry.enCDFaxNo = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientDRANOVANAccountOwner", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientDRANOVANAccountOwner field value: " + entry.FieldValue);
                                newEnquiry.enCDTASAccountOwner = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientGroupContact", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientGroupContact field value: " + entry.FieldValue);
                                newEnquiry.enCDGroupContact = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientGroupName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientGroupName field value: " + entry.FieldValue);
                                newEnquiry.enCDGroupName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClientNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClientNotes field value: " + entry.FieldValue);
                                newEnquiry.enCDNotes = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerClientName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerClientName field value: " + entry.FieldValue);
                                newEnquiry.enTRClientName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerCompanyName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerCompanyName field value: " + entry.FieldValue);
                                newEnquiry.enTRCompanyName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerGroup", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerGroup field value: " + entry.FieldValue);
                                // Traveller group follows the same lookup-or-add rule as the
                                // client group, storing the added cgCode or null.
                                newEnquiry.enTRClientGroup = ClientGroupService.GetClientGroupCode(entry.FieldValue);
                                if (newEnquiry.enTRClientGroup == null || newEnquiry.enTRClientGroup == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enTRClientGroup = ClientGroupService.AddClientGroup(entry.FieldValue)?.cgCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "PrimaryContactAsTraveller", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PrimaryContactAsTraveller field value: " + entry.FieldValue);
                                // Same rule as the client flag: "YES" or "1" gives 1, anything
                                // else 0; the traveller is used for the primary contact names only
                                // when the client flag is not 1.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || entry.FieldValue == "1")
                                {
                                    newEnquiry.enTRPrimaryContact = 1;
                                }
                                else
                                {
                                    newEnquiry.enTRPrimaryContact = 0;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "TravellerTitle", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerTitle field value: " + entry.FieldValue);
                                newEnquiry.enTRTitle = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerFirstName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerFirstName field value: " + entry.FieldValue);
                                newEnquiry.enTRFirstName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerLastName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerLastName field value: " + entry.FieldValue);
                                newEnquiry.enTRLastName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerJobTitle", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerJobTitle field value: " + entry.FieldValue);
                                newEnquiry.enTRJobTitle = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerAddress1", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerAddress1 field value: " + entry.FieldValue);
                                newEnquiry.enTRAddress1 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerAddress2", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerAddress2 field value: " + entry.FieldValue);
                                newEnquiry.enTRAddress2 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerAddress3", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerAddress3 field value: " + entry.FieldValue);
                                newEnquiry.enTRAddress3 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerAddress4", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerAddress4 field value: " + entry.FieldValue);
                                newEnquiry.enTRAddress4 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerAddress5", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerAddress5 field value: " + entry.FieldValue);
                                newEnquiry.enTRAddress5 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerPostCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerPostCode field value: " + entry.FieldValue);
                                newEnquiry.enTRPostCode = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerEmailAddress field value: " + entry.FieldValue);
                                // The traveller email triggers LoadTraveller after the loop and is
                                // passed to the duplicate check; unlike the client email it is
                                // never an acknowledgement recipient.
                                newEnquiry.enTREmailAddress = entry.FieldValue;
                            }

                            else if (string.Equals(entry.FieldName, "TravellerSkype", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerSkype field value: " + entry.FieldValue);
                                newEnquiry.enTRSkype = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerTelephone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerTelephone field value: " + entry.FieldValue);
                                newEnquiry.enTRTelephone1 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerTimeZone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerTimeZone field value: " + entry.FieldValue);
                                string timezoneText = entry.FieldValue;
                                if (!string.IsNullOrWhiteSpace(timezoneText))
                                {
                                    // Same exact-description lookup as the client time zone,
                                    // falling back to AddTimeZone, with blank text setting null.
                                    newEnquiry.enTRTimeZone = ctx.UserTimeZones.FirstOrDefault(x => x.tzDescription == timezoneText)?.tzCode;
                                    if (newEnquiry.enTRTimeZone == null || newEnquiry.enTRTimeZone == 0)
                                    {
                                        newEnquiry.enTRTimeZone = AddTimeZone(timezoneText);
                                    }
                                }
                                else
                                {
                                    newEnquiry.enTRTimeZone = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "TravellerCountry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerCountry field value: " + entry.FieldValue);
                                // Traveller country uses the same lookup-or-add rule as the client
                                // country and is not used by the deferred city steps.
                                newEnquiry.enTRCountryCode = CountryService.GetCountryId(entry.FieldValue);
                                if (newEnquiry.enTRCountryCode == null || newEnquiry.enTRCountryCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enTRCountryCode = CountryService.AddCountry(entry.FieldValue)?.coCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "TravellerFaxNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerFaxNumber field value: " + entry.FieldValue);
                                newEnquiry.enTRFaxNo = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerDRANOVANAccountOwner", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerDRANOVANAccountOwner field value: " + entry.FieldValue);
                                newEnquiry.enTRTASAccountOwner = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerGroupName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerGroupName field value: " + entry.FieldValue);
                                newEnquiry.enTRGroupName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravellerNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TravellerNotes field value: " + entry.FieldValue);
                                newEnquiry.enTRNotes = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EnquirySource", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquirySource field value: " + entry.FieldValue);
                                // Source lookup-or-add. If the source is still unset after the
                                // loop, the id of the source named "Default" is used. Only a
                                // source resolved here causes enSourceReadOnly to be set from the
                                // origin flag.
                                newEnquiry.enEDSourceCode = SourceService.GetSourceId(entry.FieldValue);
                                if (newEnquiry.enEDSourceCode == null || newEnquiry.enEDSourceCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enEDSourceCode = SourceService.AddSource(entry.FieldValue)?.soCode;
                                    }
                                }

                            }
                            else if (string.Equals(entry.FieldName, "AssignedUser", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("AssignedUser field value: " + entry.FieldValue);
                                newEnquiry.enEDUserAssigned = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "PreferredContact", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PreferredContact field value: " + entry.FieldValue);
                                newEnquiry.enEDPreferredContact = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "OrderReference", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("OrderReference field value: " + entry.FieldValue);
                                newEnquiry.enEDOrderRef = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "SpecialInterest", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("SpecialInterest field value: " + entry.FieldValue);
                                newEnquiry.enEDSpecialInterest = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryAddedDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryAddedDate field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // Convert.ToDateTime reads the text using the server's current
                                    // culture, so "03/04" can be taken as day first or month first
                                    // depending on the host. Blank text keeps the default of now.
                                    dtAdded = Convert.ToDateTime(entry.FieldValue);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "LastActioned", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("LastActioned field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    dtLastActioned = Convert.ToDateTime(entry.FieldValue);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "NextAction", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("NextAction field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // A supplied next-action date replaces the two-hours-ahead
                                    // default, but the next-action time text set before saving is
                                    // still computed from the clock.
                                    dtNextAction = Convert.ToDateTime(entry.FieldValue);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "TripType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TripType field value: " + entry.FieldValue);
                                newEnquiry.enEDTripType = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryApartmentType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryApartmentType field value: " + entry.FieldValue);

                                // A code of 0 is turned into null straight away. A missing code
                                // then, with non-blank text, adds a new apartment type and uses
                                // its atCode.
                                int? ApartmentTypeCode = ApartmentTypeService.GetApartmentTypeCode(entry.FieldValue);
                                newEnquiry.enEDApartmentTypeCode = ((ApartmentTypeCode == 0) ? null : ApartmentTypeCode);
                                if (newEnquiry.enEDApartmentTypeCode == null || newEnquiry.enEDApartmentTypeCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enEDApartmentTypeCode = ApartmentTypeService.AddApartmentType(entry.FieldValue)?.atCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "BudgetCategeory", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("BudgetCategeory field value: " + entry.FieldValue);

                                // Same shape as the apartment type: 0 becomes null, and a missing
                                // code with non-blank text adds a category and uses its bcCode.
                                int? budgetcategoryCode = BudgetCategoryService.GetBudgetCategoryCode(entry.FieldValue);
                                newEnquiry.enEDBudgetCategoryCode = ((budgetcategoryCode == 0) ? null : budgetcategoryCode);

                                if (newEnquiry.enEDBudgetCategoryCode == null || newEnquiry.enEDBudgetCategoryCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enEDBudgetCategoryCode = BudgetCategoryService.AddBudgetCategeory(entry.FieldValue)?.bcCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "SpecificApartment", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("SpecificApartment field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldName))
                                {
                                    // Splitting on commas is only used to count items. A single
                                    // value, for example "A", is stored on the enquiry, while
                                    // "A,B" leaves enEDSpecificApartment unset. In both cases the
                                    // full text goes to specificApartmentValues, and an empty
                                    // value splits into one empty item.
                                    var specificApartmentList = entry.FieldValue.Split(',').ToList();
                                    if (specificApartmentList.Count == 1)
                                    {
                                        newEnquiry.enEDSpecificApartment = entry.FieldValue;
                                    }
                                    specificApartmentValues = entry.FieldValue;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryCountry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryCountry field value: " + entry.FieldValue);
                                // The destination country is also the country used by the deferred
                                // city adds after the loop, so its final value matters for both
                                // city fields.
                                int? countryCode = CountryService.GetCountryId(entry.FieldValue);
                                newEnquiry.enEDCountryCode = ((countryCode == 0) ? null : countryCode);

                                if (newEnquiry.enEDCountryCode == null || newEnquiry.enEDCountryCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enEDCountryCode = CountryService.AddCountry(entry.FieldValue)?.coCode;
                                    }
                                }

                            }
                            else if (string.Equals(entry.FieldName, "EnquiryCity", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryCity field value: " + entry.FieldValue);
                                // The typed city name is always kept in enEDCityName. The code
                                // comes from an exact lookup; when none exists, the name is queued
                                // in strCity so the city is added after the loop under the final
                                // destination country.
                                newEnquiry.enEDCityName = entry.FieldValue;
                                int? destCityCode = CityService.GetCityId(entry.FieldValue);
                                newEnquiry.enEDCityCode = ((destCityCode == 0) ? null : destCityCode);
                                if (newEnquiry.enEDCityCode == null || newEnquiry.enEDCityCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        strCity = entry.FieldValue;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryCorrectedCity", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryCorrectedCity field value: " + entry.FieldValue);
                                // The corrected name is first taken from the form and its code
                                // looked up, with 0 mapped to null.
                                newEnquiry.enEDCorrectedCity = entry.FieldValue;
                                int? destCityCode = CityService.GetCityId(entry.FieldValue);
                                newEnquiry.enEDCorrectedCityCode = ((destCityCode == 0) ? null : destCityCode);
                                if (newEnquiry.enEDCorrectedCityCode == null || newEnquiry.enEDCorrectedCityCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        // A name with no code is queued and resolved after the
                                        // loop, where it is added under the destination country
                                        // and both code and name are set again.
                                        strCorrectedCity = entry.FieldValue;
                                    }
                                }
                                if (newEnquiry.enEDCorrectedCityCode != null || newEnquiry.enEDCorrectedCityCode != 0)
                                {
                                    // The corrected name is then replaced by the name
                                    // CityService.GetCityName gives for the looked-up code, so the
                                    // stored text follows the city table rather than the typed
                                    // spelling.
                                    newEnquiry.enEDCorrectedCity = CityService.GetCityName(destCityCode);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ArrivalDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ArrivalDate field value: " + entry.FieldValue);
                                // A blank arrival date falls back to now, including the current
                                // time of day, and that value then feeds the nights arithmetic
                                // after the loop.
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDDateOfArrival = Convert.ToDateTime(entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enEDDateOfArrival = DateTime.Now;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "DepartureDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("DepartureDate field value: " + entry.FieldValue);
                                // Only a non-blank departure date counts as booked. A blank one
                                // sets tomorrow at the current time but leaves
                                // isDepatureDateBooked false, so a Nights value can later replace
                                // it with arrival plus nights.
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    isDepatureDateBooked = true;
                                    newEnquiry.enEDDepartureDate = Convert.ToDateTime(entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enEDDepartureDate = DateTime.Now.AddDays(1);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "Nights", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Nights field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // Convert.ToInt32 needs a whole number: "3" gives 3 and
                                    // selects a stay rule after the loop, "0" behaves like no
                                    // value, and "3.5" throws, leaving numberOfNights at 0.
                                    numberOfNights = Convert.ToInt32(entry.FieldValue);
                                }
                            }
                            else if (string.Equals(entry.FieldName, "MaximumDistance", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("MaximumDistance field value: " + entry.FieldValue);
                                newEnquiry.enEDMaxDistance = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "DesiredLocationInfo", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("DesiredLocationInfo field value: " + entry.FieldValue);
                                newEnquiry.enEDDesiredLocationInfo = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryGroupName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryGroupName field value: " + entry.FieldValue);
                                //Added for ET-1609 Add Enquiry Group Name to velbeVo
                                newEnquiry.enGroupName = entry.FieldValue;
                            }
                            #endregion

                            #region Guest_Details
                            else if (string.Equals(entry.FieldName, "PrimaryContactAsGuest", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("PrimaryContactAsGuest field value: " + entry.FieldValue);
                                // Guest primary contact uses the same "YES" or "1" rule, but
                                // unlike the client and traveller flags it does not feed the
                                // primary contact names built after the loop.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || entry.FieldValue == "1")
                                {
                                    newEnquiry.enED1PrimaryContact = 1;
                                }
                                else
                                {
                                    newEnquiry.enED1PrimaryContact = 0;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "Guest1Title", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest1Title field value: " + entry.FieldValue);
                                newEnquiry.enED1Title = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest1FirstName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest1FirstName field value: " + entry.FieldValue);
                                newEnquiry.enED1FirstName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest1LastName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest1LastName field value: " + entry.FieldValue);
                                newEnquiry.enED1LastName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest1Age", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest1Age field value: " + entry.FieldValue);
                                // Ages and bedroom counts share one rule: blank becomes null,
                                // whole numbers are stored, and any other text throws inside
                                // Convert.ToInt32 and is skipped by the per-entry handler.
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enED1Age = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enED1Age = null;
                            }
                            else if (string.Equals(entry.FieldName, "Guest1RelationShip", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest1RelationShip field value: " + entry.FieldValue);
                                newEnquiry.enED1Relationship = entry.FieldValue;
                            }

                            else if (string.Equals(entry.FieldName, "Guest2Title", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2Title field value: " + entry.FieldValue);
                                newEnquiry.enED2Title = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest2FirstName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2FirstName field value: " + entry.FieldValue);
                                newEnquiry.enED2FirstName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest2LastName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2LastName field value: " + entry.FieldValue);
                                newEnquiry.enED2LastName = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest2Age", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2Age field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enED2Age = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enED2Age = null;
                            }
                            else if (string.Equals(entry.FieldName, "Guest2RelationShip", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2RelationShip field value: " + entry.FieldValue);
                                newEnquiry.enED2Relationship = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Guest2Email", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Guest2Email field value: " + entry.FieldValue);
                                newEnquiry.enED2EmailAddress = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TotalPassengers", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TotalPassengers field value: " + entry.FieldValue);
                                // A supplied total is kept as text exactly as sent; only when it
                                // is blank does the code after the loop derive it from the
                                // children and adult counts.
                                newEnquiry.enEDTotalPassengers = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ChildrenAges", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ChildrenAges field value: " + entry.FieldValue);
                                newEnquiry.enEDChildrensAges = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "DoubleBedroom", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("DoubleBedroom field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDDoubleBedroom = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enEDDoubleBedroom = null;
                            }
                            else if (string.Equals(entry.FieldName, "TwinBedroom", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TwinBedroom field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDTwinBedroom = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enEDTwinBedroom = null;
                            }
                            else if (string.Equals(entry.FieldName, "SingleBedroom", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("SingleBedroom field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDSingleBedroom = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enEDSingleBedroom = null;
                            }
                            else if (string.Equals(entry.FieldName, "ExtraBeds", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ExtraBeds field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    newEnquiry.enEDExtraBeds = Convert.ToInt32(entry.FieldValue);
                                }
                                else
                                    newEnquiry.enEDExtraBeds = null;
                            }
                            #endregion

                            #region Closure_Details
                            else if (string.Equals(entry.FieldName, "ClosureHomeAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosureHomeAddress field value: " + entry.FieldValue);
                                newEnquiry.enECHomeAddress = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ClosureCountry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosureCountry field value: " + entry.FieldValue);
                                // The closure country is the one used for the deferred closure
                                // city add, so it must be resolved before that step, which the
                                // loop order guarantees.
                                int? departCountry = CountryService.GetCountryId(entry.FieldValue);
                                newEnquiry.enECCountryCode = ((departCountry == 0) ? null : departCountry);

                                if (newEnquiry.enECCountryCode == null || newEnquiry.enECCountryCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enECCountryCode = CountryService.AddCountry(entry.FieldValue)?.coCode;
                                    }
                                }

                            }
                            else if (string.Equals(entry.FieldName, "ClosureCity", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosureCity field value: " + entry.FieldValue);
                                // A closure city with no code is queued in strDestCity and added
                                // after the loop under enECCountryCode.
                                int? depCity = CityService.GetCityId(entry.FieldValue);
                                newEnquiry.enECCityCode = ((depCity == 0) ? null : depCity);
                                if (newEnquiry.enECCityCode == null || newEnquiry.enECCityCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        strDestCity = entry.FieldValue;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ClosurePostCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosurePostCode field value: " + entry.FieldValue);
                                newEnquiry.enECPoCode = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "FivestarReference", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("FivestarReference field value: " + entry.FieldValue);
                                newEnquiry.enECFiveStarRef = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "IsDranovanEnquiry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(entry.FieldName + " field value: " + entry.FieldValue);
                                // Only the presence of this field is tested: any value, even "no"
                                // or blank, sets the origin flag to true.
                                eIsDranovanEnquiry = true;
                            }
                            else if (string.Equals(entry.FieldName, "ClosureReason", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosureReason field value: " + entry.FieldValue);
                                //Logic to add the dead reason if it is not existed
                                newEnquiry.enECDeadReasonCode = DeadReasonService.GetDeadReasonCode(entry.FieldValue);
                                // A resolved closure reason is what closes the enquiry after the
                                // loop: close dates are stamped, progress becomes "40" and the
                                // status becomes "Closed".
                                if (newEnquiry.enECDeadReasonCode == null || newEnquiry.enECDeadReasonCode == 0)
                                {
                                    if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                    {
                                        newEnquiry.enECDeadReasonCode = DeadReasonService.AddDeadReason(entry.FieldValue)?.drCode;
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryReOpen", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryReOpen field value: " + entry.FieldValue);
                                // "YES" or "1" gives 1, anything else 0, with the same tolerance
                                // as the primary contact flags.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || entry.FieldValue == "1")
                                {
                                    newEnquiry.enECReOpen = 1;
                                }
                                else
                                {
                                    newEnquiry.enECReOpen = 0;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ClosureTelephone", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ClosureTelephone field value: " + entry.FieldValue);
                                newEnquiry.enECTelephone1 = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "LowestOfferedRate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("LowestOfferedRate field value: " + entry.FieldValue);
                                newEnquiry.enECLowestOfferedRate = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "HighestOfferedRate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("HighestOfferedRate field value: " + entry.FieldValue);
                                newEnquiry.enECHighestOfferedRate = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "OfferedCurrency", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("OfferedCurrency field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // The offered currency follows the budget currency pattern: an
                                    // unknown text is held in EnquiryCurrency and added after the
                                    // loop.
                                    int? currencyId = BudgetCategoryService.GetCurrencyId(entry.FieldValue);
                                    newEnquiry.enECOfferedCurrency = currencyId;
                                    if (newEnquiry.enECOfferedCurrency == null || newEnquiry.enECOfferedCurrency == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                        {
                                            EnquiryCurrency = entry.FieldValue;
                                        }
                                    }
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ECIDNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ECIDNumber field value: " + entry.FieldValue);
                                newEnquiry.enECIDNumber = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ECIDType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ECIDType field value: " + entry.FieldValue);
                                newEnquiry.enECIDType = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EmergencyContact", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EmergencyContact field value: " + entry.FieldValue);
                                newEnquiry.enECEmergencyContact = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "FlightNumber", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("FlightNumber field value: " + entry.FieldValue);
                                newEnquiry.enECFlightNo = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "FlightDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("FlightDate field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // Same culture-dependent date parsing as the other dates;
                                    // blank clears the flight date to null.
                                    newEnquiry.enECFlightDate = Convert.ToDateTime(entry.FieldValue);
                                }
                                else
                                {
                                    newEnquiry.enECFlightDate = null;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "ArrivalFrom", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("ArrivalFrom field value: " + entry.FieldValue);
                                newEnquiry.enECArrivingFrom = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TransferRequired", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TransferRequired field value: " + entry.FieldValue);
                                // "YES" or "1" gives 1, anything else 0.
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || entry.FieldValue == "1")
                                {
                                    newEnquiry.enECTransferRequired = 1;
                                }
                                else
                                {
                                    newEnquiry.enECTransferRequired = 0;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "TransferBookingInfo", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TransferBookingInfo field value: " + entry.FieldValue);
                                newEnquiry.enECTransferBookingInfo = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "BookingNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("BookingNotes field value: " + entry.FieldValue);
                                newEnquiry.enECBookingNotes = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EnquiryNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("EnquiryNotes field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    // This assigns rather than appends. Lines put in front of the
                                    // notes earlier by terms, privacy or abandoned-cart entries
                                    // are replaced if this entry comes after them, while entries
                                    // processed later are put in front of it. With the terms entry
                                    // first and EnquiryNotes second, only the stamped EnquiryNotes
                                    // text remains.
                                    newEnquiry.enEnquiryNotes = DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC - " + entry.FieldValue;
                                }
                            }
                            #endregion

                            else if (string.Equals(entry.FieldName, "CountyOrState", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Updating " + entry.FieldName + " field value to: " + entry.FieldValue);
                                newEnquiry.enEDState = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TMCType", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TMCType field value : " + entry.FieldValue);
                                newEnquiry.enEDRMC = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TermsandConditionsIn", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("TermsandConditionsIn field value is: " + entry.FieldValue);
                                // The presence of the field sets the flag to true whatever its
                                // value. Because the flag is then true, a terms tracking record
                                // saying "accepted" is written after saving.
                                newEnquiry.termsAndConditionsIn = true;
                                // A UTC-stamped acceptance line with the request IP and a dashed
                                // separator is put in front of the current notes.
                                newEnquiry.enEnquiryNotes = "Terms and conditions are accepted on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + "UTC with IP: " + ipAddress + " from machform\n---------------------------------------\n" + newEnquiry.enEnquiryNotes;
                            }
                            else if (string.Equals(entry.FieldName, "GdprIn", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("GdprIn field value is: " + entry.FieldValue);
                                // Privacy acceptance works like terms: the flag becomes true
                                // regardless of value, a stamped line with the IP is put in front
                                // of the notes, and a privacy tracking record follows the save.
                                newEnquiry.gdprIn = true;
                                newEnquiry.enEnquiryNotes = "Privacy Policy is accepted on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + "UTC with IP: " + ipAddress + " from machform\n---------------------------------------\n" + newEnquiry.enEnquiryNotes;
                            }
                            else if (string.Equals(entry.FieldName, "IsScriptEnquiry", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("IsScriptEnquiry field value: " + entry.FieldValue);
                                if (string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) || string.Equals(entry.FieldValue, "NO", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Same YES/NO rule as the automated flag; both must be
                                    // non-null for the acknowledgement recipient choice after
                                    // saving to consider them.
                                    bool pEnquiry = string.Equals(entry.FieldValue, "YES", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                                    newEnquiry.enEDIsScriptEnquiry = pEnquiry;
                                }
                            }
                            else if (string.Equals(entry.FieldName, "EmployeeId", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("Updating EmployeeId field with value: " + entry.FieldValue);
                                newEnquiry.enEmployeeID = entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "SpecialRequestNotes", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("SpecialRequestNotes field value: " + entry.FieldValue);
                                if (!string.IsNullOrWhiteSpace(entry.FieldValue))
                                {
                                    LoggingManager.Info("SpecialRequestNotes field value: " + entry.FieldValue);
                                    // The substring test is case-sensitive. Abandoned-cart text is
                                    // put in front of the notes with a UTC stamp.
                                    if (entry.FieldValue.Contains("Abandoned Cart booking"))
                                    {
                                        newEnquiry.enEnquiryNotes = DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + "UTC - " + entry.FieldValue + "\n" + newEnquiry.enEnquiryNotes;
                                    }
                                    else
                                    {
                                        // Any other text replaces enEDComments with a shorter
                                        // stamp in "ddMMMyyyy HH:mm" form followed by " UTC - ",
                                        // so a second SpecialRequestNotes entry overwrites the
                                        // first.
                                        newEnquiry.enEDComments = DateTime.UtcNow.ToString("ddMMMyyyy HH:mm") + " UTC - " + entry.FieldValue;
                                    }
                                }
                            }
                            //Added new fields for ET-1853
                            else if (string.Equals(entry.FieldName, "LineManagersEmailAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enLineManagersEmailAddress = entry.FieldValue;
                                // Each field in this block is stored on its own property and also
                                // appended to comments as a new line "Name : Value", so it appears
                                // in the notes block built after the loop. GlCostCentre "CC1", for
                                // example, adds "\nGlCostCentre : CC1".
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "GlCompanyCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enGlCompanyCode = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "GlLocationCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enGlLocationCode = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "GlCostCentre", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enGlCostCentre = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "EmployeeOrContractorId", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enEmployeeOrContractorId = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "SvpName", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enSvpName = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "TravelTrackingCode", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enTravelTrackingCode = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Gender", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enGender = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "DateOfBirth", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enDateOfBirth = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "FlightComments", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enFlightComments = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "CheckInBagRequired", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enCheckInBagRequired = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "AmazonBadgeColour", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enAmazonBadgeColour = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "DepartureAirport", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enDepartureAirport = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "ReturnAirport", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enReturnAirport = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "NumberOfRooms", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enNumberOfRooms = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "Amenities", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enAmenities = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "IsUrgent", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enIsUrgent = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "LineManagerAddress", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enLineManagerAddress = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "AirportStationDepartureDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enAirportStationDepartureDate = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "AirportStationReturnDate", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enAirportStationReturnDate = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "VirtualPaymentRequiredApartment", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enVirtualPaymentRequiredApartment = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }
                            else if (string.Equals(entry.FieldName, "RoomRequirement", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enRoomRequirement = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }

                            else if (string.Equals(entry.FieldName, "SpecialRemarks", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info("updating " + entry.FieldName + " with value " + entry.FieldValue);
                                newEnquiry.enEDSpecialRemarks = entry.FieldValue;
                                comments = comments + "\n" + entry.FieldName + " : " + entry.FieldValue;
                            }                            
                            else if (bookingWithPaymentFlag == "false")
                            {
                                if (!string.Equals(entry.FieldName, "FormID", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "EntryNumber", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "DateCreated", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "IpAddress", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "Token", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info(entry.FieldName + " value is " + entry.FieldValue + " adding to comments");
                                    comments = comments + " " + entry.FieldName + " : " + entry.FieldValue + ", \n"; // Extra fields to client variables, append to the notes field.

                                    BookingForm clientVariablesadditional = new BookingForm()
                                    {
                                        FieldName = entry.FieldName,
                                        FieldValue = entry.FieldValue,
                                    };
                                    // Queued fields are written only after SaveChanges, and only
                                    // when at least one was collected.
                                    additionalFieldDetailsforClientVariables.Add(clientVariablesadditional);
                                }
                            }
                            else if (!string.Equals(entry.FieldName, "FormID", StringComparison.InvariantCultureIgnoreCase) &&
                                     !string.Equals(entry.FieldName, "EntryNumber", StringComparison.InvariantCultureIgnoreCase) &&
                                     !string.Equals(entry.FieldName, "DateCreated", StringComparison.InvariantCultureIgnoreCase) &&
                                     !string.Equals(entry.FieldName, "IpAddress", StringComparison.InvariantCultureIgnoreCase) &&
                                     !string.Equals(entry.FieldName, "Token", StringComparison.InvariantCultureIgnoreCase) &&
                                     !string.Equals(entry.FieldName, "FromDRANOVANSecureBookingForm", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "CardNumber", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "CardType", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "CardholderName", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "CardhorderBillingAddress", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "ExpiryDate", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "SecurityCode", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "FlightDetails", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "ArrivalTime", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "TravellerAdditionalRequest", StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(entry.FieldName, "PropertyId", StringComparison.InvariantCultureIgnoreCase))
                            {
                                LoggingManager.Info(entry.FieldName + " value is " + entry.FieldValue + " adding to comments");
                                // Extra fields use " Name : Value, \n", a different layout from
                                // the recognised fields above, which start with a line break.
                                comments = comments + " " + entry.FieldName + " : " + entry.FieldValue + ", \n"; // Extra fields to client variables, append to the notes field.

                                BookingForm clientVariablesadditional = new BookingForm()
                                {
                                    FieldName = entry.FieldName,
                                    FieldValue = entry.FieldValue,
                                };
                                // Same queueing as the non-payment fallback; the excluded payment
                                // entries reach SavePaymentDetails only at the end, from the
                                // unfiltered bookingDetails.
                                additionalFieldDetailsforClientVariables.Add(clientVariablesadditional);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the exception is logged. The failing entry is not added to
                            // comments or client variables, and earlier assignments from other
                            // entries stay in place.
                            LoggingManager.Error("Error Occurred while creating entries: " + ex);
                        }
                    }

                    // Comments forming from script to append them to the notes
                    if (!string.IsNullOrWhiteSpace(comments))
                    {
                        LoggingManager.Info("Adding all comments" + comments + " to enquiry notes field");
                        // The comments block goes in front of any existing notes, between a
                        // UTC-stamped header line and a dashed separator, so this generated text
                        // comes first when the notes are read. Comments "\nGender : F" give the
                        // header, an empty line, the Gender line, then the separator and the older
                        // notes.
                        newEnquiry.enEnquiryNotes = "--------------- " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC ---------------\n" + comments + "\n---------------------------------------\n" + newEnquiry.enEnquiryNotes;
                    }
                    if (newEnquiry.enCDPrimaryContact == 1)
                    {
                        // Names are joined with plain string concatenation, where null parts
                        // become empty text. Title "Dr", first name "A" and last name "B" give "Dr
                        // A / B" and salutation "Dr A B". A missing title gives " A / B", while
                        // the trimmed salutation is "A B".
                        newEnquiry.enPrimaryContactName = newEnquiry.enCDTitle + " " + newEnquiry.enCDFirstName + " / " + newEnquiry.enCDLastName;
                        newEnquiry.enPrimarySalutation = (newEnquiry.enCDTitle + " " + newEnquiry.enCDFirstName + " " + newEnquiry.enCDLastName).Trim();
                    }
                    else if (newEnquiry.enTRPrimaryContact == 1)
                    {
                        // The traveller name is used only when the client is not the primary
                        // contact.
                        newEnquiry.enPrimaryContactName = newEnquiry.enTRTitle + " " + newEnquiry.enTRFirstName + " / " + newEnquiry.enTRLastName;
                        newEnquiry.enPrimarySalutation = (newEnquiry.enTRTitle + " " + newEnquiry.enTRFirstName + " " + newEnquiry.enTRLastName).Trim();
                    }
                    else
                    {
                        // With neither flag equal to 1, both name fields are cleared to null.
                        newEnquiry.enPrimaryContactName = null;
                        newEnquiry.enPrimarySalutation = null;
                    }

                    // The three dates take the form values when supplied, otherwise the defaults
                    // chosen before the loop.
                    newEnquiry.enEDDateAdded = dtAdded;
                    newEnquiry.enEDDateLastActioned = dtLastActioned;
                    newEnquiry.enEDDateNextAction = dtNextAction;
                    // Stay rules. With no Nights and a booked departure, nights are the difference
                    // in days. With Nights but no booked departure, departure becomes arrival plus
                    // Nights. With both, the dates decide and the Nights value only selects the
                    // branch. With neither, enEDNights is left as it was.
                    if (numberOfNights == 0 && isDepatureDateBooked)
                    {
                        // ET - 1081 - Calculate the nights
                        if (newEnquiry.enEDDepartureDate > newEnquiry.enEDDateOfArrival)
                        {
                            int nights = 0;
                            // TotalDays includes the time of day, and Convert.ToInt32 rounds to
                            // the nearest whole number, with halves going to the even number.
                            // Arrival at 12:00 and departure at midnight three days on is 2.5
                            // days, stored as 2. When departure is not after arrival, enEDNights
                            // stays unset.
                            nights = Convert.ToInt32((newEnquiry.enEDDepartureDate - newEnquiry.enEDDateOfArrival).Value.TotalDays);
                            newEnquiry.enEDNights = nights;
                        }
                    }
                    if (numberOfNights != 0 && !isDepatureDateBooked)
                    {
                        // .Value needs an arrival date; if enEDDateOfArrival is still null, it
                        // throws, and the outer handler returns 0 before anything is saved.
                        // Arrival on day 1 with Nights 5 gives departure on day 6 and 5 nights.
                        newEnquiry.enEDDepartureDate = newEnquiry.enEDDateOfArrival.Value.AddDays(numberOfNights);
                        newEnquiry.enEDNights = numberOfNights;
                    }
                    // Both supplied: nights are recomputed from the dates, and the submitted
                    // Nights number is not stored. Arrival on day 1, departure on day 4 and Nights
                    // 7 store 3.
                    if (numberOfNights != 0 && isDepatureDateBooked)
                    {
                        // ET - 1081 - Calculate the nights
                        if (newEnquiry.enEDDepartureDate > newEnquiry.enEDDateOfArrival)
                        {
                            int nights = 0;
                            nights = Convert.ToInt32((newEnquiry.enEDDepartureDate - newEnquiry.enEDDateOfArrival).Value.TotalDays);
                            newEnquiry.enEDNights = nights;
                        }
                    }

                    // This runs after every entry, so enEDCountryCode holds its final value
                    // whatever the order of EnquiryCity and EnquiryCountry. If AddCity returns
                    // null the city code becomes null.
                    if (!string.IsNullOrWhiteSpace(strCity))
                    {
                        newEnquiry.enEDCityCode = CityService.AddCity(newEnquiry.enEDCountryCode, strCity)?.ciCode;
                    }
                    if (!string.IsNullOrWhiteSpace(strCorrectedCity))
                    {
                        // The corrected city is resolved under the destination country, and its
                        // stored name is then read back, so enEDCorrectedCity ends up as the city
                        // table's name for that code.
                        var destinationCityCode = CityService.AddCity(newEnquiry.enEDCountryCode, strCorrectedCity)?.ciCode;
                        newEnquiry.enEDCorrectedCityCode = CityService.AddCity(newEnquiry.enEDCountryCode, strCorrectedCity)?.ciCode;
                        newEnquiry.enEDCorrectedCity = CityService.GetCityName(destinationCityCode);
                    }
                    if (!string.IsNullOrWhiteSpace(strDestCity))
                    {
                        // The closure city is added under the closure country, not the destination
                        // country.
                        newEnquiry.enECCityCode = CityService.AddCity(newEnquiry.enECCountryCode, strDestCity)?.ciCode;
                    }
                    if (!string.IsNullOrWhiteSpace(EnquiryCurrency))
                    {
                        // Convert.ToInt32 of a null result gives 0, so an AddCurrency call that
                        // returns nothing leaves 0 rather than null in enECOfferedCurrency.
                        newEnquiry.enECOfferedCurrency = Convert.ToInt32(BudgetCategoryService.AddCurrency(EnquiryCurrency)?.cu_Id);
                    }
                    if (!string.IsNullOrWhiteSpace(unknownBudgetCurrency))
                    {
                        // Same conversion for the budget currency: a failed add stores 0.
                        newEnquiry.enEDBudgetCurrency = Convert.ToInt32(BudgetCategoryService.AddCurrency(unknownBudgetCurrency)?.cu_Id);
                    }
                    //Logic to do number of text fields total passengers adding
                    if (string.IsNullOrWhiteSpace(newEnquiry.enEDTotalPassengers) && int.TryParse(newEnquiry.enEDNoChildren, out int children))
                    {
                        // This only runs when no total was sent and the children count parses.
                        // Children "1" and adults "2" give "3"; children "1" with blank adults
                        // give "1"; adults "two" leave the total blank. A missing or non-numeric
                        // children count skips the step even when adults are known.
                        if (!string.IsNullOrWhiteSpace(newEnquiry.enEDNoAdultPassengers))
                        {
                            if (int.TryParse(newEnquiry.enEDNoAdultPassengers, out int adults))
                                newEnquiry.enEDTotalPassengers = (children + adults).ToString();
                        }
                        else
                            newEnquiry.enEDTotalPassengers = children.ToString();
                    }
                    if (newEnquiry.enEDSourceCode == null || newEnquiry.enEDSourceCode == 0)
                    {
                        // With no source from the form, the source named "Default" is looked up;
                        // in this path enSourceReadOnly is not touched.
                        newEnquiry.enEDSourceCode = SourceService.GetSourceId("Default");
                    }
                    else
                    {
                        // A resolved source takes the origin flag, so it is read-only only when
                        // the origin field appeared in the submission.
                        newEnquiry.enSourceReadOnly = eIsDranovanEnquiry;
                    }
                    // A non-zero closure reason closes the enquiry here: both close dates are
                    // stamped, progress is "40", and enStatus and the manual status become
                    // "Closed", overriding any ManualStatus from the form.
                    if (newEnquiry.enECDeadReasonCode != null && newEnquiry.enECDeadReasonCode != 0)
                    {
                        LoggingManager.Info("Enquiry Closed Reason:" + newEnquiry.enECDeadReasonCode.ToString());
                        newEnquiry.enECCloseDate = DateTime.Now;
                        newEnquiry.enECCloseDateUTC = Utilities.GetUTCDifference();
                        newEnquiry.enProgress = "40";
                        enStatus = "Closed";
                        newEnquiry.enManualStatus = "Closed";//enManualStatus Added for DRANOVAN Claim Cleaning
                        LoggingManager.Info("Enquiry Closed Date:" + newEnquiry.enECCloseDate.ToString());
                    }
                    else
                    {
                        // An open enquiry starts at progress "10". The duplicate check below can
                        // still raise either "10" or "40" to "80".
                        newEnquiry.enProgress = "10";
                    }
                    if (!string.IsNullOrWhiteSpace(newEnquiry.enCDEmailAddress))
                    {
                        // LoadClient runs only when there is a client email, and its result
                        // becomes enCDClientCode; otherwise this method leaves the client code
                        // unset.
                        newEnquiry.enCDClientCode = LoadClient(newEnquiry);
                    }
                    if (!string.IsNullOrWhiteSpace(newEnquiry.enTREmailAddress))
                    {
                        // Same rule for the traveller: LoadTraveller runs only when there is a
                        // traveller email.
                        newEnquiry.enTRClientCode = LoadTraveller(newEnquiry);
                    }
                    // The time-of-day texts come from the clock now, independent of any dates
                    // supplied in the form. They use the 12-hour "h:mm tt" pattern, such as "3:05
                    // PM", with the AM/PM marker taken from the current culture.
                    newEnquiry.enEDTimeLastActioned = DateTime.Now.ToString("h:mm tt");
                    newEnquiry.enEDTimeNextAction = DateTime.Now.AddHours(2).ToString("h:mm tt");
                    newEnquiry.enEDTimeAdded = DateTime.Now.ToString("h:mm tt");
                    // Each UTC field gets its own Utilities.GetUTCDifference call, the same helper
                    // used for the close date above.
                    newEnquiry.enEDUTCDateAdded = Utilities.GetUTCDifference();
                    newEnquiry.enEDUTCLastActioned = Utilities.GetUTCDifference();
                    newEnquiry.enEDUTCNextActioned = Utilities.GetUTCDifference();
                    // enDuplicateCheckKey is set from getGuidValue for every enquiry, whether or
                    // not the duplicate check below runs.
                    newEnquiry.enDuplicateCheckKey = getGuidValue();
                    // Only when GetDuplicateStatus is true are existing enquiries compared on the
                    // client and traveller emails, destination city code and arrival date. The
                    // city code is the final one, including a city just added after the loop.
                    if (GetDuplicateStatus() == true)
                    {
                        var ids = CheckForDuplicatesAndHighlightTheEnquiry(newEnquiry.enCDEmailAddress, newEnquiry.enTREmailAddress, newEnquiry.enEDCityCode, newEnquiry.enEDDateOfArrival);
                        string companyIds = JsonConvert.SerializeObject(ids);
                        // The ids are serialised to JSON every time but stored, with progress
                        // "80", only when at least one was found.
                        if (ids.Any())
                        {
                            newEnquiry.enProgress = "80";
                            newEnquiry.enDuplicates = companyIds;
                        }
                    }
                    // The insert is saved before the follow-up steps because client variables,
                    // tracking records, the search index and payment details all take
                    // newEnquiry.enCode, which is read from the saved entity.
                    ctx.Enquiries.Add(newEnquiry);
                    ctx.SaveChanges();
                    LoggingManager.Info("Getting details from UpsertClientVariableValues for newly created enquiry: " + newEnquiry.enCode);

                    if (additionalFieldDetailsforClientVariables.Count > 0)
                    {
                        // Extra fields are upserted as client variables against the new code, and
                        // only when some were collected.
                        UpsertClientVariableValues(additionalFieldDetailsforClientVariables, newEnquiry.enCode);
                    }
                    LoggingManager.Info("Exiting from UpsertClientVariableValues method");
                    // The row is re-read by code through the same context. The later changes to
                    // enquiry, such as the acknowledgement flag, are saved through this context
                    // with ctx.SaveChanges.
                    var enquiry = ctx.Enquiries.FirstOrDefault(x => x.enCode == newEnquiry.enCode);
                    // A general tracking record is written for every saved enquiry, before the
                    // terms, privacy and status records.
                    SaveTrackingRecord(enquiry.enCode);
                    string TermsandConditions = "";
                    LoggingManager.Info("Checking terms and conditions value");
                    // A null terms flag means no record is written. True gives "accepted" and
                    // false "not accepted", though this method itself only ever sets true.
                    if (enquiry.termsAndConditionsIn != null)
                    {
                        LoggingManager.Info("Terms and conditions value is not null");
                        TermsandConditions = enquiry.termsAndConditionsIn == true ? "accepted" : "not accepted";
                    }
                    else
                    {
                        LoggingManager.Info("Terms and conditions value is null");
                    }
                    if (!string.IsNullOrWhiteSpace(TermsandConditions))
                    {
                        LoggingManager.Info("entering into SaveTrackingRecordofTerms");
                        // The terms record is written only when a text was chosen above, which
                        // means only when the flag is non-null.
                        SaveTrackingRecordofTerms(enquiry.enCode, TermsandConditions);
                    }
                    string GdprData = "";
                    LoggingManager.Info("Checking gdpr value");
                    // The privacy flag follows the same null, true and false mapping as the terms
                    // flag.
                    if (enquiry.gdprIn != null)
                    {
                        LoggingManager.Info("gdpr value is not null");
                        GdprData = enquiry.gdprIn == true ? "accepted" : "not accepted";
                    }
                    else
                    {
                        LoggingManager.Info("gdpr value is null");
                    }
                    if (!string.IsNullOrWhiteSpace(GdprData))
                    {
                        // The privacy record is written only for a non-null flag.
                        SaveTrackingRecordofGdpr(enquiry.enCode, GdprData);
                    }//ET - 8752
                    LoggingManager.Info("checking isAutomatedEnquiry value and isScriptEnquiry values");
                    // Recipient choice. When both the script and automated flags are set and both
                    // true, the acknowledgement goes to the address in the
                    // resEmailForAcknowledgement app setting. In every other case, including
                    // either flag missing, it goes to the client email, and only if one was given.
                    if (enquiry.enEDIsScriptEnquiry != null && enquiry.enEDIsAutomatedEnquiry != null)
                    {
                        LoggingManager.Info("isAutomatedEnquiry value is not null and is: " + newEnquiry.enEDIsAutomatedEnquiry);
                        LoggingManager.Info("isScriptEnquiry value is not null and is: " + newEnquiry.enEDIsScriptEnquiry);
                        // The setting is read at the point of use; an absent key gives null, and
                        // that value is passed to SendAcknowledgement as it is.
                        string resEmailForAcknowledgement = System.Configuration.ConfigurationManager.AppSettings["resEmailForAcknowledgement"];
                        if (enquiry.enEDIsAutomatedEnquiry == true && enquiry.enEDIsScriptEnquiry == true)  //ET-9105
                        {
                            LoggingManager.Info("sending acknowledgement mail to resteam mail for enquiry number: " + enquiry.enCode);
                            SendAcknowledgement(enquiry, resEmailForAcknowledgement, specificApartmentValues);
                            // Each send marks enAcknowledgementSent and saves at once, so the flag
                            // is stored even if a later step throws and the method returns 0.
                            enquiry.enAcknowledgementSent = true;
                            ctx.SaveChanges();
                        }
                        else
                        {
                            LoggingManager.Info("checking client mail is null or not");
                            if (!string.IsNullOrWhiteSpace(enquiryClientEmailAddress))
                            {
                                LoggingManager.Info("client mail is: " + enquiryClientEmailAddress);
                                // Automated or script enquiries that are not both true fall back
                                // to the client, and are skipped when no client email was sent.
                                SendAcknowledgement(enquiry, enquiryClientEmailAddress, specificApartmentValues);
                                enquiry.enAcknowledgementSent = true;
                                ctx.SaveChanges();
                            }
                        }
                    }
                    else
                    {
                        LoggingManager.Info("sending mail to client for non-automated enquiry");
                        LoggingManager.Info("checking client mail address");
                        if (!string.IsNullOrWhiteSpace(enquiryClientEmailAddress))
                        {
                            LoggingManager.Info("client email address is: " + enquiryClientEmailAddress);
                            // When either flag is missing, the client email is the only possible
                            // recipient, and the flag is saved right after the send.
                            SendAcknowledgement(enquiry, enquiryClientEmailAddress, specificApartmentValues);
                            enquiry.enAcknowledgementSent = true;
                            ctx.SaveChanges();
                        }
                    }

                    // enStatus holds the form's manual status or "Closed", and a status tracking
                    // record is written only when it is non-blank.
                    if (!string.IsNullOrWhiteSpace(enStatus))
                    {
                        SaveTrackingRecordWhenUpdatedManualStatus(enquiry.enCode, enStatus);
                    }
                    // The enquiry is added to SolrService by code once the row and the saves above
                    // exist.
                    new SolrService().AddEnquiry(enquiry.enCode);
                    if (!string.IsNullOrWhiteSpace(specificApartmentValues))
                    {
                        // LoadSpecificApartment receives the full comma separated text, even when
                        // enEDSpecificApartment was left unset because several apartments were
                        // sent.
                        LoadSpecificApartment(enquiry, specificApartmentValues);
                    }
                    // The tracking record carries the source name, the assigned user and the
                    // apartment text under four distinct keys, so Dictionary.Add does not meet a
                    // repeated key. The assigned user is null when AssignedUser was not sent.
                    string sourceName = SourceService.GetSourceName(enquiry.enEDSourceCode);
                    string trackingName = "New enquiry added from MatchForm";
                    Dictionary<string, string> dtl = new Dictionary<string, string>();
                    dtl.Add("EnquiryCode", enquiry.enCode.ToString());
                    dtl.Add("SourceName", sourceName);
                    dtl.Add("AssignedUser", enquiry.enEDUserAssigned);
                    dtl.Add("PropertyName", specificApartmentValues);
                    TrackingAPI.InsertTrackingRecord(trackingName, dtl);
                    //Store payment gateway details if it is from dranovan secure booking form
                    if (bookingWithPaymentFlag == "true")
                    {
                        // Payment details are stored last, after the enquiry and its follow-ups
                        // exist. The call receives the unfiltered bookingDetails, including the
                        // card fields left out of the sent copy and the notes, together with the
                        // new enquiry code.
                        DRANOVANSecureBookingController objController = new DRANOVANSecureBookingController();
                        objController.SavePaymentDetails(bookingDetails, enquiry.enCode);
                    }
                    // Success path: the code of the stored enquiry, always non-zero once the save
                    // has produced it.
                    return enquiry.enCode; //Returning the enquiry code
                }
             }
            catch (Exception ex)
            {
                // Any exception that escapes the loop's own handler is logged here; no rollback of
                // rows already saved happens in this method.
                LoggingManager.Error(ex);
            }
            // 0 is the failure value; a real enquiry code is returned only from inside the using
            // block.
            return 0;
        }   
    }
}
