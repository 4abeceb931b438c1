/*
 * Serves Web API endpoints that read, save, create and delete enquiry records and their
 * other-guest rows through Entity Framework contexts. GetEnquiry reshapes a stored enquiry for an
 * edit form: it splits fax numbers out of phone fields and breaks stored dates into day, month and
 * year numbers plus zero-padded time strings. PutEnquiry rebuilds those dates from the same parts
 * and parses the time strings back, so the two must stay in step. A save runs its helpers in a set
 * order: city and country codes, close date, apartment and source cleanup, traveller change
 * tracking, budget conversion, dates, duplicate check and status. After that come the database
 * write, indexing, an event record and an optional workflow post. Most actions log and swallow
 * errors, returning null rather than an error result.
 */
using EnquiryTags = velbeVo.Entities.EnquiryTags;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Applied at class level, so every action here requires an authenticated caller.
    /// </summary>
    [Authorize]

    public class R_EnquiriesController : ApiController
    {
        #region get other guests

        /// <summary>
        /// get the other guestss of particular enquiry
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="enCode"></param>
        /// <returns>all other guests</returns>
        public List<OtherGuest> GetOtherGuests(int temp, int enCode)
        {
            try
            {
                LoggingManager.Info("GetOtherGuests: " + enCode);
                using (var db = new velbeVoLazyDisabledEntities())
                {

                    // Returns an empty list when the enquiry has no guests; the temp argument
                    // plays no part in the query.
                    var otherGuests = db.OtherGuests.Where(x => x.enCode == enCode).ToList();
                    LoggingManager.Info("Returning: " + otherGuests.Count + " guests.");
                    return otherGuests;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged, so callers get null rather than an
            // error status.
            return null;
        }

        #endregion

        #region Get the Enquiry detail

        /// <summary>
        /// Gets the enquiry and its details
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ResponseType(typeof(Enquiry))]
        public IHttpActionResult GetEnquiry(int id)
        {
            try
            {

                LoggingManager.Info("GetEnquiry: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key, checking entities already tracked by this
                    // context before querying the database.
                    Enquiry enquiry = db.Enquiries.Find(id);
                    if (enquiry == null)
                    {
                        return NotFound();
                    }
                    // returnEnquiry is the same instance as enquiry, not a copy, so the edits
                    // below change the tracked entity; no SaveChanges follows, so they only shape
                    // the response.
                    Enquiry returnEnquiry = enquiry;

                    #region customer contact details

                    // ToUpper makes the Contains check case-insensitive, matching the IgnoreCase
                    // split, so the split yields at least two parts. For "0123 Fax: 456" the phone
                    // becomes "0123 " and the fax " 456", spaces kept; text after a second fax
                    // marker is dropped.
                    if (returnEnquiry.enCDTelephone1 != null && returnEnquiry.enCDTelephone1.ToUpper().Contains("FAX:"))
                    {
                        string[] splitCDTelphone = Regex.Split(returnEnquiry.enCDTelephone1, "fax:", RegexOptions.IgnoreCase);
                        returnEnquiry.enCDTelephone1 = splitCDTelphone[0];
                        returnEnquiry.enCDFaxNo = splitCDTelphone[1];
                    }

                    #endregion

                    #region traveller contact details

                    // Same split for the traveller's phone, filling the traveller fax field.
                    if (returnEnquiry.enTRTelephone1 != null && returnEnquiry.enTRTelephone1.ToUpper().Contains("FAX:"))
                    {
                        string[] splittr1 = Regex.Split(returnEnquiry.enTRTelephone1, "fax:", RegexOptions.IgnoreCase);
                        returnEnquiry.enTRTelephone1 = splittr1[0];
                        returnEnquiry.enTRFaxNo = splittr1[1];
                    }

                    #endregion

                    #region get city and closure city and closure country names

                    // Only codes are stored for these three places; their names are looked up so
                    // the form can show them, and PutEnquiry turns names back into codes through
                    // AddCityToEnquiry.
                    if (returnEnquiry.enEDCorrectedCityCode != null)
                        returnEnquiry.enEDCorrectedCity = CityService.GetCityName(returnEnquiry.enEDCorrectedCityCode);

                    if (returnEnquiry.enECCountryCode != null)
                        returnEnquiry.enECClosureCountry = CountryService.GetCountryName(returnEnquiry.enECCountryCode);

                    if (returnEnquiry.enECCityCode != null)
                        returnEnquiry.enECCityName = CityService.GetCityName(returnEnquiry.enECCityCode);

                    #endregion

                    #region date handling

                    // tomorrow and twohours are the fallback departure and next-action moments
                    // used when the record has no dates.
                    var datetimenow = DateTime.Now;
                    var tomorrow = DateTime.Now.AddDays(1);
                    var twohours = DateTime.Now.AddHours(2);

                    #region set arrival and departure date. if both dates are empty set arrival to today and departure to tomorrow

                    // Defaults apply only when both dates are missing: arrival today, departure
                    // tomorrow, one night. If just one date exists, only its parts are filled
                    // below and the other side's fields keep whatever the entity already held.
                    if (enquiry.enEDDateOfArrival == null && enquiry.enEDDepartureDate == null)
                    {
                        returnEnquiry.MonthOfArrival = datetimenow.Month;
                        returnEnquiry.dayOfArrival = datetimenow.Day;
                        returnEnquiry.YearOfArrival = datetimenow.Year;
                        returnEnquiry.DepartureMonth = tomorrow.Month;
                        returnEnquiry.DepartureDay = tomorrow.Day;
                        returnEnquiry.DepartureYear = tomorrow.Year;
                        returnEnquiry.enEDNights = Convert.ToInt32(1);
                    }

                    if (enquiry.enEDDateOfArrival != null)
                    {
                        var dat = enquiry.enEDDateOfArrival.Value;
                        returnEnquiry.MonthOfArrival = dat.Month;
                        returnEnquiry.dayOfArrival = dat.Day;
                        returnEnquiry.YearOfArrival = dat.Year;
                    }

                    if (enquiry.enEDDepartureDate != null)
                    {
                        var datD = enquiry.enEDDepartureDate.Value;
                        returnEnquiry.DepartureMonth = datD.Month;
                        returnEnquiry.DepartureDay = datD.Day;
                        returnEnquiry.DepartureYear = datD.Year;
                    }

                    #endregion

                    #region set last and next actioned date

                    // With neither action date stored, last action defaults to now and next action
                    // to two hours ahead; at 23:30 that puts next action on the following day,
                    // which is why its day, month and year come from twohours.
                    if (enquiry.enEDDateNextAction == null && enquiry.enEDDateLastActioned == null)
                    {
                        returnEnquiry.enEDMonthLastActioned = datetimenow.Month;
                        returnEnquiry.enEDDayLastActioned = datetimenow.Day;
                        returnEnquiry.enEDYearLastActioned = datetimenow.Year;
                        // Hour and minute are zero-padded to two digits, so 9:05 becomes "09:05";
                        // PutEnquiry parses this string back with TimeSpan.Parse, so its hh:mm
                        // shape must stay.
                        returnEnquiry.enEDLastTimeActioned = (datetimenow.Hour.ToString().Length == 1 ? ("0" + datetimenow.Hour) : datetimenow.Hour.ToString()) + ":" + (datetimenow.Minute.ToString().Length == 1 ? ("0" + datetimenow.Minute) : datetimenow.Minute.ToString());
                        returnEnquiry.enEDMonthNextActioned = twohours.Month;
                        returnEnquiry.enEDDayNextActioned = twohours.Day;
                        returnEnquiry.enEDYearNextActioned = twohours.Year;
                        returnEnquiry.enEDNextTimeActioned = (twohours.Hour.ToString().Length == 1 ? ("0" + twohours.Hour) : twohours.Hour.ToString()) + ":" + (twohours.Minute.ToString().Length == 1 ? ("0" + twohours.Minute) : twohours.Minute.ToString());

                    }

                    // A stored last-action date overrides the default above, time included;
                    // seconds are not carried into the string.
                    if (enquiry.enEDDateLastActioned != null)
                    {
                        var la = enquiry.enEDDateLastActioned.Value;
                        returnEnquiry.enEDMonthLastActioned = la.Month;
                        returnEnquiry.enEDDayLastActioned = la.Day;
                        returnEnquiry.enEDYearLastActioned = la.Year;
                        returnEnquiry.enEDLastTimeActioned = (la.Hour.ToString().Length == 1 ? ("0" + la.Hour) : la.Hour.ToString()) + ":" + (la.Minute.ToString().Length == 1 ? ("0" + la.Minute) : la.Minute.ToString());

                    }

                    // Likewise for the next action date, which ChangeStatus later compares against
                    // the current time.
                    if (enquiry.enEDDateNextAction != null)
                    {
                        var na = enquiry.enEDDateNextAction.Value;
                        returnEnquiry.enEDMonthNextActioned = na.Month;
                        returnEnquiry.enEDDayNextActioned = na.Day;
                        returnEnquiry.enEDYearNextActioned = na.Year;
                        returnEnquiry.enEDNextTimeActioned = (na.Hour.ToString().Length == 1 ? ("0" + na.Hour) : na.Hour.ToString()) + ":" + (na.Minute.ToString().Length == 1 ? ("0" + na.Minute) : na.Minute.ToString());
                    }

                    #endregion

                    #region set UTC time

                    // Blank UTC fields are filled with Utilities.GetUTCDifference(); existing
                    // values are left as they are.
                    if (String.IsNullOrWhiteSpace(returnEnquiry.enEDUTCLastActioned))
                        returnEnquiry.enEDUTCLastActioned= Utilities.GetUTCDifference();

                    if (String.IsNullOrWhiteSpace(returnEnquiry.enEDUTCNextActioned))
                        returnEnquiry.enEDUTCNextActioned = Utilities.GetUTCDifference();

                    if (String.IsNullOrWhiteSpace(returnEnquiry.enEDUTCDateAdded))
                        returnEnquiry.enEDUTCDateAdded=Utilities.GetUTCDifference();


                    #endregion

                    #endregion

                    LoggingManager.Info("Returning enquiry details : " + id);
                    return Ok(returnEnquiry);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Rounds dt up to the next whole multiple of d counted from tick zero; adding d minus one
        /// tick before the integer division lifts any remainder. With d of 15 minutes, 10:07
        /// becomes 10:15 while 10:15 stays 10:15. The result's Kind is Unspecified whatever dt's
        /// Kind was, and a zero d throws DivideByZeroException.
        /// </summary>
        private DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }

        #region Add guests

        /// <summary>
        /// add guest with particular enquiry
        /// </summary>
        /// <param name="enqRef"></param>
        /// <param name="otherGuests"></param>
        public void AddOtherGuests(int enqRef,List<OtherGuest> otherGuests)
        {
            try
            {
                LoggingManager.Info("AddOtherGuests: " + enqRef);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    foreach (var guest in otherGuests)
                    {
                        // A guest with every text field blank and no age is treated as an empty
                        // form row and skipped, so nothing is saved for it.
                        if (string.IsNullOrWhiteSpace(guest.enEDOtherTitle) && string.IsNullOrWhiteSpace(guest.enEDOtherRelationship) && string.IsNullOrWhiteSpace(guest.enEDOtherLastName) && string.IsNullOrWhiteSpace(guest.enEDOtherFirstName) && string.IsNullOrWhiteSpace(guest.enEDOtherEmailAddress) && guest.enEDOtherAge == null)
                        {
                            continue;
                        }
                        // A fresh entity is built instead of adding the posted object, taking the
                        // enquiry code from enqRef and leaving Enquiry null so Add does not pull a
                        // related enquiry graph into the context.
                        var dbGuest = new OtherGuest
                        {
                            Enquiry = null,
                            enCode = enqRef,
                            enEDOtherAge = guest.enEDOtherAge,
                            enEDOtherEmailAddress = guest.enEDOtherEmailAddress,
                            enEDOtherFirstName = guest.enEDOtherFirstName,
                            enEDOtherLastName = guest.enEDOtherLastName,
                            enEDOtherRelationship = guest.enEDOtherRelationship,
                            enEDOtherTitle = guest.enEDOtherTitle
                        };

                        db.OtherGuests.Add(dbGuest);
                    }
                    // One SaveChanges writes all kept guests together; with none kept it saves
                    // nothing. Existing guests are left in place; DeleteGuests is the method here
                    // that removes them.
                    db.SaveChanges();
                    LoggingManager.Info("AddOtherGuests completed for " + enqRef);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Unlike most actions here, the error is rethrown after logging, so a failed save,
                // or a null guest list, reaches the caller.
                throw;
            }
        }

        #endregion

        #region PUT: api/R_Enquiries/5

        /// <summary>
        /// To save enquiry details
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        [ResponseType(typeof(void))]
        public async Task<IHttpActionResult> PutEnquiry(int id, Enquiry enquiry)
        {
            try
            {
                LoggingManager.Info("Saving enquiry " + id);

                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // The route id must equal the posted enCode; a mismatch returns 400 before
                    // anything is changed.
                    if (id != enquiry.enCode)
                    {
                        return BadRequest();
                    }

                    #region adding city and country

                    // A missing city code is filled from the typed name; AddCityToEnquiry then
                    // recomputes the code from the name anyway, creating the city if the lookup
                    // finds none.
                    if (enquiry.enEDCityCode == null && !String.IsNullOrWhiteSpace(enquiry.enEDCityName))
                        enquiry.enEDCityCode = CityService.GetCityId(enquiry.enEDCityName);

                    AddCityToEnquiry(enquiry);

                    #endregion

                    #region closure date

                    // Every save stamps the local last-update time.
                    enquiry.enEDLastUpdateDateTime = DateTime.Now;
                   
                    // Close date handling runs only when a non-zero dead reason is submitted. If
                    // the stored reason is already non-zero, the stored close dates are kept, so
                    // repeated saves of a closed enquiry do not move its close date. If the stored
                    // row had no reason or 0, this save closes it and the close date becomes now.
                    if (enquiry.enECDeadReasonCode != 0 && enquiry.enECDeadReasonCode != null)
                    {
                        LoggingManager.Info("Closed Reasoncode:" + enquiry.enECDeadReasonCode);
                        var dataFromDataBase = velbeVoEntities.Enquiries.Where(x => x.enCode == enquiry.enCode)
                            .Select(x => new EnquiryTags
                            {
                                enECDeadReasonCode = x.enECDeadReasonCode,
                                enECCloseDate = x.enECCloseDate,
                                enECCloseDateUTC = x.enECCloseDateUTC
                            }).FirstOrDefault();
                        // The submitted close dates are replaced by the stored ones, so the client
                        // cannot set them directly while a reason is present.
                        enquiry.enECCloseDate = dataFromDataBase?.enECCloseDate;
                        enquiry.enECCloseDateUTC = dataFromDataBase?.enECCloseDateUTC;
                        if (dataFromDataBase == null || !dataFromDataBase.enECDeadReasonCode.HasValue ||
                            dataFromDataBase.enECDeadReasonCode == 0)
                        {
                            LoggingManager.Info("No enECDeadReasonCode is present till now");
                            enquiry.enECCloseDate = DateTime.Now;
                            enquiry.enECCloseDateUTC = Utilities.GetUTCDifference(); 
                            LoggingManager.Info("Closed Date set now For enquiry"+enquiry.enCode + ":" + enquiry.enECCloseDate);
                        }

                        LoggingManager.Info("Closed Date For enquiry"+enquiry.enCode + ":" + enquiry.enECCloseDate);
                    }

                    #endregion

                    #region remove previous specific apartment

                    // Runs before the enquiry is attached, so its own SaveChanges on the shared
                    // context writes only the property change, and its query still sees the
                    // apartment stored before this save.
                    RemovePreviousSpecificApartmentFromEnquiry(id, enquiry, velbeVoEntities);

                    #endregion

                    #region remove santafe feilds is necessary

                    // Source-specific fields are cleared on the incoming object so the later full
                    // update writes nulls to them.
                    RemoveSantafeFeildsIfNecessary(id, enquiry, velbeVoEntities);

                    #endregion

                    #region track traveller changes

                    // Must run before the save, because it compares the posted traveller fields
                    // with the values still in the database.
                    CheckWhetherTravellerDetailsChangedOrNot(id, enquiry);

                    #endregion

                    #region get budget converted currency in GBP

                    // Recomputed on every save from the current amount and currency; null when
                    // either is missing or the currency is unknown.
                    enquiry.enEDBudgetInGBP = GetCurrencyInGbp(enquiry, velbeVoEntities);

                    #endregion

                    #region datetime

                    // Arrival is rebuilt only when day, month and year are all non-zero; otherwise
                    // the submitted enEDDateOfArrival stays. An impossible date such as 31/2
                    // throws, which the outer catch turns into a null result with nothing saved.
                    if (enquiry.YearOfArrival != 0 && enquiry.MonthOfArrival != 0 && enquiry.dayOfArrival != 0)
                    {
                        enquiry.enEDDateOfArrival = new DateTime(enquiry.YearOfArrival, enquiry.MonthOfArrival, enquiry.dayOfArrival);
                    }

                    // Arrival must be set before this check because the duplicate search takes it
                    // as an argument. Comparing GetDuplicateStatus() with true treats a null flag
                    // as off.
                    if (enquiry.setPossibleDuplicatesValue == true)
                    {
                        if (GetDuplicateStatus() == true)
                        {
                            var duplicateEnquiries = CheckForDuplicatesAndHighlightTheEnquiry(enquiry.enCDEmailAddress,
                                enquiry.enTREmailAddress, enquiry.enEDCityCode, enquiry.enEDDateOfArrival);
                            string duplicateEnquiriesString =
                                Newtonsoft.Json.JsonConvert.SerializeObject(duplicateEnquiries);
                            // Matches are stored as a JSON array of enquiry codes, for example
                            // [1201,1340], and progress becomes "80"; ChangeStatus only rewrites
                            // "70", so this value survives. With no matches, progress and
                            // enDuplicates keep their submitted values.
                            if (duplicateEnquiries.Any())
                            {
                                enquiry.enProgress = "80";
                                enquiry.enDuplicates = duplicateEnquiriesString;
                            }
                        }
                    }

                    // Departure is rebuilt the same way as arrival, after the duplicate check,
                    // which does not use it.
                    if (enquiry.DepartureYear != 0 && enquiry.DepartureMonth != 0 && enquiry.DepartureDay != 0)
                    {
                        enquiry.enEDDepartureDate = new DateTime(enquiry.DepartureYear, enquiry.DepartureMonth, enquiry.DepartureDay);
                    }

                    // Nights are derived only when not supplied: arrival 1 March and departure 5
                    // March give 4. A submitted nights value is kept even if it disagrees with the
                    // dates.
                    if (enquiry.enEDNights == null && enquiry.enEDDepartureDate != null && enquiry.enEDDateOfArrival != null)
                    {
                        enquiry.enEDNights = (enquiry.enEDDepartureDate.Value - enquiry.enEDDateOfArrival.Value).Days;
                    }
                    // Action moments are built from the split parts and the hh:mm strings; "09:05"
                    // parses to 9 hours 5 minutes, 0 seconds. There is no zero check here, so
                    // missing parts or an unparsable time throw and the save returns null.
                    enquiry.enEDDateLastActioned = new DateTime(enquiry.enEDYearLastActioned, enquiry.enEDMonthLastActioned, enquiry.enEDDayLastActioned, TimeSpan.Parse(enquiry.enEDLastTimeActioned).Hours, TimeSpan.Parse(enquiry.enEDLastTimeActioned).Minutes, TimeSpan.Parse(enquiry.enEDLastTimeActioned).Seconds);
                    enquiry.enEDDateNextAction = new DateTime(enquiry.enEDYearNextActioned, enquiry.enEDMonthNextActioned, enquiry.enEDDayNextActioned, TimeSpan.Parse(enquiry.enEDNextTimeActioned).Hours, TimeSpan.Parse(enquiry.enEDNextTimeActioned).Minutes, TimeSpan.Parse(enquiry.enEDNextTimeActioned).Seconds);

                    // Logic to change status
                    enquiry.enProgress = ChangeStatus(enquiry);

                    #endregion

                    // Marks every mapped property modified, so the update writes all columns from
                    // the posted object; fields the client left out are saved as their default or
                    // null values.
                    velbeVoEntities.Entry(enquiry).State = EntityState.Modified;
                    
                    LoggingManager.Info("enquiry closed date after assigning close date"+enquiry.enECCloseDate +"for enquiry"+ enquiry.enCode);
               
                    // Writes the enquiry; the apartment change and traveller tracking row were
                    // saved earlier through their own SaveChanges calls.
                    velbeVoEntities.SaveChanges();
                    LoggingManager.Info("enquiry closed date after saving close date" + enquiry.enECCloseDate + "for enquiry" + enquiry.enCode);
                    // Indexing, source lookup and event tracking happen only after the write
                    // succeeds; a failure in any of them lands in the outer catch and returns null
                    // even though the enquiry is already saved.
                    new SolrService().AddEnquiry(enquiry.enCode);
                    string sourceName = SourceService.GetSourceName(enquiry.enEDSourceCode);
                    string eventId = "Save Enquiry";
                    Dictionary<string, string> eventProperties = new Dictionary<string, string>
                    {
                        { "User",enquiry.loggedInUser },
                        { "SourceName",sourceName },
                        { "AssignedUser",enquiry.enEDUserAssigned},
                        { "EnquiryCode",enquiry.enCode.ToString()},
                    };
                    TrackingAPI.InsertTrackingRecord(eventId, eventProperties);

                    // The workflow call has its own try, so a failure there is logged and the 204
                    // response is still returned.
                    try
                    {
                        string BtrakUrl = ConfigurationManager.AppSettings["BtrakUrl"];
                        // Skipped entirely when BtrakUrl is not configured, though the log line
                        // after this block is still written.
                        if (!string.IsNullOrEmpty(BtrakUrl))
                        {
                            using (var client = new HttpClient())
                            {
                                //BtraK Api for invoking work flow
                                string btrakAPI = "api/camundaapi/workflow-trigger";
                                client.BaseAddress = new Uri(BtrakUrl);
                                // The bearer token is read from the BtrakAccessToken app setting.
                                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + ConfigurationManager.AppSettings["BtrakAccessToken"]);
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                                // The request body is a small JSON object carrying the application
                                // name setting, the trigger names and the enquiry code, not the
                                // whole enquiry.
                                dynamic workFlowRequestModel = new System.Dynamic.ExpandoObject();
                                workFlowRequestModel.CustomApplicationName = ConfigurationManager.AppSettings["CustomApplicationName"];
                                workFlowRequestModel.CustomApplicationWorkflowTrigger = "enquiry-create,enquiry-edit";
                                workFlowRequestModel.enCode = enquiry.enCode;
                                //converting the object to JSON string
                                var jsonWorkFlowRequestModel = enquiry == null ? string.Empty : JsonConvert.SerializeObject(workFlowRequestModel, Newtonsoft.Json.Formatting.None);

                                var request = new StringContent(jsonWorkFlowRequestModel, System.Text.Encoding.UTF8, "application/json");
                                // The full address is plain string concatenation, so BtrakUrl must
                                // end with a slash for the path to join correctly.
                                var response = await client.PostAsync(new Uri(BtrakUrl + btrakAPI), request); ;


                                string responseString = await response.Content.ReadAsStringAsync();
                                // Non-success responses are logged, not thrown, so they never
                                // change the result of the save.
                                if (response.IsSuccessStatusCode)
                                {
                                    LoggingManager.Info(responseString);
                                }
                                else
                                {
                                    LoggingManager.PrintObject(response);
                                }
                            }
                        }
                        LoggingManager.Info("Work fow api triggered for enquiry with " + id);
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Info("exception occurred while triggering work flow for enquiry with id " + id);
                        LoggingManager.Error(ex);
                    }

                    LoggingManager.Info("Saving enquiry completed " + id);
                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// gets the currency in GBP term
        /// </summary>
        /// <param name="enquiry"></param>
        /// <param name="velbeVoEntities"></param>
        /// <returns></returns>
        private static decimal? GetCurrencyInGbp(Enquiry enquiry, velbeVoEntities velbeVoEntities)
        {
            // Both currency and amount must be present; the rate is cu_CurrencyGBPConversion from
            // the Currencies row whose cu_Id equals enEDBudgetCurrency.
            if (enquiry.enEDBudgetCurrency != null && enquiry.enEDBudgetAmount != null)
            {
                decimal? currencyRate =
                    velbeVoEntities.Currencies.FirstOrDefault(x => x.cu_Id == enquiry.enEDBudgetCurrency)?
                        .cu_CurrencyGBPConversion;
                if (currencyRate != null)
                {
                    // The result is amount times rate: a budget of 1000 with rate 0.85 gives 850.
                    // Convert.ToDecimal turns the stored amount into a decimal before multiplying.
                    decimal? currencyRateInGbp = currencyRate;
                    decimal? budgetAmount = enquiry.enEDBudgetAmount != null
                        ? Convert.ToDecimal(enquiry.enEDBudgetAmount)
                        : (decimal?)null;
                    if (currencyRateInGbp == null || budgetAmount == null)
                    {
                        return null;
                    }
                    else
                    {
                        return (currencyRateInGbp * budgetAmount);
                    }
                }
            }

            // Null when the currency or amount is missing or no Currencies row matches.
            return null;
        }

        /// <summary>
        /// Change the enquiry status after action
        /// </summary>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        private string ChangeStatus(Enquiry enquiry)
        {
            try
            {
                // Only progress "70" is rewritten; any other value is returned unchanged. With
                // "70" and no reason message, the status drops to "30".
                if (enquiry.enProgress == "70" && String.IsNullOrWhiteSpace(enquiry.actionRequiredStatusMessage))
                {
                    enquiry.enProgress = "30";
                }
                // Each message names the condition that set "70"; once that condition no longer
                // holds, progress returns to "30". For example, "NextAction < Current time" with a
                // next action now in the future resets it, while a next action still in the past
                // keeps "70".
                if (enquiry.enProgress == "70" && !String.IsNullOrWhiteSpace(enquiry.actionRequiredStatusMessage))
                {
                    if (enquiry.actionRequiredStatusMessage == "NextAction < Current time")
                        if (enquiry.enEDDateNextAction > DateTime.Now)
                            enquiry.enProgress = "30";

                    if (enquiry.actionRequiredStatusMessage == "Arrival date is today date")
                        if (enquiry.enEDDateOfArrival != DateTime.Today)
                            enquiry.enProgress = "30";

                    // For these messages the condition is a matching manual status; any other
                    // manual status, including null, resets progress to "30".
                    if (enquiry.actionRequiredStatusMessage == "Email Received" && enquiry.enManualStatus != "Email In")
                        enquiry.enProgress = "30";

                    if (enquiry.actionRequiredStatusMessage == "Book Now Opened" && enquiry.enManualStatus != "Book Now")
                        enquiry.enProgress = "30";

                    if (enquiry.actionRequiredStatusMessage == "Call the Client" && enquiry.enManualStatus != "Call the Client")
                        enquiry.enProgress = "30";

                    if (enquiry.actionRequiredStatusMessage == "Booking Form Received" && enquiry.enManualStatus != "Booking Form Received")
                        enquiry.enProgress = "30";

                    if (enquiry.actionRequiredStatusMessage == "Confirmed Booking" && enquiry.enManualStatus != "Confirmed Booking")
                        enquiry.enProgress = "30";
                }
                // enProgress is also written on the enquiry itself, and PutEnquiry assigns the
                // returned value back to it.
                return enquiry.enProgress;
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate status: " + ex);
            }

            // Null is returned only after an exception, and PutEnquiry would then store a null
            // progress.
            return null;
        }

        /// <summary>
        /// Gets the duplicate status
        /// </summary>
        /// <returns></returns>
        private bool? GetDuplicateStatus()
        {
            try
            {
                var velbeVoEntities = new velbeVoEntities();
                // The first DuplicatesStatus row holds the switch for duplicate checking; its flag
                // is returned as is, including null.
                var duplicatesStatus = velbeVoEntities.DuplicatesStatus.FirstOrDefault();
                if (duplicatesStatus != null)
                    return duplicatesStatus.dsDuplicateStatus;
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate status: " + ex);
            }

            // No row, or an error reading it, counts as checking switched off.
            return false;
        }

        /// <summary>
        /// Checks for duplicates and highlights the Enquiry
        /// </summary>
        /// <param name="enCDEmailAddress"></param>
        /// <param name="enTREmailAddress"></param>
        /// <param name="intCityCode"></param>
        /// <param name="datArrivalDate"></param>
        /// <returns>Lst of duplicate enquires</returns>
        private List<int?> CheckForDuplicatesAndHighlightTheEnquiry(string enCDEmailAddress, string enTREmailAddress, int? intCityCode, DateTime? datArrivalDate)
        {
            try
            {
                var velbeVoEntities = new velbeVoEntities();
                // DuplicatesSearch gets both email addresses, the city code and the arrival date
                // and yields codes of matching enquiries, materialized into a list before
                // returning.
                var listOfDuplicates = velbeVoEntities.DuplicatesSearch(enCDEmailAddress, enTREmailAddress, intCityCode, datArrivalDate);
                return listOfDuplicates.ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for duplicate enquiries: " + ex);
            }
            // Null signals a failed search, as distinct from an empty list for no matches.
            return null;
        }

        /// <summary>
        /// Check whether traveller details changed or not
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enquiry"></param>
        private void CheckWhetherTravellerDetailsChangedOrNot(int id, Enquiry enquiry)
        {
            try
            {
                LoggingManager.Info("Check Whether TravellerDetails Changed Or Not: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Loads the stored row through a separate context, so its values are the ones
                    // from before this save.
                    Enquiry dbEnquiry = db.Enquiries.FirstOrDefault(x => x.enCode == id);
                    // Each changed group appends a label with a trailing comma; with name and
                    // email changed the text is " Name, Email address,", giving "Done Changes to
                    // traveller Name, Email address, fields".
                    string strTrackingMsg = "";
                    if (dbEnquiry != null)
                    {
                        // String != is ordinal, so a change in letter case, or null versus empty
                        // text, counts as a change.
                        if (dbEnquiry.enTRCompanyName != enquiry.enTRCompanyName)
                            strTrackingMsg = " Company name,";
                        if (dbEnquiry.enTRClientGroup != enquiry.enTRClientGroup)
                            strTrackingMsg += " Client group,";
                        // Title, first and last name are reported together as one Name change; the
                        // five address lines and post code likewise form Address.
                        if (dbEnquiry.enTRTitle != enquiry.enTRTitle ||
                            dbEnquiry.enTRFirstName != enquiry.enTRFirstName ||
                            dbEnquiry.enTRLastName != enquiry.enTRLastName)
                            strTrackingMsg += " Name,";
                        if (dbEnquiry.enTRJobTitle != enquiry.enTRJobTitle)
                            strTrackingMsg += " Job title,";
                        if (dbEnquiry.enTRAddress1 != enquiry.enTRAddress1 ||
                            dbEnquiry.enTRAddress2 != enquiry.enTRAddress2 ||
                            dbEnquiry.enTRAddress3 != enquiry.enTRAddress3 ||
                            dbEnquiry.enTRAddress4 != enquiry.enTRAddress4 ||
                            dbEnquiry.enTRAddress5 != enquiry.enTRAddress5 ||
                            dbEnquiry.enTRPostCode != enquiry.enTRPostCode)
                            strTrackingMsg += " Address,";
                        if (dbEnquiry.enTREmailAddress != enquiry.enTREmailAddress)
                            strTrackingMsg += " Email address,";
                        if (dbEnquiry.enTRSkype != enquiry.enTRSkype)
                            strTrackingMsg += " Skype,";
                        if (dbEnquiry.enTRTelephone1 != enquiry.enTRTelephone1)
                            strTrackingMsg += " Telephone,";
                        if (dbEnquiry.enTRTimeZone != enquiry.enTRTimeZone)
                            strTrackingMsg += " Time zone,";
                        if (dbEnquiry.enTRCountryCode != enquiry.enTRCountryCode)
                            strTrackingMsg += " Country,";
                        if (dbEnquiry.enTRFaxNo != enquiry.enTRFaxNo)
                            strTrackingMsg += " Fax,";
                        if (dbEnquiry.enTRTASAccountOwner != enquiry.enTRTASAccountOwner)
                            strTrackingMsg += " TAS account owner,";
                        if (dbEnquiry.enTRGroupName != enquiry.enTRGroupName)
                            strTrackingMsg += " Group name,";
                        if (dbEnquiry.enTRNotes != enquiry.enTRNotes)
                            strTrackingMsg += " Sales notes";
                    }

                    // No tracking row is written when nothing changed or the stored enquiry was
                    // not found.
                    if (strTrackingMsg != "")
                    {
                        // The row is dated today with an hh:mm time and sets its next action two
                        // hours ahead, whose date moves to the next day late in the evening. It is
                        // saved at once, apart from the main save.
                        TrackingRecord tr = new TrackingRecord()
                        {
                            trenCode = enquiry.enCode,
                            trDateStamp = DateTime.Today,
                            trTimeStamp = DateTime.Now.ToString("HH:mm"),
                            trDescription = "Done Changes to traveller" + strTrackingMsg + " fields",
                            trNextActionDate = DateTime.Now.AddHours(2).Date,
                            trNextActionTime = DateTime.Now.AddHours(2).ToString("HH:mm"),
                            trUserCode = enquiry.loggedInUser,
                            trStatus = "L"
                        };
                        db.TrackingRecords.Add(tr);
                        db.SaveChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, so a tracking failure does not stop the enquiry save.
                LoggingManager.Error(ex);
            }
        }

        /// <summary>
        /// removes the santafe apartment from the previous assigned properties list.
        /// Santafe method asigns appartment directly through csv. So i need to call solr indexing.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enquiry"></param>
        /// <param name="velbeVoEntities"></param>
        private static void RemovePreviousSpecificApartmentFromEnquiry(int id, Enquiry enquiry, velbeVoEntities velbeVoEntities)
        {
            try
            {
                LoggingManager.Info("Entered into RemovePreviousSpecificApartmentFromEnquiry method in enquiries controller");
                LoggingManager.Info("Removing specific property for enquiry" + enquiry.enCode);
                // Reads just the stored apartment name before the posted value overwrites it.
                var previousApartment =
              velbeVoEntities.Enquiries.Where(x => x.enCode == id).Select(x => x.enEDSpecificApartment)
                  .FirstOrDefault();
                LoggingManager.Info("previousApartment" + previousApartment);
                // Acts only when an apartment was stored and the posted one differs, including
                // when the posted one is blank or null.
                if (!string.IsNullOrWhiteSpace(previousApartment) && previousApartment != enquiry.enEDSpecificApartment)
                {
                    LoggingManager.Info("enEDSpecificApartment" + enquiry.enEDSpecificApartment);
                    LoggingManager.Info("previousApartment" + previousApartment);
                    // The property row is matched by enquiry code and the stored apartment name;
                    // only the first match is changed.
                    var property = velbeVoEntities.Properties.FirstOrDefault(x => x.prEnCode == id && x.prName == previousApartment);
                    if (property != null)
                    {
                        LoggingManager.Info("Entered to remove specific property for enquiry" + enquiry.enCode);
                        // prCurrentProposal is set to 0 and saved at once, then
                        // SolrService.AddEnquiry is called for this enquiry, ahead of the main
                        // save.
                        property.prCurrentProposal = 0;
                        velbeVoEntities.SaveChanges();
                        new SolrService().AddEnquiry(enquiry.enCode);
                    }

                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, and the save carries on.
                LoggingManager.Error(ex.Message);
            }
        }

        /// <summary>
        /// removes the santafe fields from the enquiry if the enquiry source was not santafe
        /// </summary>
        /// <param name="id"></param>
        /// <param name="enquiry"></param>
        /// <param name="velbeVoEntities"></param>
        private static void RemoveSantafeFeildsIfNecessary(int id, Enquiry enquiry, velbeVoEntities velbeVoEntities)
        {
            try
            {
                LoggingManager.Info("Entered into remove specific feilds in enquiry if the source was not santafe");
                string sourceName = SourceService.GetSourceName(enquiry.enEDSourceCode);
                LoggingManager.Info("source name is " + sourceName);
                // Fields are cleared only when a source name is found and differs from "santafe"
                // ignoring case; a blank or unknown source keeps them.
                if (!string.IsNullOrWhiteSpace(sourceName) && sourceName.ToLower() != "santafe")
                {
                    enquiry.enSfAssigneeOfficeAddress = null;
                    enquiry.enSfBudgetAmount = null;
                    enquiry.enSfInvoiceAddress = null;
                    enquiry.enSfInvoiceEmail = null;
                    enquiry.enSfOfficeAddress = null;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex.Message);
            }
        }

        /// <summary>
        /// adds a city to the enquiry which is not present in database but manually entered in enquiry save screen
        /// </summary>
        /// <param name="enquiry"></param>
        private static void AddCityToEnquiry(Enquiry enquiry)
        {
            // All three names are looked up before any city is added.
            var enquiryCityCode = CityService.GetCityId(enquiry.enEDCityName);
            var correctedCityCode = CityService.GetCityId(enquiry.enEDCorrectedCity);
            var closureCityCode = CityService.GetCityId(enquiry.enECCityName);

            // A typed name with no match creates a new city in the enquiry's country and uses its
            // code; otherwise the lookup result, which may be null, replaces the code.
            if(enquiryCityCode == null && !string.IsNullOrWhiteSpace(enquiry.enEDCityName))
            {
                var enquiryCity = CityService.AddCity(enquiry.enEDCountryCode, enquiry.enEDCityName);
                enquiry.enEDCityCode = enquiryCity.ciCode;
            }
            else
            {
                enquiry.enEDCityCode = enquiryCityCode;
            }

            // The corrected city is also created under enEDCountryCode, not the closure country.
            if (correctedCityCode == null && !string.IsNullOrWhiteSpace(enquiry.enEDCorrectedCity))
            {
                var correctedCity = CityService.AddCity(enquiry.enEDCountryCode, enquiry.enEDCorrectedCity);
                enquiry.enEDCorrectedCityCode = correctedCity.ciCode;
            }
            else
            {
                enquiry.enEDCorrectedCityCode = correctedCityCode;
            }

            // The closure country is resolved first because a new closure city must be created
            // under that country's code.
            int? closureCountryCode = AddCountryToEnquiry(enquiry);

            if(closureCityCode == null && !string.IsNullOrWhiteSpace(enquiry.enECCityName))
            {
                var closureCity = CityService.AddCity(closureCountryCode, enquiry.enECCityName);
                enquiry.enECCityCode = closureCity.ciCode;
            }
            else
            {
                enquiry.enECCityCode = closureCityCode;
            }

        }

        /// <summary>
        /// adds a country to the database which is not present in the enquiry
        /// </summary>
        /// <param name="enquiry"></param>
        private static int? AddCountryToEnquiry(Enquiry enquiry)
        {
            // Same find-or-create pattern as the cities: an unknown non-blank name adds a country;
            // otherwise the lookup result, possibly null, becomes enECCountryCode, which is also
            // returned.
            var countryCode = CountryService.GetCountryId(enquiry.enECClosureCountry);

            if (countryCode == null && !string.IsNullOrWhiteSpace(enquiry.enECClosureCountry))
            {
                var closureCountryName = CountryService.AddCountry(enquiry.enECClosureCountry);
                enquiry.enECCountryCode = closureCountryName.coCode;
            }
            else
            {
                enquiry.enECCountryCode = countryCode;
            }

            return enquiry.enECCountryCode;
        }

        #endregion
        #region get sources is read only

        /// <summary>
        /// get the sources is read only or not
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public string GetSourceList(int temp, int sourceCode)
        {
            // The temp argument is not used; the result is the source's read-only flag as JSON
            // text, for example "true", or null when the source code is unknown.
            var source =SourceService.GetSource(sourceCode);
            if (source != null)
            {
                return JsonConvert.SerializeObject(source.soIsReadOnly);
            }
            return null;
        }

        #endregion
        #region Adding new enquiry

        /// <summary>
        /// add new enquiry details
        /// </summary>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        [ResponseType(typeof(Enquiry))]
        public IHttpActionResult PostEnquiry(Enquiry enquiry)
        {
            // Model validation runs first; an invalid model returns 400 with the model state
            // errors.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A new enquiry always starts with primary contact set to 1, whatever was posted.
            enquiry.enTRPrimaryContact = 1;

            using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                enquiry.enEDDateAdded = DateTime.Now;
                // During daylight saving time the added date is moved forward by the absolute base
                // offset hours plus one: a base offset of 0 adds 1 hour, a base offset of -5 adds
                // 6.
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    int hours = Math.Abs(TimeZoneInfo.Local.BaseUtcOffset.Hours) + 1;
                    enquiry.enEDDateAdded = enquiry.enEDDateAdded.Value.AddHours(hours);
                }
                velbeVoEntities.Enquiries.Add(enquiry);
                // The key is assigned by this save, so enCode is valid for indexing and the
                // created route only after it.
                velbeVoEntities.SaveChanges();
                new SolrService().AddEnquiry(enquiry.enCode);
            }

            // Unlike the other actions, errors here are not caught and propagate to the Web API
            // pipeline.
            return CreatedAtRoute("DefaultApi", new { id = enquiry.enCode }, enquiry);
        }

        #endregion
        #region delete enquiry

        /// <summary>
        /// delete the enquiry
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ResponseType(typeof(Enquiry))]
        public IHttpActionResult DeleteEnquiry(int id)
        {
            try
            {
                LoggingManager.Info("Delete Enquiry " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    Enquiry enquiry = db.Enquiries.Find(id);
                    // Missing ids return 404; otherwise the row is removed and the removed entity
                    // is returned in the 200 body.
                    if (enquiry == null)
                    {
                        return NotFound();
                    }

                    db.Enquiries.Remove(enquiry);
                    db.SaveChanges();

                    return Ok(enquiry);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        #endregion
        #region delete guests

        /// <summary>
        /// delete the guests of particular enquiry
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="enqRef"></param>
        /// <returns></returns>
        public IHttpActionResult DeleteGuests(int temp, int enqRef)
        {
            try
            {
                LoggingManager.Info("Delete Guests " + enqRef);

                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // All guest rows for the enquiry are loaded, removed in one batch and
                    // returned; an enquiry with no guests gives 200 with an empty list.
                    var existingGuests = db.OtherGuests.Where(x => x.enCode == enqRef).ToList();
                    db.OtherGuests.RemoveRange(existingGuests);
                    db.SaveChanges();
                    return Ok(existingGuests);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// get all enquiries based on sql query
        /// </summary>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        public List<Enquiry> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get Enquiry List of paramvalue: " + paramValue);
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // CommandTimeout is in seconds, so this query may run about 16 minutes before
                    // timing out.
                    velbeVoEntities.Database.CommandTimeout = 1000;
                    // The filter arrives URL-encoded and is decoded before SqlFilter.Parameterize
                    // turns it into a WHERE fragment plus the parameter values passed with the
                    // query.
                    paramValue = HttpUtility.UrlDecode(paramValue);
                    // Take(200) applies to the results as they are read, not to the SQL text, so
                    // the database sorts the full match set by enCode descending and the first 200
                    // rows are kept.
                    var dashboardNewEnquiries =
                        velbeVoEntities.Enquiries.SqlQuery("SELECT DISTINCT * FROM Enquiries "
                        + " WHERE " + SqlFilter.Parameterize(paramValue, out var filterParameters, typeof(Enquiry)) + " ORDER BY enCode DESC", filterParameters).AsQueryable().Take(200).ToList();
                    return dashboardNewEnquiries;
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
