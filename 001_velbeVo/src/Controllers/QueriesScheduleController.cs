/*
 * An MVC controller that lets signed-in users list, save, edit, delete, audit and manually run
 * saved enquiry-query schedules. Most actions open their own Entity Framework context, project
 * rows into entity objects and return a JSON string, and they log any exception and return null or
 * "Failure" instead of throwing. RunSchedule is the main path: it loads the saved query, copies
 * its filters into a search input, picks the result columns, gets rows through GetQueryResults,
 * renders them with GetMyTable, and queues one EmailSend row per recipient, with a CSV attachment
 * from CreateDataTable and ToCsv when asked. Admin rights come from the "Role" cookie through
 * IsAdminRole, and tracking records name the user from the "UserName" cookie. Manual runs write a
 * QueryAudit row with a success or failure text, and DeleteSchedule removes those rows together
 * with their schedule.
 */
using UserQueryResult = velbeVo.WindowsService.Entities.UserQueryResult;
using velbeVo.Entities;

namespace velbeVo.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Text;
    using System.Web.Mvc;
    using Common;
    using Dal;
    using Dal.Models;
    using Dal.Services;
    using Models;
    using Newtonsoft.Json;
    using System.Web;
    using System.Net;
    using Entities;
    using SearchLibrary.Solr.Entities;
    using SearchLibrary.Solr.Services;
    using System.Data;
    using System.IO;
    using System.Web.UI;

    /// <summary>
    /// Only authenticated users reach any action here; further role checks are made inside
    /// individual actions from cookie values, not from this attribute.
    /// </summary>
    [Authorize]
    public class QueriesScheduleController : Controller
    {
        // GET: QueriesSchedule
        public ActionResult Index()
        {
            // Index decides access from the "Role" cookie alone; a missing cookie sends the user
            // to Account/Login the same way an unlisted role does.
            HttpCookie roleCookie = Request.Cookies["Role"];
            if (roleCookie != null)
            {
                // Only the first value in the cookie's collection is used, and it is HTML-encoded
                // before comparison, so a role containing characters such as & or < would no
                // longer equal any case label below and would be redirected.
                string userRole = Server.HtmlEncode(roleCookie.Values[0]);
                switch (userRole)
                {
                    // These five labels fall through to one block that renders the view; the
                    // comparison is exact and case-sensitive, so "admin" in lower case goes to the
                    // default branch.
                    case "Admin":
                    case "SuperAdmin":
                    case "Senior Manager":
                    case "Manager":
                    case "Client Manager":
                        {
                            return View();
                        }
                    // Any other role, including an empty value, is treated like a signed-out user
                    // and redirected to the login page.
                    default:
                        return RedirectToAction("Login", "Account");
                }
            }
            // Reached only when the request carries no "Role" cookie at all.
            return RedirectToAction("Login", "Account");
        }

        /// <summary>
        /// Admin here means one of three roles, judged by RoleCookie.IsOneOf against the current
        /// request; "Manager" and "Client Manager" can open Index but are not admins for this
        /// check, so the JSON actions below limit them to their own queries and schedules.
        /// </summary>
        private bool IsAdminRole() => RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin", "Senior Manager");

        /// <summary>
        /// Returns a JSON array of objects with only UserQueryId and QueryName, sorted by name;
        /// admins get every saved query, everyone else gets the queries whose CreatedBy equals the
        /// numeric id of the user whose usCode is userCode.
        /// </summary>
        public string GetQueryNames(string userCode, string userRole)
        {
            try
            {
                LoggingManager.Info("Entering into GetQueryNames Method");
                // Each call builds and disposes its own context, so nothing is cached between
                // requests.
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    List<UserQueryEntity> queryNames;
                    if (IsAdminRole())
                    {
                        // ToList loads every UserQueries row before the projection, so the sort by
                        // QueryName runs in memory with the default culture-aware string
                        // comparison rather than the database collation.
                        queryNames =
                               db.UserQueries.ToList()
                                   .Select(x => new UserQueryEntity
                                   {
                                       UserQueryId = x.UserQueryId,
                                       QueryName = x.QueryName
                                   }).OrderBy(x => x.QueryName).ToList();
                    }
                    else
                    {
                        // Resolves the user code to its numeric id; when no user has that code,
                        // FirstOrDefault yields the default value of usID's type and the filter
                        // below uses that value as it is.
                        var user = db.Users.Where(x => x.usCode == userCode).Select(x => x.usID).FirstOrDefault();
                        // Here the CreatedBy filter is applied by the database before ToList, so
                        // only this user's queries are loaded; the projection and sort then run in
                        // memory as in the admin branch.
                        queryNames =
                           db.UserQueries.Where(x => x.CreatedBy == user).ToList()
                               .Select(x => new UserQueryEntity
                               {
                                   UserQueryId = x.UserQueryId,
                                   QueryName = x.QueryName
                               }).OrderBy(x => x.QueryName).ToList();
                    }
                    // Count is logged before serializing; an empty list is serialized as "[]"
                    // rather than returning null.
                    LoggingManager.Info("queryNames Count = " + queryNames.Count);
                    LoggingManager.Info("Exited from GetQueryNames method");
                    return JsonConvert.SerializeObject(queryNames);
                }                
            }
            catch (Exception ex)
            {
                // Any failure, from opening the context to serializing, is logged and swallowed;
                // the action then returns null, which MVC sends as an empty response body.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns a JSON array of email templates available to schedules, each carrying only its
        /// etCode and ID; RunSchedule later finds the template body by matching etCode against the
        /// schedule's qs_Template.
        /// </summary>
        public string GetTemplateNames()
        {
            try
            {                
                LoggingManager.Info("Entered into GetTemplateNames method");
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The type is upper-cased and trimmed before comparison, so a stored type of "
                    // Queries Schedule " still matches; only rows with etStatus exactly "L" are
                    // kept, and the filter runs in the database before ToList.
                    var templateNames = db.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "QUERIES SCHEDULE" && x.etStatus == "L").ToList()
                        .Select(x => new EmailTemplatesEntity
                        {
                            etCode = x.etCode,
                            ID = x.ID
                        }).ToList();
                    LoggingManager.Info("templateNames Count = " + templateNames.Count);
                    LoggingManager.Info("Exited from GetTemplateNames method");
                    return JsonConvert.SerializeObject(templateNames);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the action returns null instead of a JSON array.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Lists schedules as a JSON array for the grid; the result carries summary and recurrence
        /// text fields but not end dates or the detailed recurrence settings, which
        /// EditQueryScheduleDetails returns for one schedule.
        /// </summary>
        public string GetQueriesSchedulesDetails(string user)
        {
            try
            {                
                LoggingManager.Info("Entered into GetQueriesSchedulesDetails method");
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Non-admins have the parameter replaced by their own identity name, so the
                    // user argument only has an effect for admins.
                    user = IsAdminRole() ? user : User.Identity.Name;
                    // The comparison is with the literal text "null", not a null reference; that
                    // text selects the else branch, which returns every schedule, while a real
                    // null reference goes through the user lookup.
                    if (user != "null")
                    {
                        // userID is a nullable id that is null when no user row has this code; the
                        // schedules are then filtered against that null value.
                        var userID = db.Users.FirstOrDefault(x => x.usCode == user)?.usID;

                        // Select runs before ToList, so the projection into QueryScheduleEntity is
                        // translated to SQL and only these columns are read.
                        var schedulesDetails = db.QueriesSchedules.Where(x => x.qs_UserCode == userID).Select(x => new QueryScheduleEntity
                        {
                            qs_ID = x.qs_ID,
                            qs_ScheduleName = x.qs_ScheduleName,
                            qs_QueryId = x.qs_QueryId,
                            qs_QueryName = x.qs_QueryName,
                            qs_Email = x.qs_Email,
                            qs_TemplateId = x.qs_TemplateId,
                            qs_Template = x.qs_Template,
                            qs_FileType = x.qs_FileType,
                            qs_StartTime = x.qs_StartTime,
                            qs_StartDate = x.qs_StartDate,
                            qs_dailyText = x.qs_dailyText,
                            qs_weeklyText = x.qs_weeklyText,
                            qs_monthlyText = x.qs_monthlyText,
                            qs_YearlyText = x.qs_YearlyText,
                            qs_rangeOfRecurrenceText = x.qs_rangeOfRecurrenceText

                        }).ToList();
                        LoggingManager.Info("schedulesDetails Count = " + schedulesDetails.Count);
                        LoggingManager.Info("Exited from GetQueriesSchedulesDetails method");
                        return JsonConvert.SerializeObject(schedulesDetails);
                    }
                    else
                    {
                        // Same projection as above with no owner filter, so every schedule in the
                        // table is returned.
                        var schedulesDetails = db.QueriesSchedules.Select(x => new QueryScheduleEntity
                        {
                            qs_ID = x.qs_ID,
                            qs_ScheduleName = x.qs_ScheduleName,
                            qs_QueryId = x.qs_QueryId,
                            qs_QueryName = x.qs_QueryName,
                            qs_Email = x.qs_Email,
                            qs_TemplateId = x.qs_TemplateId,
                            qs_Template = x.qs_Template,
                            qs_FileType = x.qs_FileType,
                            qs_StartTime = x.qs_StartTime,
                            qs_StartDate = x.qs_StartDate,
                            qs_dailyText = x.qs_dailyText,
                            qs_weeklyText = x.qs_weeklyText,
                            qs_monthlyText = x.qs_monthlyText,
                            qs_YearlyText = x.qs_YearlyText,
                            qs_rangeOfRecurrenceText = x.qs_rangeOfRecurrenceText

                        }).ToList();
                        LoggingManager.Info("schedulesDetails Count = " + schedulesDetails.Count);
                        LoggingManager.Info("Exited from GetQueriesSchedulesDetails method");
                        return JsonConvert.SerializeObject(schedulesDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception; the caller receives an empty response instead of
            // JSON.
            return null;
        }

        /// <summary>
        /// Inserts the posted schedule when its qs_ID is 0 and otherwise overwrites the stored row
        /// with the same id; the date parts posted separately are combined into qs_StartDate and
        /// qs_EndDate first. Returns the text "Success" or "Failure".
        /// </summary>
        public string SaveQuerySchedule(QueriesSchedule scheduleObject)
        {
            try
            {
                LoggingManager.Info("Entered into SaveQuerySchedule method");
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    DateTime? startDate;
                    // qs_User carries a user code from the request; it is turned into the numeric
                    // id stored in qs_UserCode, which becomes null when no user has that code.
                    // When qs_User is null, qs_UserCode keeps whatever value was bound from the
                    // request.
                    if (scheduleObject.qs_User != null)
                    {
                        int? user1 = db.Users.FirstOrDefault(x => x.usCode == scheduleObject.qs_User)?.usID;
                        scheduleObject.qs_UserCode = user1;
                    }
                    // The created timestamp is reset to server local time on every save, updates
                    // included.
                    scheduleObject.qs_createdDateTime = DateTime.Now;
                    // A zero id is the marker for a new schedule; any other value is treated as an
                    // existing row.
                    if (scheduleObject.qs_ID == 0)
                    {
                        // A date is built only when year, month and day are all non-zero; if any
                        // part is zero, the bound qs_StartDate is left untouched. Invalid
                        // combinations, such as month 2 with day 30, make the DateTime constructor
                        // throw ArgumentOutOfRangeException, which the outer catch turns into
                        // "Failure".
                        if (scheduleObject.qs_StartYear != 0 && scheduleObject.qs_StartMonth != 0 && scheduleObject.qs_StartDay != 0)
                        {
                            // The resulting date is at midnight with an unspecified kind, so any
                            // time of day lives only in qs_StartTime.
                            startDate = new DateTime(scheduleObject.qs_StartYear, scheduleObject.qs_StartMonth, scheduleObject.qs_StartDay);
                            scheduleObject.qs_StartDate = startDate;
                        }
                        // End date follows the same all-parts-non-zero rule and the same failure
                        // on impossible dates as the start date.
                        if (scheduleObject.qs_EndYear != 0 && scheduleObject.qs_EndMonth != 0 && scheduleObject.qs_EndDay != 0)
                        {
                            DateTime? endDate = new DateTime(scheduleObject.qs_EndYear, scheduleObject.qs_EndMonth, scheduleObject.qs_EndDay);
                            scheduleObject.qs_EndDate = endDate;
                        }
                        // Add marks the whole object graph as new; nothing is written until
                        // SaveChanges below.
                        db.QueriesSchedules.Add(scheduleObject);
                    }
                    else
                    {
                        // The update branch repeats the same date assembly so both paths store
                        // identical date values for the same input.
                        if (scheduleObject.qs_StartYear != 0 && scheduleObject.qs_StartMonth != 0 && scheduleObject.qs_StartDay != 0)
                        {
                            startDate = new DateTime(scheduleObject.qs_StartYear, scheduleObject.qs_StartMonth, scheduleObject.qs_StartDay);
                            scheduleObject.qs_StartDate = startDate;
                        }
                        if (scheduleObject.qs_EndYear != 0 && scheduleObject.qs_EndMonth != 0 && scheduleObject.qs_EndDay != 0)
                        {
                            DateTime? endDate = new DateTime(scheduleObject.qs_EndYear, scheduleObject.qs_EndMonth, scheduleObject.qs_EndDay);
                            scheduleObject.qs_EndDate = endDate;
                        }
                        // Setting the state to Modified attaches the posted object and marks every
                        // mapped property as changed, so any column the request did not supply is
                        // overwritten with its default or null rather than keeping the stored
                        // value.
                        db.Entry(scheduleObject).State = System.Data.Entity.EntityState.Modified;
                    }
                    // One SaveChanges commits either the insert or the update; no tracking record
                    // is written if it throws.
                    db.SaveChanges();
                    // The tracking event is named "QuerySchedule Create" for both inserts and
                    // updates, and it uses qs_User as posted, not the signed-in identity.
                    TrackingAPI.InsertTrackingRecord("QuerySchedule Create", new Dictionary<string, string>
                        {
                            {"User", scheduleObject.qs_User },
                            {"TemplateType", scheduleObject.qs_Template},
                            {"QueryName", scheduleObject.qs_QueryName},
                            {"ScheduleName", scheduleObject.qs_ScheduleName }
                        });
                    LoggingManager.Info("Exited from SaveQuerySchedule method");
                    return "Success";
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return "Failure";
        }

        /// <summary>
        /// Deletes one schedule and its audit rows, returning the removed schedule as JSON; a
        /// missing schedule, a caller who is neither admin nor owner, or an error all give null.
        /// </summary>
        public string DeleteSchedule(int id)
        {
            try
            {                
                LoggingManager.Info("Entered into DeleteSchedule method");
                LoggingManager.Info("Schedule id: " + id);
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Audits are loaded and marked for removal before the permission check, but
                    // nothing is written unless SaveChanges runs in the permitted branch;
                    // otherwise the context is disposed and both the audits and the schedule stay.
                    List<QueryAudit> queryAudits = db.QueryAudits.Where(x => x.au_QueryScheduleId == id).ToList();
                    db.QueryAudits.RemoveRange(queryAudits);
                    var schedule = db.QueriesSchedules.FirstOrDefault(x => x.qs_ID == id);
                    var signedInUser = User.Identity.Name;
                    // Ownership means a Users row whose usCode equals the signed-in identity name
                    // and whose usID equals the schedule's qs_UserCode; admins skip that lookup
                    // because of the short-circuiting ||.
                    if (schedule != null && (IsAdminRole() || db.Users.Any(x => x.usCode == signedInUser && x.usID == schedule.qs_UserCode)))
                    {
                        db.QueriesSchedules.Remove(schedule);
                        // This single SaveChanges commits the audit removals and the schedule
                        // removal together.
                        db.SaveChanges();
                        // The tracking record names the user from the "UserName" cookie rather
                        // than the identity; with no cookie, the deletion still succeeds but
                        // nothing is tracked.
                        HttpCookie userNameCookie = Request.Cookies["UserName"];
                        if (userNameCookie != null)
                        {
                            string user = Server.HtmlEncode(userNameCookie.Values[0]);
                            TrackingAPI.InsertTrackingRecord("QuerySchedule Delete", new Dictionary<string, string>
                        {      
                            {"User", user },
                            {"TemplateType", schedule.qs_Template},
                            {"QueryName", schedule.qs_QueryName},
                            {"ScheduleName", schedule.qs_ScheduleName }
                        });
                        }
                        LoggingManager.Info("Exited from DeleteSchedule method");
                        // The removed entity still holds its values in memory after SaveChanges,
                        // so they can be serialized back to the caller.
                        return JsonConvert.SerializeObject(schedule);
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
        /// Returns the run history of one schedule as a JSON array of run time and log text, and
        /// writes an "Audited QuerySchedule" tracking record when the "UserName" cookie is present.
        /// </summary>
        public string ShowAuditDetails(int id)
        {
            try
            {                
                LoggingManager.Info("Entered into ShowAuditDetails method");
                LoggingManager.Info("Schedule id: " + id);
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Only two columns are projected in SQL, and no ordering is applied, so rows
                    // arrive in whatever order the database returns them.
                    var queryAudits = db.QueryAudits.Where(x => x.au_QueryScheduleId == id).Select(x => new QueryAuditEntity
                    {
                        au_RunDateTime = x.au_RunDateTime,
                        au_Log = x.au_Log

                    }).ToList();
                    HttpCookie userNameCookie = Request.Cookies["UserName"];
                    if (userNameCookie != null)
                    {
                        // A separate lookup for the query name; it is null when the schedule id no
                        // longer exists, and the tracking record is still written with that null.
                        string queryName = db.QueriesSchedules.FirstOrDefault(x => x.qs_ID == id)?.qs_QueryName;
                        string userName = Server.HtmlEncode(userNameCookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord("Audited QuerySchedule", new Dictionary<string, string>
                        {
                            {"User", userName },
                            {"QueryName", queryName}
                        });
                    }
                    LoggingManager.Info("Exited from ShowAuditDetails method");
                    // An unknown id gives an empty JSON array, not null.
                    return JsonConvert.SerializeObject(queryAudits);
                }              
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Runs one schedule on demand: rebuilds the saved search, fetches matching enquiries,
        /// formats them into the chosen email template and queues one outgoing email per recipient,
        /// optionally with a CSV attachment, then records the run in QueryAudit. Returns "Success",
        /// "Failure" when the failure audit was saved, or null when even that failed.
        /// </summary>
        public string RunSchedule(string fromAddress, QueryScheduleEntity scheduleObject, string user)
        {
            try
            {
                // The log texts say GetQueryDetails although they come from this method, so log
                // searches for runs must use that name.
                LoggingManager.Info("Entered into GetQueryDetails method");
                LoggingManager.Info("query name: " + scheduleObject.qs_QueryName);
                // queryId is never reassigned, so SearchText receives the value set here on every
                // run.
                string queryId = "";
                int pageNumber = 0;
                
                // One page of up to 200000 enquiries is requested; results beyond that page are
                // not fetched by this method.
                int defaultPageSize = 200000;
                LoggingManager.Info("page size :" + defaultPageSize);
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Prefers the query with this name created by the schedule's owner and falls
                    // back to any query with the same name, so when two users share a query name
                    // the owner's copy wins.
                    var queryObj = db.UserQueries.FirstOrDefault(x => x.QueryName == scheduleObject.qs_QueryName && x.CreatedBy == scheduleObject.qs_UserCode)
                        ?? db.UserQueries.FirstOrDefault(x => x.QueryName == scheduleObject.qs_QueryName);
                    // When no query has this name, everything up to the audit is skipped: no
                    // search, no emails, and the audit below is written with the success text.
                    if (queryObj != null)                    
                    {
                        // Copies the saved query's filters one by one into the search input
                        // consumed by EnquirySearchService in GetQueryResults.
                        var enquirySearchInputEntity = new EnquirySearchInputEntity();
                        enquirySearchInputEntity.SearchText = queryId;
                        enquirySearchInputEntity.QueryName = queryObj.QueryName;
                        enquirySearchInputEntity.enCode = queryObj.enCode;
                        enquirySearchInputEntity.usFullName = queryObj.usFullName;
                        enquirySearchInputEntity.enEDSpecialInterest = queryObj.enEDSpecialInterest;
                        // The saved country is stored by name and converted to an id through
                        // CountryService; a null name becomes 0 without a lookup.
                        enquirySearchInputEntity.enEDCountryCode = queryObj.coName != null ? CountryService.GetCountryId(queryObj.coName) : 0;
                        enquirySearchInputEntity.enEDCityName = queryObj.ciDescription;
                        // The city id is derived from the city description through CityService,
                        // with 0 when the description is null; the description itself is also
                        // passed as enEDCityName.
                        enquirySearchInputEntity.enEDCityCode = queryObj.ciDescription != null ? CityService.GetCityId(queryObj.ciDescription) : 0;
                        enquirySearchInputEntity.correctedCiDescription = queryObj.correctedCiDescription;
                        enquirySearchInputEntity.enEDDateOfArrivalFrom = queryObj.enEDDateOfArrivalFrom;
                        enquirySearchInputEntity.enEDDateOfArrivalTo = queryObj.enEDDateOfArrivalTo;
                        enquirySearchInputEntity.enEDDepartureDateFrom = queryObj.enEDDepartureDateFrom;
                        enquirySearchInputEntity.enEDDepartureDateTo = queryObj.enEDDepartureDateTo;
                        enquirySearchInputEntity.enEDDateClosedFrom = queryObj.enEDDateClosedFrom;
                        enquirySearchInputEntity.enEDDateClosedTo = queryObj.enEDDateClosedTo;
                        // The saved lower bound for nights is passed as enEDNights, paired with
                        // enEDNightsTo as the upper bound.
                        enquirySearchInputEntity.enEDNights = queryObj.enEDNightsFrom;
                        enquirySearchInputEntity.enEDNightsTo = queryObj.enEDNightsTo;
                        // Budget category and dead reason codes are turned to text and resolved
                        // back to codes through their services before searching.
                        enquirySearchInputEntity.enEDBudgetCategoryCode = BudgetCategoryService.GetBudgetCategoryCode((queryObj.enEDBudgetCategoryCode).ToString());
                        enquirySearchInputEntity.enECDeadReasonCode = DeadReasonService.GetDeadReasonCode((queryObj.enECDeadReasonCode).ToString());
                        enquirySearchInputEntity.enClientName = queryObj.enClientName;
                        enquirySearchInputEntity.enCDCompanyName = queryObj.enCDCompanyName;
                        enquirySearchInputEntity.enFullName = queryObj.enEDLeadPassengerName;
                        enquirySearchInputEntity.enEDSourceCode = queryObj.soDescription;
                        enquirySearchInputEntity.enCDClientGroupDescription =(queryObj.enCDClientGroup).ToString();
                        // Each nullable status flag collapses to false when unset: null gives
                        // false, true gives true, false gives false.
                        enquirySearchInputEntity.enNewStatus = queryObj.enNewStatus != null && queryObj.enNewStatus.Value;
                        enquirySearchInputEntity.enActionedStatus = queryObj.enActionedStatus != null && queryObj.enActionedStatus.Value;
                        enquirySearchInputEntity.enAssignedStatus = queryObj.enAssignedStatus != null && queryObj.enAssignedStatus.Value;
                        enquirySearchInputEntity.enClosedStatus = queryObj.enClosedStatus != null && queryObj.enClosedStatus.Value;
                        enquirySearchInputEntity.enPossibleDuplicatesStatus = queryObj.enPossibleDuplicatesStatus != null && queryObj.enPossibleDuplicatesStatus.Value;
                        enquirySearchInputEntity.enActionRequiredStatus = queryObj.enActionRequiredStatus != null && queryObj.enActionRequiredStatus.Value;
                        enquirySearchInputEntity.enEDDateAddedFrom = queryObj.enEDDateAddedFrom;
                        enquirySearchInputEntity.enEDDateAddedTo = queryObj.enEDDateAddedTo;
                        enquirySearchInputEntity.enManualStatus = queryObj.enManualStatus;
                        enquirySearchInputEntity.enArrivalDays = queryObj.enArrivalDays;
                        enquirySearchInputEntity.enArrivalValue = queryObj.enArrivalValue;
                        enquirySearchInputEntity.enArrivalDate = queryObj.enArrivalDate;
                        enquirySearchInputEntity.enDepartureDays = queryObj.enDepartureDays;
                        enquirySearchInputEntity.enDepartureValue = queryObj.enDepartureValue;
                        enquirySearchInputEntity.enClosedDateValue = queryObj.enClosedDateValue;
                        enquirySearchInputEntity.enClosedDays = queryObj.enClosedDays;
                        enquirySearchInputEntity.enClosedDate = queryObj.enClosedDate;
                        enquirySearchInputEntity.enDateAddedDays = queryObj.enDateAddedDays;
                        enquirySearchInputEntity.enDateAddedvalue = queryObj.enDateAddedvalue;
                        enquirySearchInputEntity.enDateAddedDate = queryObj.enDateAddedDate;
                        enquirySearchInputEntity.propertyName = queryObj.propertyName;
                        enquirySearchInputEntity.privateNotes = queryObj.privateNotes;
                        enquirySearchInputEntity.enEDBudgetAmountFrom = queryObj.enEDBudgetAmountFrom;
                        enquirySearchInputEntity.enEDBudgetAmountTo = queryObj.enEDBudgetAmountTo;
                        enquirySearchInputEntity.enEDBudgetValue = queryObj.enEDBudgetValue;
                        enquirySearchInputEntity.enEDBudgetAmount = queryObj.enEDBudgetAmount;
                        enquirySearchInputEntity.enEDSourceStatus = queryObj.enEDSourceStatus;
                        enquirySearchInputEntity.enEDRMC = queryObj.enEDRMC;
                        enquirySearchInputEntity.enEmployeeID = queryObj.enEmployeeID;
                        enquirySearchInputEntity.enDepartureDate = queryObj.enDepartureDate;
                        enquirySearchInputEntity.enECAvailabilityReason = queryObj.enECAvailabilityReason;
                        enquirySearchInputEntity.enECLowestOfferedRate = queryObj.enECLowestOfferedRate;
                        enquirySearchInputEntity.enECHighestOfferedRate = queryObj.enECHighestOfferedRate;
                        enquirySearchInputEntity.enECOfferedCurrency = queryObj.enECOfferedCurrency;
                        enquirySearchInputEntity.UserQueryId = queryObj.UserQueryId;
                        // With pageNumber 0 and page size 200000 this is 0 / 200000 + 1 = 1, so
                        // the search asks for page one.
                        enquirySearchInputEntity.RequestingPageNumber = pageNumber / defaultPageSize + 1;
                        enquirySearchInputEntity.EnquiriesPerPage = defaultPageSize;

                        // Loads the columns saved for this query, copying only ColumnSelected into
                        // new objects; the list's order decides the column order of the email
                        // table and CSV.
                        var selectedColumnList = db.SelectedColumns
                            .Where(y => y.UserQueryId == enquirySearchInputEntity.UserQueryId).Select(z =>
                            new SelectedColumns()
                            {
                                ColumnSelected = z.ColumnSelected
                            }).ToList();

                        // Extra time columns are gathered in a separate list because adding to
                        // selectedColumnList while the foreach enumerates it would throw
                        // InvalidOperationException.
                        var selectedColumns = new List<SelectedColumns>();
                        foreach (var columns in selectedColumnList)
                        {
                            // Each of four date columns gets a matching time column; for example a
                            // saved list of enCode and enEDDateAdded becomes enCode,
                            // enEDDateAdded, enEDAddedTime after the AddRange below, with every
                            // added time column at the end rather than beside its date.
                            if (columns.ColumnSelected == "enEDDateAdded")
                            {
                                var selectedColumn = new SelectedColumns
                                {
                                    ColumnSelected = "enEDAddedTime"
                                };

                                selectedColumns.Add(selectedColumn);
                            }
                            if (columns.ColumnSelected == "enEDDateNextAction")
                            {
                                var selectedColumn = new SelectedColumns
                                {
                                    ColumnSelected = "enEDNextActionTime"
                                };

                                selectedColumns.Add(selectedColumn);
                            }
                            if (columns.ColumnSelected == "enEDDateLastAction")
                            {
                                var selectedColumn = new SelectedColumns
                                {
                                    ColumnSelected = "enEDDateLastActionTime"
                                };

                                selectedColumns.Add(selectedColumn);
                            }
                            if (columns.ColumnSelected == "enECCloseDate")
                            {
                                var selectedColumn = new SelectedColumns
                                {
                                    ColumnSelected = "enECCloseTime"
                                };

                                selectedColumns.Add(selectedColumn);
                            }                           
                        }

                        // Time columns are appended only after enumeration has finished.
                        selectedColumnList.AddRange(selectedColumns);

                        // An empty selection falls back to a fixed default list that already
                        // contains the time columns, so the pairing above is not needed for it.
                        if (selectedColumnList.Count == 0)
                        {
                            selectedColumnList = new List<SelectedColumns>
                        {
                            new SelectedColumns
                        {
                            // Every name here becomes a column header and is looked up in
                            // GetValueOfColumn; a name that has no branch there fills its cells
                            // with the text "not found".
                            ColumnSelected = "enCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "usFullName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enFullName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "clCompanyName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enClientName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "coName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "ciDescription"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "correctedCiDescription"
                        },

                            new SelectedColumns
                        {
                            ColumnSelected = "enEDSpecialInterest"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDCountryCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDCityCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDClientCode"
                        },
                        new SelectedColumns
                        {
                            ColumnSelected = "clClientGroup"
                        },

                            new SelectedColumns
                        {
                            ColumnSelected = "enEDBudgetCategoryCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDSourceCode"
                        },

                            new SelectedColumns
                        {
                            ColumnSelected = "enECDeadReasonCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disDateOfArrival"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "isoDateArrival"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDNights"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enProgress"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disProgressClass"
                        },
                       new SelectedColumns
                        {
                            ColumnSelected = "disProgressWord"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disChecked"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disCheckedClass"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDUserAssigned"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDateAdded"
                        },
                           new SelectedColumns
                        {
                            ColumnSelected = "enEDAddedTime"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDNextActionTime"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDateLastActionTime"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDateOfArrival"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "wlCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "wlName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTimeNextAction"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disDepartureDate"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDCompanyName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "soDescription"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDClientGroupName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "bcDescription"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "drReason"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enECCloseDate"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enECCloseTime"
                        },

                             new SelectedColumns
                        {
                            ColumnSelected = "enEDLeadPassengerName"
                        },
                             new SelectedColumns
                        {
                            ColumnSelected = "disDateAdded"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disDateLastAction"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "disNextAction"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enPrimaryContactName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enPrimarySalutation"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDJobTitle"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDTelephone1"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDSkype"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDCountryName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDTimeZone"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDFaxNo"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDEmailAddress"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDAddress1"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDAddress2"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDAddress3"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDAddress4"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDAddress5"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDState"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDPostCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDTASAccountOwner"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDGroupContact"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enCDNotes"
                        },

                            new SelectedColumns
                        {
                            ColumnSelected = "enTRClientGroupName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRTitle"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRFirstName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRMiddleName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRLastName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRCompanyName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRJobTitle"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRTelephone1"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRSkype"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRTimeZone"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRCountryName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRFaxNo"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTREmailAddress"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRAddress1"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRAddress2"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRAddress3"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRAddress4"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRAddress5"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRPostCode"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRTASAccountOwner"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enTRNotes"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTimeAdded"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDSpecificApartment"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDMaxDistance"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDesiredLocation"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDesiredLocationInfo"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDOrderRef"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTripType"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "atDescription"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTimeOfArrival"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1PrimaryContact"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1Title"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1FirstName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1LastName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1Age"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1EmailAddress"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED1Relationship"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2Title"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2FirstName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2LastName"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2Age"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2EmailAddress"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enED2Relationship"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTotalPassengers"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDPreferredContact"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDComments"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDNoAdultPassengers"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDNoChildren"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDChildrensAges"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDoubleBedroom"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDTwinBedroom"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDSingleBedroom"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDExtraBeds"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDateNextAction"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDateLastAction"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDDepartureDate"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enECFiveStarRef"
                        },
                            new SelectedColumns
                        {
                            ColumnSelected = "enEDBudgetInGBP"
                        }

                        };
                        }                        
                        // Runs the search and builds one dynamic row per enquiry with the selected
                        // columns; a null result on error flows into the formatting calls below,
                        // which catch their own exceptions and return null.
                        var userQueryResult = GetQueryResults(enquirySearchInputEntity, user, selectedColumnList);

                        // When formatting fails this is null, and String.Replace treats a null
                        // replacement as empty, so the placeholder is simply removed from the
                        // body.
                        var htmlFormattedData = GetMyTable(userQueryResult);

                        // The whole HTML table is written to the log, so log size grows with the
                        // result size.
                        LoggingManager.Info("htmlFormattedData: " + htmlFormattedData);
                        // The template is found by etCode equal to the schedule's qs_Template, and
                        // every "##Data##" in it is replaced by the table; the body is null when
                        // no template has that code.
                        var bodyText = db.EmailTemplates.FirstOrDefault(x => x.etCode == scheduleObject.qs_Template)?.etTemplate.Replace("##Data##", htmlFormattedData);

                        if (bodyText != null)
                        {
                            // The body is cut to its first 50000 characters, for example a
                            // 62000-character body keeps 50000, which can end mid-tag or mid-row.
                            if (bodyText.Length > 50000)
                            {
                                bodyText = bodyText.Substring(0, 50000);
                            }
                        }
                        // Recipients are comma-separated and trimmed, so "first , second" gives
                        // two entries; a trailing comma yields an empty entry that still gets its
                        // own email row, and a null qs_Email throws into the catch below.
                        string[] recipientList = scheduleObject.qs_Email.Split(',').Select(sValue => sValue.Trim()).ToArray();

                        // The comparison is exact, so any value other than "CSV", including "csv",
                        // sends the body only.
                        if (scheduleObject.qs_FileType == "CSV")
                        {
                            var blobService = new BlobService();
                            LoggingManager.Info("qs_FileType: " + scheduleObject.qs_FileType);
                            // Writes the CSV under the application's Uploads folder and returns
                            // its full path, or null when building or writing failed.
                            string csvPath = CreateDataTable(userQueryResult, scheduleObject.qs_ScheduleName);
                            // Copies the local file into the site's emailattachments folder and
                            // returns just its file name, for example "<schedule name>.csv", which
                            // names both the blob and the attachment rows.
                            string attachmentFileName = ReadDataFromUrl(csvPath);                            
                            // The file bytes are read from the local CSV path and uploaded under
                            // the bare file name, so schedules with the same name share one blob
                            // name.
                            blobService.Upload(attachmentFileName, System.IO.File.ReadAllBytes(csvPath));
                            try
                            {
                                // The local CSV is removed after upload; a failed delete is only
                                // logged so the emails are still queued, and the copy in
                                // emailattachments is kept.
                                System.IO.File.Delete(csvPath);
                            }
                            catch (Exception ex)
                            {
                                LoggingManager.Info("File not deleted, due to: " + ex.Message);
                            }                            
                            // Each recipient needs two SaveChanges: the first assigns the
                            // EmailSend ID that the attachment row references through seID.
                            foreach (string recipient in recipientList)
                            {
                                
                                // seAttachments "1" marks this message as carrying an attachment,
                                // whose details are in the attachment row below; seDateSent is the
                                // queue time on the server clock.
                                var insertInEmailSend = new EmailSend
                                {
                                    seFrom = fromAddress,
                                    seDisplayTo = recipient,
                                    seTo = recipient,
                                    seSubject = "[velbeVo report] " + scheduleObject.qs_ScheduleName,
                                    seBody = bodyText,
                                    seDateSent = DateTime.Now,
                                    seAttachments = "1"
                                };
                                db.EmailSends.Add(insertInEmailSend);
                                db.SaveChanges();
                                LoggingManager.Info("Inserted data into email send table");
                                // Both the path and the file name hold the bare file name produced
                                // by ReadDataFromUrl.
                                var insertInEmailSendAttachments = new EmailSendAttachment
                                {
                                    seID = insertInEmailSend.ID,
                                    seAttachmentsFullPath = attachmentFileName,
                                    seAttachmentsFileName = attachmentFileName
                                };
                                db.EmailSendAttachments.Add(insertInEmailSendAttachments);
                                db.SaveChanges();
                                LoggingManager.Info("Inserted data into email send attachments table");
                            }
                        }
                        else
                        {
                            // Without a CSV, each recipient gets one EmailSend row carrying the
                            // same HTML body and no attachment flag.
                            foreach (string recipient in recipientList)
                            {       
                                var insertInEmailSend = new EmailSend
                                {
                                    seFrom = fromAddress,
                                    seDisplayTo = recipient,
                                    seTo = recipient,
                                    seSubject = "[velbeVo report] " + scheduleObject.qs_ScheduleName,
                                    seBody = bodyText,
                                    seDateSent = DateTime.Now
                                };
                                db.EmailSends.Add(insertInEmailSend);                                
                                // Saving per recipient means rows queued for earlier recipients
                                // stay stored if a later save fails.
                                db.SaveChanges();
                                LoggingManager.Info("Inserted data into email send table");
                            }
                        }
                    }

                    // The success audit is written whether or not a query was found; au_ManualRun
                    // true marks runs started through this controller.
                    var queryAudit = new QueryAudit();
                    queryAudit.au_RunDateTime = DateTime.Now;
                    queryAudit.au_QueryScheduleId = scheduleObject.qs_ID;
                    queryAudit.au_Log = "Query has been run successfully";
                    queryAudit.au_ManualRun = true;
                    db.QueryAudits.Add(queryAudit);
                    LoggingManager.Info("Inserted data into QueryAudit table");
                    db.SaveChanges();
                    // The tracking record is written only when the "UserName" cookie exists; it
                    // does not affect the result.
                    HttpCookie userNameCookie = Request.Cookies["UserName"];
                    if (userNameCookie != null)
                    {
                        string userName = Server.HtmlEncode(userNameCookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord("QuerySchedule Run", new Dictionary<string, string>
                        {                        
                            {"User", userName },                      {"TemplateType", scheduleObject.qs_Template},
                            {"QueryName", scheduleObject.qs_QueryName},
                            {"ScheduleName", scheduleObject.qs_ScheduleName }
                        });
                    }
                    LoggingManager.Info("Exited from GetQueryDetails method");
                    return "Success";
                }
            }                        
            catch (Exception ex)
            {
                // The first context is already disposed by its using block when the exception
                // lands here, so a fresh one is opened to store the failure audit.
                try
                {
                    using (var db = new Dal.velbeVoLazyDisabledEntities())
                    {
                        LoggingManager.Error("Entered into catch block");
                        LoggingManager.Error(ex);
                        QueryAudit queryAudit = new QueryAudit();
                        queryAudit.au_RunDateTime = DateTime.Now;
                        queryAudit.au_QueryScheduleId = scheduleObject.qs_ID;
                        queryAudit.au_Log = "Query running failed";
                        queryAudit.au_ManualRun = true;
                        db.QueryAudits.Add(queryAudit);
                        db.SaveChanges();
                        // "Failure" is returned only after the failure audit has been saved.
                        return "Failure";
                    }
                }
                catch (Exception ex1)
                {
                    // If even the failure audit cannot be saved, both errors end in the log and
                    // the method falls through to return null.
                    LoggingManager.Error(ex1);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the file at blobUrl and writes a copy into ~/velbeVoImages/emailattachments,
        /// returning the file name; it is called with a local file path, which WebClient accepts as
        /// a file address.
        /// </summary>
        private string ReadDataFromUrl(string blobUrl)
        {
            // Path.GetFileName returns null only for null input, so the null return below happens
            // only when the CSV path itself was null.
            string fileName = Path.GetFileName(blobUrl);
            
            if (fileName != null)
            {
                // DownloadData reads the whole file into memory before it is written out again.
                byte[] data = new WebClient().DownloadData(blobUrl);
                string diskPath = "~/velbeVoImages/emailattachments/" + Path.GetFileName(fileName);
                // MapPath needs HttpContext.Current, so this only works during a web request;
                // WriteAllBytes overwrites any earlier file with the same name.
                System.IO.File.WriteAllBytes(System.Web.HttpContext.Current.Server.MapPath(diskPath), data);
                return fileName;
            }
            return null;
        }

        /// <summary>
        /// Converts the dynamic result rows into a string-typed DataTable with one column per
        /// header, then writes it as a CSV named after the schedule under the Uploads folder and
        /// returns the full path, or null on any error.
        /// </summary>
        public string CreateDataTable(UserQueryResult userQueryResult, string scheduleName)
        {
            try
            {
                LoggingManager.Info("Entered into CreateDataTable method");
                LoggingManager.Info("Schedule queryName: " + scheduleName);
                DataTable dtDataTable = new DataTable();
                // Header names must be distinct: DataColumnCollection.Add throws
                // DuplicateNameException on a repeated name, compared without regard to case by
                // default, which sends the method to its catch and returns null.
                foreach (string colHeader in userQueryResult.ColumnHeaders)
                {
                    dtDataTable.Columns.Add(colHeader, typeof(string));
                }
                // A null userQueryResult throws at the loop above and ends in the catch, giving a
                // null path.
                foreach (ExpandoObject expando in userQueryResult.EnquiryResults)
                {
                    DataRow dr = dtDataTable.NewRow();
                    foreach (DataColumn column in dtDataTable.Columns)
                    {
                        // Each cell is found by a linear scan of the row's keys, so a row with c
                        // columns costs about c squared comparisons; a header with no matching key
                        // gives null for that cell.
                        dr[column] = (from key in expando
                                      where key.Key == column.ColumnName
                                      select key.Value).FirstOrDefault();
                    }
                    dtDataTable.Rows.Add(dr);
                }
                // GetFullPath normalizes the base folder so the prefix test below compares
                // resolved paths.
                string uploadsFolder = Path.GetFullPath($@"{AppDomain.CurrentDomain.BaseDirectory}Uploads\");
                // The schedule name becomes the file name; GetFullPath resolves any ".." segments,
                // so a name like "..\x" resolves outside Uploads.
                string strFilePath = Path.GetFullPath(uploadsFolder + scheduleName + ".csv");
                // The resolved path must still begin with the Uploads folder, compared without
                // regard to case; otherwise the ArgumentException is caught below and null is
                // returned.
                if (!strFilePath.StartsWith(uploadsFolder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Schedule name does not form a file name inside the Uploads folder.", nameof(scheduleName));
                }
                // ToCsv swallows its own errors, so the path is returned even if writing stopped
                // partway.
                ToCsv(dtDataTable, strFilePath);
                return strFilePath;
            }                        
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Writes a DataTable as comma-separated text: one header line of column names, then one
        /// line per row, with the platform newline between lines.
        /// </summary>
        private static void ToCsv(DataTable dtDataTable, string strFilePath)
        {
            try
            {                
                LoggingManager.Info("Entered into ToCsv method");
                LoggingManager.Info("strFilePath: " + strFilePath);
                // append is false, so an existing file with this name is overwritten; StreamWriter
                // writes UTF-8 without a byte order mark.
                StreamWriter sw = new StreamWriter(strFilePath, false);
                //headers    
                for (int i = 0; i < dtDataTable.Columns.Count; i++)
                {
                    // Writing a DataColumn writes its ColumnName; header names are never quoted.
                    sw.Write(dtDataTable.Columns[i]);
                    if (i < dtDataTable.Columns.Count - 1)
                    {
                        sw.Write(",");
                    }
                }
                sw.Write(sw.NewLine);
                foreach (DataRow dr in dtDataTable.Rows)
                {
                    for (int i = 0; i < dtDataTable.Columns.Count; i++)
                    {
                        // DBNull cells produce nothing, leaving an empty field between the commas.
                        if (!Convert.IsDBNull(dr[i]))
                        {

                            string value = dr[i].ToString();
                            // Values with a comma or a double quote are wrapped in quotes with
                            // inner quotes doubled, for example He said "hi", ok becomes "He said
                            // ""hi"", ok"; line breaks inside such a value are kept as they are.
                            if (value.Contains(",") || value.Contains("\""))
                            {
                                value = String.Concat("\"", value.Replace("\"", "\"\""), "\"");
                                sw.Write(value);
                            }
                            else if (value.Contains("\n"))
                            {
                                value = value.Replace("\n", "\t");
                                sw.Write(value);

                            }
                            else
                            {
                                sw.Write(dr[i].ToString());
                            }
                        }
                        if (i < dtDataTable.Columns.Count - 1)
                        {
                            sw.Write(",");
                        }
                    }
                    sw.Write(sw.NewLine);
                }
                // Close flushes the buffered text to disk; an exception earlier in the method goes
                // to the catch before this line runs.
                sw.Close();
                
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }        

        /// <summary>
        /// Runs the enquiry search and reshapes each hit into an ExpandoObject holding only the
        /// selected columns, with column headers in selection order; RunSchedule feeds the result
        /// to both GetMyTable and CreateDataTable. Returns null on any error.
        /// </summary>
        private UserQueryResult GetQueryResults(EnquirySearchInputEntity enquirySearchInputEntity, string user, List<SelectedColumns> selectedColumnList)
        {
            try
            {
                LoggingManager.Info("GetQueryResults Method in query schedule");
                var userQueryResult = new UserQueryResult();
                var enquirySearchService = new EnquirySearchService();
                // The search service receives the filters and paging built in RunSchedule and
                // returns the matching enquiries in its EnquirySearchResults list.
                EnquirySearchResultsEntity enquirySearchResultsEntity = enquirySearchService.SearchAndGetResults(enquirySearchInputEntity);
                var enquiryResults = new List<EnquiryResultEntity>();

                foreach (var enquirySolrEntity in enquirySearchResultsEntity.EnquirySearchResults)
                {
                    // Each hit is mapped to a display entity in which codes are replaced by names
                    // through the lookup services, one set of lookups per result row; a close date
                    // equal to DateTime.MinValue becomes null.
                    var enquiryResultEntity = new EnquiryResultEntity
                    {
                        disHighlight = Utilities.HighlightCssIfNextActionTimeHasCrossed(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDateNextAction), Utilities.ConvertToString(enquirySolrEntity.EnEdTimeNextAction)),
                        enManualStatus = enquirySolrEntity.EnEdManualStatus,
                        usFullName = UserService.GetUserFullName(Utilities.ConvertToString(
                            enquirySolrEntity.EnEdUserAssigned != null ? enquirySolrEntity.EnEdUserAssigned.FirstOrDefault() : "")),
                        enClientName = enquirySolrEntity.EnCdClientName,
                        enFullName = enquirySolrEntity.EnPrimaryContactName,
                        coName = CountryService.GetCountryName(enquirySolrEntity.EnEdCountryCode),
                        ciDescription = CityService.GetCityName(enquirySolrEntity.EnEdCityCode),
                        correctedCiDescription = enquirySolrEntity.EnEdCorrectedCity,
                        bcDescription = BudgetCategoryService.GetBudgetCategoryName(enquirySolrEntity.EnEdBudgetCategoryCode),
                        soDescription = SourceService.GetSourceName(enquirySolrEntity.EnEdSourceCode),
                        drReason = DeadReasonService.GetDeadReasonName(enquirySolrEntity.EnEcDeadReasonCode),
                        disClosedDate = enquirySolrEntity.EnEcCloseDate == DateTime.MinValue ? null : Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEcCloseDate)),
                        disDateOfArrival = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDateOfArrival)),
                        enEDNights = enquirySolrEntity.EnEdNights.ToString(),
                        disProgressWord = Utilities.ConvertToProgressWord(enquirySolrEntity.EnProgress),
                        enCDCompanyName = enquirySolrEntity.EnCdCompanyName,
                        disCheckedWord = Utilities.ConvertToChecked(enquirySolrEntity.EnChecked),
                        disCheckedClass = Utilities.ConvertToCheckedClass(enquirySolrEntity.EnChecked),
                        disProgressClass = Utilities.ConvertToProgressClass(enquirySolrEntity.EnProgress),
                        enCDEmailAddress = enquirySolrEntity.EnCdEmailAddress,
                        enProgress = enquirySolrEntity.EnProgress,
                        enCode = enquirySolrEntity.EnCode,
                        enPrimaryContactName = enquirySolrEntity.EnPrimaryContactName,
                        enPrimarySalutation = enquirySolrEntity.EnPrimarySalutation,
                        enCDClientCode = enquirySolrEntity.EnCdClientCode.ToString(),
                        clClientGroup = ClientGroupService.GetClientGroupName(enquirySolrEntity.ClClientGroup),
                        enCDFaxNo = enquirySolrEntity.EnCdFaxNo,
                        enCDAddress1 = enquirySolrEntity.EnCdAddress1,
                        enCDPostCode = enquirySolrEntity.EnCdPostCode,
                        enCDJobTitle = enquirySolrEntity.EnCdJobTitle,
                        enCDTelephone1 = enquirySolrEntity.EnCdTelephone1,
                        enCDSkype = enquirySolrEntity.EnCdSkype,
                        enCDTimeZone = enquirySolrEntity.EnCdTimeZone.ToString(),
                        enCDAddress2 = enquirySolrEntity.EnCdAddress2,
                        enCDAddress3 = enquirySolrEntity.EnCdAddress3,
                        enCDAddress4 = enquirySolrEntity.EnCdAddress4,
                        enCDAddress5 = enquirySolrEntity.EnCdAddress5,
                        enCDTASAccountOwner = enquirySolrEntity.EnCdTasAccountOwner,
                        enCDGroupContact = enquirySolrEntity.EnCdGroupContact,
                        enCDNotes = enquirySolrEntity.EnCdNotes,
                        enTRClientCode = enquirySolrEntity.EnTrClientCode.ToString(),
                        enTRTitle = enquirySolrEntity.EnTrTitle,
                        enTRFirstName = enquirySolrEntity.EnTrFirstName,
                        enTRLastName = enquirySolrEntity.EnTrLastName,
                        enTRCompanyName = enquirySolrEntity.EnTrCompanyName,
                        enTRJobTitle = enquirySolrEntity.EnTrJobTitle,
                        enTRTelephone1 = enquirySolrEntity.EnTrTelephone1,
                        enTRSkype = enquirySolrEntity.EnTrSkype,
                        enTRTimeZone = enquirySolrEntity.EnTrTimeZone.ToString(),
                        enTRCountryName = enquirySolrEntity.EnTrCountryName,
                        enTRFaxNo = enquirySolrEntity.EnTrFaxNo,
                        enTREmailAddress = enquirySolrEntity.EnTrEmailAddress,
                        enTRAddress1 = enquirySolrEntity.EnTrAddress1,
                        enTRAddress2 = enquirySolrEntity.EnTrAddress2,
                        enTRAddress3 = enquirySolrEntity.EnTrAddress3,
                        enTRAddress4 = enquirySolrEntity.EnTrAddress4,
                        enTRAddress5 = enquirySolrEntity.EnTrAddress5,
                        enTRTASAccountOwner = enquirySolrEntity.EnTrTasAccountOwner,
                        enTRNotes = enquirySolrEntity.EnTrNotes,
                        enEDChildrensAges = enquirySolrEntity.EnEdChildrensAges,
                        enEDDoubleBedroom = enquirySolrEntity.EnEdDoubleBedroom.ToString(),
                        enEDTwinBedroom = enquirySolrEntity.EnEdTwinBedroom.ToString(),
                        enEDSingleBedroom = enquirySolrEntity.EnEdSingleBedroom.ToString(),
                        enEDExtraBeds = enquirySolrEntity.EnEdExtraBeds.ToString(),
                        enEDSpecificApartment = enquirySolrEntity.EnEdSpecificApartment,
                        atDescription = ApartmentTypeService.GetApartmentType(enquirySolrEntity.EnEdApartmentTypeCode),
                        enEDMaxDistance = enquirySolrEntity.EnEdMaxDistance,
                        enEDDesiredLocationInfo = enquirySolrEntity.EnEdDesiredLocationInfo,
                        enEDTripType = enquirySolrEntity.EnEdTripType,
                        enEDSpecialInterest = enquirySolrEntity.EnEdSpecialInterest,
                        disChecked = Utilities.ConvertToChecked(enquirySolrEntity.EnChecked),
                        enEDTimeOfArrival = enquirySolrEntity.EnEdTimeOfArrival,
                        enED1EmailAddress = enquirySolrEntity.EnEd1EmailAddress,
                        enED2EmailAddress = enquirySolrEntity.EnEd2EmailAddress,
                        enED1Relationship = enquirySolrEntity.EnEd1Relationship,
                        enED2Relationship = enquirySolrEntity.EnEd2Relationship,
                        enEDNoAdultPassengers = enquirySolrEntity.EnEdNoAdultPassengers,
                        enEDTimeNextAction = enquirySolrEntity.EnEdTimeNextAction,
                        enEDTimeAdded = enquirySolrEntity.EnEdTimeAdded,
                        disNextAction = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDateNextAction)),
                        enEDOrderRef = enquirySolrEntity.EnEdOrderRef,
                        enED1PrimaryContact = enquirySolrEntity.EnEd1PrimaryContact.ToString(),
                        enED1Title = enquirySolrEntity.EnEd1Title,
                        enED1FirstName = enquirySolrEntity.EnEd1FirstName,
                        enED1LastName = enquirySolrEntity.EnEd1LastName,
                        enED1Age = enquirySolrEntity.EnEd1Age.ToString(),
                        enED2Title = enquirySolrEntity.EnEd2Title,
                        enED2FirstName = enquirySolrEntity.EnEd2FirstName,
                        enED2LastName = enquirySolrEntity.EnEd2LastName,
                        enED2Age = enquirySolrEntity.EnEd2Age.ToString(),
                        enEDTotalPassengers = enquirySolrEntity.EnEdTotalPassengers,
                        enEDPreferredContact = enquirySolrEntity.EnEdPreferredContact,
                        enEDComments = enquirySolrEntity.EnEdComments,
                        enEDNoChildren = enquirySolrEntity.EnEdNoChildren,
                        enEDUserAssigned = enquirySolrEntity.EnEdUserAssigned != null ? enquirySolrEntity.EnEdUserAssigned.FirstOrDefault() : "",
                        enCDClientGroupName = enquirySolrEntity.EnCdGroupName,
                        enTRClientGroupName = enquirySolrEntity.EnTrGroupName,
                        disDepartureDate = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDepartureDate)),
                        disDateAdded = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDateAdded)),
                        enCDCountryName = CountryService.GetCountryName(enquirySolrEntity.EnCdCountryCode),
                        disDateLastAction = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(enquirySolrEntity.EnEdDateLastActioned)),
                        enECFiveStarRef = enquirySolrEntity.EnEcFiveStarRef,

                        enDuplicates = enquirySolrEntity.EnDuplicates,
                        enEDBudgetInGBP = enquirySolrEntity.EnEdBudgetInGbp,
                        enTRMiddleName = enquirySolrEntity.EnTrMiddleName,
                        enEDDesiredLocation = enquirySolrEntity.EnEdDesiredLocation,
                        enTRPostCode = enquirySolrEntity.EnTrPostCode,
                        enEDLeadPassengerName = enquirySolrEntity.EnEdLeadPassengerName,
                        enEDDateAdded = enquirySolrEntity.EnEdDateAdded,
                        EnEcDateAddedDateTime = enquirySolrEntity.EnEcDateAddedDateTime.ToString(),
                        EnEcCloseDateTime = enquirySolrEntity.EnEcCloseDateTime == DateTime.MinValue ? null : enquirySolrEntity.EnEcCloseDateTime.ToString(),
                        enEDUTCDateAdded = enquirySolrEntity.EnEdUtcDateAdded,
                        enECCloseDate = enquirySolrEntity.EnEcCloseDate == DateTime.MinValue ? null : enquirySolrEntity.EnEcCloseDate,
                        enECCloseDateUTC = enquirySolrEntity.EnEcCloseDateUtc,
                        enECOfferedCurrency = BudgetCategoryService.GetCurrencyName(enquirySolrEntity.EnEcOfferedCurrency),
                        enECLowestOfferedRate = enquirySolrEntity.EnEcLowestOfferedRate,
                        enECHighestOfferedRate = enquirySolrEntity.EnEcHighestOfferedRate,
                        enEDDateNextAction = enquirySolrEntity.EnEdDateNextAction,
                        enEDDateLastAction = enquirySolrEntity.EnEdDateLastActioned,
                        enEDUTCNextActioned = enquirySolrEntity.EnEdUtcNextActioned,
                        enEDUTCLastActioned = enquirySolrEntity.EnEdUtcLastActioned,
                        enEDState = enquirySolrEntity.enEDState,
                        enEDRMC = enquirySolrEntity.enEDRMC,
                        enEmployeeID = enquirySolrEntity.enEdEmployeeId
                    };
                    enquiryResults.Add(enquiryResultEntity);
                }
                // Rows are collected through the allEnquiries list of this wrapper, and the same
                // list is handed back as EnquiryResults below.
                var enquiries = new MyTempObject<List<ExpandoObject>>(new List<ExpandoObject>());
                var allEnquiries = enquiries.allEnquiries;
                foreach (var enquiry in enquiryResults)
                {
                    dynamic expando = new ExpandoObject();
                    // disHighlight is put on every row, but GetMyTable and CreateDataTable only
                    // read keys named in ColumnHeaders, so it reaches neither output unless it is
                    // also selected.
                    AddProperty(expando, "disHighlight", enquiry.disHighlight);
                    // Each selected name gets its value from GetValueOfColumn; a name selected
                    // twice is written once, because AddProperty overwrites the existing key.
                    foreach (var columnHeaders in selectedColumnList.Select(x => x.ColumnSelected).ToList())
                    {
                        AddProperty(expando, columnHeaders, GetValueOfColumn(enquiry, columnHeaders));
                        // Some columns bring companion keys: disChecked adds its CSS class,
                        // enEDDateOfArrival adds the display date, and enProgress adds its class
                        // and word; these keys show in the output only when they are headers too.
                        if (columnHeaders == "disChecked")
                        {
                            AddProperty(expando, "disCheckedClass", enquiry.disCheckedClass);
                        }
                        if (columnHeaders == "enEDDateOfArrival")
                        {
                            AddProperty(expando, "disDateOfArrival", enquiry.disDateOfArrival);
                        }
                        if (columnHeaders == "enProgress")
                        {
                            AddProperty(expando, "disProgressClass", enquiry.disProgressClass);
                            AddProperty(expando, "disProgressWord", enquiry.disProgressWord);
                        }
                    }
                    allEnquiries.Add(expando);
                }
                // Headers follow the selection list exactly, duplicates included, which decides
                // both the HTML column order and the CSV column order.
                userQueryResult.ColumnHeaders = new List<string>();
                foreach (var columns in selectedColumnList)
                {
                    userQueryResult.ColumnHeaders.Add(columns.ColumnSelected);
                }
                userQueryResult.EnquiryResults = enquiries.allEnquiries;
                return userQueryResult;
            }
            catch (Exception ex)
            {
                // A failure anywhere, such as a failing search or a bad date conversion in the
                // mapping, is logged and gives null for the whole result.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace input; otherwise compares soDescription with
        /// the argument by upper-casing both sides, giving the matching source's soCode or null
        /// when none matches.
        /// </summary>
        private int? GetSourceId(string enEdSourceCode)
        {
            if (string.IsNullOrWhiteSpace(enEdSourceCode))
            {
                return null;
            }
            velbeVoEntities db = new velbeVoEntities();

            return db.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == enEdSourceCode.ToUpper())?.soCode;
        }

        /// <summary>
        /// Maps a column name to the value shown for it; the if-chain is checked top to bottom and
        /// the first match wins. Several names read a different field, for example clCompanyName
        /// reads enCDCompanyName, and enEDCountryCode shows the contact-details country name rather
        /// than a code.
        /// </summary>
        private object GetValueOfColumn(EnquiryResultEntity enquiry, string columnName)
        {
            try
            {
                // This logs once per cell, so a run with r rows and c columns writes r times c log
                // lines.
                LoggingManager.Info("GetValueOfColumn method");
                if (columnName == "enCode")
                {
                    return enquiry.enCode;
                }
                if (columnName == "usFullName")
                {
                    return enquiry.usFullName;
                }
                if (columnName == "enFullName")
                {
                    return enquiry.enFullName;
                }
                if (columnName == "clCompanyName")
                {
                    return enquiry.enCDCompanyName;
                }
                if (columnName == "enClientName")
                {
                    return enquiry.enClientName;
                }
                if (columnName == "coName")
                {
                    return enquiry.coName;
                }
                if (columnName == "ciDescription")
                {
                    return enquiry.ciDescription;
                }
                if (columnName == "correctedCiDescription")
                {
                    return enquiry.correctedCiDescription;
                }
                if (columnName == "enEDSpecialInterest")
                {
                    return enquiry.enEDSpecialInterest;
                }
                if (columnName == "enEDCountryCode")
                {
                    return enquiry.enCDCountryName;
                }
                // The city code column shows the resolved city name, the same value as
                // ciDescription.
                if (columnName == "enEDCityCode")
                {
                    return enquiry.ciDescription;
                }
                if (columnName == "enCDClientCode")
                {
                    return enquiry.enCDClientCode;
                }
                if (columnName == "clClientGroup")
                {
                    return enquiry.clClientGroup;
                }
                if (columnName == "enEDBudgetCategoryCode")
                {
                    return enquiry.bcDescription;
                }
                if (columnName == "enEDSourceCode")
                {
                    return enquiry.soDescription;
                }
                if (columnName == "enECDeadReasonCode")
                {
                    return enquiry.drReason;
                }
                if (columnName == "disDateOfArrival")
                {
                    return enquiry.disDateOfArrival;
                }
                // isoDateArrival, disDateOfArrival and enEDDateOfArrival all return the same
                // display date.
                if (columnName == "isoDateArrival")
                {
                    return enquiry.disDateOfArrival;
                }
                if (columnName == "enEDNights")
                {
                    return enquiry.enEDNights;
                }
                if (columnName == "enProgress")
                {
                    return enquiry.enProgress;
                }
                if (columnName == "disProgressClass")
                {
                    return enquiry.disProgressClass;
                }
                if (columnName == "disProgressWord")
                {
                    return enquiry.disProgressWord;
                }
                if (columnName == "disChecked")
                {
                    return enquiry.disChecked;
                }
                if (columnName == "disCheckedClass")
                {
                    return enquiry.disCheckedClass;
                }
                if (columnName == "enEDUserAssigned")
                {
                    return enquiry.enEDUserAssigned;
                }
                // Date columns are formatted through Utilities.ConvertDateTime instead of
                // returning the raw stored value.
                if (columnName == "enEDDateAdded")
                {
                    return Utilities.ConvertDateTime(enquiry.enEDDateAdded);
                }
                if (columnName == "enEDAddedTime")
                {
                    // Combines the time of day from the stored date-added text, parsed with
                    // Convert.ToDateTime under the current culture, with the UTC text after a
                    // space; text that will not parse throws and yields "not found" through the
                    // catch.
                    return Utilities.ConvertDateTimeToTime(Convert.ToDateTime(enquiry.EnEcDateAddedDateTime)) + " " + enquiry.enEDUTCDateAdded;
                }
                if (columnName == "enEDDateOfArrival")
                {
                    return enquiry.disDateOfArrival;
                }
                if (columnName == "enEDTimeNextAction")
                {
                    return enquiry.enEDTimeNextAction;
                }
                if (columnName == "disDepartureDate")
                {
                    return enquiry.disDepartureDate;
                }
                if (columnName == "enCDCompanyName")
                {
                    return enquiry.enCDCompanyName;
                }
                if (columnName == "soDescription")
                {
                    return enquiry.soDescription;
                }
                if (columnName == "enCDClientGroupName")
                {
                    return enquiry.enCDClientGroupName;
                }
                if (columnName == "bcDescription")
                {
                    return enquiry.bcDescription;
                }
                if (columnName == "drReason")
                {
                    return enquiry.drReason;
                }
                if (columnName == "enECCloseDate")
                {
                    return Utilities.ConvertDateTime(enquiry.enECCloseDate);
                }
                if (columnName == "enECCloseTime")
                {
                    // Returns null only when the stored close time text is exactly empty;
                    // otherwise it is parsed and joined with the UTC text like the added time
                    // above.
                    return enquiry.EnEcCloseDateTime != "" ? Utilities.ConvertDateTimeToTime(Convert.ToDateTime(enquiry.EnEcCloseDateTime)) + " " + enquiry.enECCloseDateUTC : null;
                }
                if (columnName == "enECLowestOfferedRate")
                {
                    return enquiry.enECLowestOfferedRate;
                }
                if (columnName == "enECHighestOfferedRate")
                {
                    return enquiry.enECHighestOfferedRate;
                }
                if (columnName == "enECOfferedCurrency")
                {
                    return enquiry.enECOfferedCurrency;
                }
                if (columnName == "enEDLeadPassengerName")
                {
                    return enquiry.enEDLeadPassengerName;
                }
                if (columnName == "disDateAdded")
                {
                    return enquiry.disDateAdded;
                }
                if (columnName == "disClosedDate")
                {
                    return enquiry.disClosedDate; ;
                }
                if (columnName == "disDateLastAction")
                {
                    return enquiry.disDateLastAction;
                }
                if (columnName == "disNextAction")
                {
                    return enquiry.disNextAction;
                }
                if (columnName == "enPrimaryContactName")
                {
                    return enquiry.enPrimaryContactName;
                }
                if (columnName == "enPrimarySalutation")
                {
                    return enquiry.enPrimarySalutation;
                }
                if (columnName == "enCDJobTitle")
                {
                    return enquiry.enCDJobTitle;
                }
                if (columnName == "enCDTelephone1")
                {
                    return enquiry.enCDTelephone1;
                }
                if (columnName == "enCDSkype")
                {
                    return enquiry.enCDSkype;
                }
                if (columnName == "enCDCountryName")
                {
                    return enquiry.enCDCountryName;
                }
                if (columnName == "enCDTimeZone")
                {
                    return enquiry.enCDTimeZone;
                }
                if (columnName == "enCDFaxNo")
                {
                    return enquiry.enCDFaxNo;
                }
                if (columnName == "enCDEmailAddress")
                {
                    return enquiry.enCDEmailAddress;
                }
                if (columnName == "enCDAddress1")
                {
                    return enquiry.enCDAddress1;
                }
                if (columnName == "enCDAddress2")
                {
                    return enquiry.enCDAddress2;
                }
                if (columnName == "enCDAddress3")
                {
                    return enquiry.enCDAddress3;
                }
                if (columnName == "enCDAddress4")
                {
                    return enquiry.enCDAddress4;
                }
                if (columnName == "enCDAddress5")
                {
                    return enquiry.enCDAddress5;
                }
                if (columnName == "enEDState")
                {
                    return enquiry.enEDState;
                }
                if (columnName == "enEDRMC")
                {
                    return enquiry.enEDRMC;
                }
                if (columnName == "enEmployeeID")
                {
                    return enquiry.enEmployeeID;
                }
                if (columnName == "enCDPostCode")
                {
                    return enquiry.enCDPostCode;
                }
                if (columnName == "enCDTASAccountOwner")
                {
                    return enquiry.enCDTASAccountOwner;
                }
                if (columnName == "enCDGroupContact")
                {
                    return enquiry.enCDGroupContact;
                }
                if (columnName == "enCDNotes")
                {
                    return enquiry.enCDNotes;
                }
                if (columnName == "enTRClientGroupName")
                {
                    return enquiry.enTRClientGroupName;
                }
                if (columnName == "enTRTitle")
                {
                    return enquiry.enTRTitle;
                }
                if (columnName == "enTRFirstName")
                {
                    return enquiry.enTRFirstName;
                }
                if (columnName == "enTRMiddleName")
                {
                    return enquiry.enTRMiddleName;
                }
                if (columnName == "enTRLastName")
                {
                    return enquiry.enTRLastName;
                }
                if (columnName == "enTRCompanyName")
                {
                    return enquiry.enTRCompanyName;
                }
                if (columnName == "enTRJobTitle")
                {
                    return enquiry.enTRJobTitle;
                }
                if (columnName == "enTRTelephone1")
                {
                    return enquiry.enTRTelephone1;
                }
                if (columnName == "enTRSkype")
                {
                    return enquiry.enTRSkype;
                }
                if (columnName == "enTRTimeZone")
                {
                    return enquiry.enTRTimeZone;
                }
                if (columnName == "enTRCountryName")
                {
                    return enquiry.enTRCountryName;
                }
                if (columnName == "enTRFaxNo")
                {
                    return enquiry.enTRFaxNo;
                }
                if (columnName == "enTREmailAddress")
                {
                    return enquiry.enTREmailAddress;
                }
                if (columnName == "enTRAddress1")
                {
                    return enquiry.enTRAddress1;
                }
                if (columnName == "enTRAddress2")
                {
                    return enquiry.enTRAddress2;
                }
                if (columnName == "enTRAddress3")
                {
                    return enquiry.enTRAddress3;
                }
                if (columnName == "enTRAddress4")
                {
                    return enquiry.enTRAddress4;
                }
                if (columnName == "enTRAddress5")
                {
                    return enquiry.enTRAddress5;
                }
                if (columnName == "enTRPostCode")
                {
                    return enquiry.enTRPostCode;
                }
                if (columnName == "enTRTASAccountOwner")
                {
                    return enquiry.enTRTASAccountOwner;
                }
                if (columnName == "enTRNotes")
                {
                    return enquiry.enTRNotes;
                }
                if (columnName == "enEDTimeAdded")
                {
                    return enquiry.enEDTimeAdded;
                }
                if (columnName == "enEDSpecificApartment")
                {
                    return enquiry.enEDSpecificApartment;
                }
                if (columnName == "enEDMaxDistance")
                {
                    return enquiry.enEDMaxDistance;
                }
                if (columnName == "enEDDesiredLocation")
                {
                    return enquiry.enEDDesiredLocation;
                }
                if (columnName == "enEDDesiredLocationInfo")
                {
                    return enquiry.enEDDesiredLocationInfo;
                }
                if (columnName == "enEDOrderRef")
                {
                    return enquiry.enEDOrderRef;
                }
                if (columnName == "enEDTripType")
                {
                    return enquiry.enEDTripType;
                }
                if (columnName == "atDescription")
                {
                    return enquiry.atDescription;
                }
                if (columnName == "enEDTimeOfArrival")
                {
                    return enquiry.enEDTimeOfArrival;
                }
                if (columnName == "enED1PrimaryContact")
                {
                    return enquiry.enED1PrimaryContact;
                }
                if (columnName == "enED1Title")
                {
                    return enquiry.enED1Title;
                }
                if (columnName == "enED1FirstName")
                {
                    return enquiry.enED1FirstName;
                }
                if (columnName == "enED1LastName")
                {
                    return enquiry.enED1LastName;
                }
                if (columnName == "enED1Age")
                {
                    return enquiry.enED1Age;
                }
                if (columnName == "enED1EmailAddress")
                {
                    return enquiry.enED1EmailAddress;
                }
                if (columnName == "enED1Relationship")
                {
                    return enquiry.enED1Relationship;
                }
                if (columnName == "enED2Title")
                {
                    return enquiry.enED2Title;
                }
                if (columnName == "enED2FirstName")
                {
                    return enquiry.enED2FirstName;
                }
                if (columnName == "enED2LastName")
                {
                    return enquiry.enED2LastName;
                }
                if (columnName == "enED2Age")
                {
                    return enquiry.enED2Age;
                }
                if (columnName == "enED2EmailAddress")
                {
                    return enquiry.enED2EmailAddress;
                }
                if (columnName == "enED2Relationship")
                {
                    return enquiry.enED2Relationship;
                }
                if (columnName == "enEDTotalPassengers")
                {
                    return enquiry.enEDTotalPassengers;
                }
                if (columnName == "enEDPreferredContact")
                {
                    return enquiry.enEDPreferredContact;
                }
                if (columnName == "enED1PrimaryContact")
                {
                    return enquiry.enED1PrimaryContact;
                }
                if (columnName == "enEDComments")
                {
                    return enquiry.enEDComments;
                }
                if (columnName == "enEDNoAdultPassengers")
                {
                    return enquiry.enEDNoAdultPassengers;
                }
                if (columnName == "enEDNoChildren")
                {
                    return enquiry.enEDNoChildren;
                }
                if (columnName == "enEDChildrensAges")
                {
                    return enquiry.enEDChildrensAges;
                }
                if (columnName == "enEDDoubleBedroom")
                {
                    return enquiry.enEDDoubleBedroom;
                }
                if (columnName == "enEDTwinBedroom")
                {
                    return enquiry.enEDTwinBedroom;
                }
                if (columnName == "enEDSingleBedroom")
                {
                    return enquiry.enEDSingleBedroom;
                }
                if (columnName == "enEDExtraBeds")
                {
                    return enquiry.enEDExtraBeds;
                }
                if (columnName == "enEDDateNextAction")
                {
                    return Utilities.ConvertDateTime(enquiry.enEDDateNextAction);
                }
                if (columnName == "enEDNextActionTime")
                {
                    // Next-action and last-action times are built from the same date values as
                    // their date columns, followed by a space and the matching UTC text.
                    return Utilities.ConvertDateTimeToTime(enquiry.enEDDateNextAction) + " " + enquiry.enEDUTCNextActioned;
                }
                if (columnName == "enEDDateLastAction")
                {
                    return Utilities.ConvertDateTime(enquiry.enEDDateLastAction);
                }
                if (columnName == "enEDDateLastActionTime")
                {
                    return Utilities.ConvertDateTimeToTime(enquiry.enEDDateLastAction) + " " + enquiry.enEDUTCLastActioned;
                }
                if (columnName == "enEDDepartureDate")
                {
                    return enquiry.disDepartureDate;
                }
                if (columnName == "enECFiveStarRef")
                {
                    return enquiry.enECFiveStarRef;
                }
                if (columnName == "enEDBudgetInGBP")
                {
                    return enquiry.enEDBudgetInGBP;
                }
                // Names with no branch give the literal text "not found", which ends up in the
                // email table and CSV cells.
                return "not found";
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // An exception inside a branch also produces "not found" for that one cell, so a
            // single bad value does not stop the whole row.
            return "not found";
        }

        /// <summary>
        /// Sets a member on an ExpandoObject by name through its IDictionary view; overwriting an
        /// existing key avoids the ArgumentException that Add would throw for a duplicate name.
        /// </summary>
        static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            var expandoDict = expando as IDictionary<string, object>;
            if (expandoDict.ContainsKey(propertyName))
                expandoDict[propertyName] = propertyValue;
            else
                expandoDict.Add(propertyName, propertyValue);
        }

        /// <summary>
        /// Renders the result as an HTML table with one header cell per column name and one row per
        /// enquiry, in header order; the string replaces "##Data##" in the email template. Returns
        /// null on error, for example when userQueryResult is null.
        /// </summary>
        static string GetMyTable(UserQueryResult userQueryResult)
        {
            try
            {
                LoggingManager.Info("GetMyTable Method");
                StringBuilder htmlBuilder = new StringBuilder();
                htmlBuilder.Append("<TABLE>\n");
                htmlBuilder.Append("<THead>\n");
                foreach (string columnHeader in userQueryResult.ColumnHeaders)
                {
                    htmlBuilder.Append("<TH>\n");
                    // Header text is the raw column name and is not encoded.
                    htmlBuilder.Append(columnHeader);
                    htmlBuilder.Append("</TH>\n");
                }

                htmlBuilder.Append("</THead>\n");
                foreach (ExpandoObject expando in userQueryResult.EnquiryResults)
                {
                    htmlBuilder.Append("<TR>\n");
                    foreach (string columnHeader in userQueryResult.ColumnHeaders)
                    {
                        htmlBuilder.Append("<TD>");
                        // Each cell is found by a linear scan of the row's keys; a missing key
                        // gives null and the cell is left empty.
                        object value = (from key in expando
                                        where key.Key == columnHeader
                                        select key.Value).FirstOrDefault();

                        // Values are HTML-encoded so stored text shows as text in the email, for
                        // example "A&B" becomes "A&amp;B" and "<b>" is not treated as markup.
                        htmlBuilder.Append(HttpUtility.HtmlEncode(value));
                        htmlBuilder.Append("</TD>");
                    }
                    htmlBuilder.Append("</TR>\n");
                }
                htmlBuilder.Append("</TABLE>");
                return htmlBuilder.ToString();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns one schedule with all its recurrence settings as JSON for the edit form,
        /// splitting start and end dates into year, month and day, the reverse of the assembly in
        /// SaveQuerySchedule. It also writes a "QuerySchedule Update" tracking record when the form
        /// data is loaded, not when it is saved.
        /// </summary>
        public string EditQueryScheduleDetails(int id)
        {
            try
            {                
                LoggingManager.Info("Entered into EditQueryScheduleDetails method");
                using (var db = new Dal.velbeVoLazyDisabledEntities())
                {
                    var scheduleDetails = db.QueriesSchedules.Where(x => x.qs_ID == id).Select(x => new QueryScheduleEntity
                    {
                        qs_ID = x.qs_ID,
                        qs_ScheduleName = x.qs_ScheduleName,
                        qs_QueryId = x.qs_QueryId,
                        qs_QueryName = x.qs_QueryName,
                        qs_Email = x.qs_Email,
                        qs_TemplateId = x.qs_TemplateId,
                        qs_Template = x.qs_Template,
                        qs_FileType = x.qs_FileType,
                        qs_StartTime = x.qs_StartTime,
                        qs_StartDate = x.qs_StartDate,
                        qs_EndDate = x.qs_EndDate,
                        qs_EndAfterOccurences = x.qs_EndAfterOccurences,
                        qs_NoEndDate = x.qs_NoEndDate,
                        qs_Daily = x.qs_Daily,
                        qs_Weekly = x.qs_Weekly,
                        qs_Monthly = x.qs_Monthly,
                        qs_Yearly = x.qs_Yearly,
                        qs_rangeOfRecurrenceText = x.qs_rangeOfRecurrenceText,
                        qs_dailyText = x.qs_dailyText,
                        qs_da_RecurNoOfDays = x.qs_da_RecurNoOfDays,
                        qs_da_EveryWeekDay = x.qs_da_EveryWeekDay,
                        qs_weeklyText = x.qs_weeklyText,
                        qs_wk_Mon = x.qs_wk_Mon,
                        qs_wk_Tue = x.qs_wk_Tue,
                        qs_wk_Wed = x.qs_wk_Wed,
                        qs_wk_Thu = x.qs_wk_Thu,
                        qs_wk_Fri = x.qs_wk_Fri,
                        qs_wk_Sat = x.qs_wk_Sat,
                        qs_wk_Sun = x.qs_wk_Sun,
                        qs_wk_RecurNoOfWeeks = x.qs_wk_RecurNoOfWeeks,
                        qs_monthlyText = x.qs_monthlyText,
                        qs_mt_Date = x.qs_mt_Date,
                        qs_mt_RecurNoOfMonths = x.qs_mt_RecurNoOfMonths,
                        qs_mt_RecurWeeks = x.qs_mt_RecurWeeks,
                        qs_mt_RecurWeekdays = x.qs_mt_RecurWeekdays,
                        qs_mt_RecurMonths = x.qs_mt_RecurMonths,
                        qs_YearlyText = x.qs_YearlyText,
                        qs_yr_RecurNoOfYears = x.qs_yr_RecurNoOfYears,
                        qs_yr_RecurMonth = x.qs_yr_RecurMonth,
                        qs_yr_RecurDate = x.qs_yr_RecurDate,
                        qs_yr_RecurWeeks = x.qs_yr_RecurWeeks,
                        qs_yr_RecurWeekDays = x.qs_yr_RecurWeekDays,
                        qs_yr_RecurNoOfMonths = x.qs_yr_RecurNoOfMonths


                    }).FirstOrDefault();

                    // Splits the stored start date into parts for the form; for example a stored
                    // date with month 3 and day 7 gives qs_StartMonth 3 and qs_StartDay 7, and
                    // saving them again rebuilds the same date at midnight.
                    if (scheduleDetails != null)
                    {
                        if (scheduleDetails.qs_StartDate != null)
                        {
                            DateTime startDate = scheduleDetails.qs_StartDate.Value;

                            scheduleDetails.qs_StartMonth = startDate.Month;

                            scheduleDetails.qs_StartDay = startDate.Day;

                            scheduleDetails.qs_StartYear = startDate.Year;
                        }
                    }


                    // End date parts are split the same way; a null end date leaves the parts at
                    // their defaults, which SaveQuerySchedule treats as no end date to rebuild.
                    if (scheduleDetails != null)
                    {
                        if (scheduleDetails.qs_EndDate != null)
                        {
                            DateTime endDate = scheduleDetails.qs_EndDate.Value;

                            scheduleDetails.qs_EndMonth = endDate.Month;

                            scheduleDetails.qs_EndDay = endDate.Day;

                            scheduleDetails.qs_EndYear = endDate.Year;
                        }
                    }

                    HttpCookie userNameCookie = Request.Cookies["UserName"];
                    if (userNameCookie != null)
                    {
                        string user = Server.HtmlEncode(userNameCookie.Values[0]);
                        // No tracking record is written when the id matches no schedule.
                        if (scheduleDetails != null)
                            TrackingAPI.InsertTrackingRecord("QuerySchedule Update", new Dictionary<string, string>
                        {
                           
                            {"User", user },
                            {"TemplateType", scheduleDetails.qs_Template},
                            {"QueryName", scheduleDetails.qs_QueryName},
                            {"ScheduleName", scheduleDetails.qs_ScheduleName }
                                
   
                        });
                    }


                    
                    LoggingManager.Info("Exited from EditQueryScheduleDetails method");
                    // An unknown id serializes to the JSON text "null"; the method itself returns
                    // a null reference only after an exception.
                    return JsonConvert.SerializeObject(scheduleDetails);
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
