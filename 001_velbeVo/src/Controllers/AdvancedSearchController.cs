using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using velbeVo.Dal.Models;
using velbeVo.Dal;
using velbeVo.Dal.Services;
using System.Data.Entity.Infrastructure;
using velbeVo.Common;
using velbeVo.Entities;
using System.Dynamic;
using Newtonsoft.Json;
using velbeVo.Models;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.SearchLibrary.Solr.Services;
using System.Collections;
using System.Text.RegularExpressions;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action here requires an authenticated user. Most actions log exceptions and return
    /// null, 0 or a status string instead of letting the error reach the client.
    /// </summary>
    [Authorize]
    public class AdvancedSearchController : Controller
    {
        /// <summary>
        /// GetSelectedColumns
        /// </summary>
        /// <param name="userQueryId"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetSelectedColumns(int userQueryId)
        {
            try
            {
                LoggingManager.Info("GetSelectedColumns = " + userQueryId);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    List<string> selectedColumns;
                    // An id of -1 returns the built-in default column set without touching the
                    // database. Any other id returns its stored columns, and an unknown id gives
                    // "[]".
                    if (userQueryId != -1)
                    {
                        selectedColumns = entities.SelectedColumns.Where(x => x.UserQueryId == userQueryId).Select(x => x.ColumnSelected).ToList();
                    }
                    else
                    {
                        selectedColumns = new List<string>()
                                          {
                                              "enCode", //Code
                                              "usFullName", //Assigned user
                                              "enClientName", //Client
                                              "enFullName",//Contact
                                              "coName", //Country
                                              "ciDescription",//City
                                              "enEDDateOfArrival",//Arrival
                                              "disProgressWord", //Progress
                                          };
                    }
                    LoggingManager.Info("selectedColumns = " + userQueryId);
                    // The list is serialized as a JSON array of column names. Null is returned
                    // only when an exception occurred.
                    return JsonConvert.SerializeObject(selectedColumns);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetColumnsByRole
        /// </summary>
        /// <param name="userRole"></param>
        /// <returns></returns>
        public string GetColumnsByRole(string userRole)
        {
            try
            {
                LoggingManager.Info("GetColumnsByRole = " + userRole);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    List<string> selectedColumns;
                    if (userRole == "Resteam")
                    {
                        // Resteam reads the columns of "$All Enquiries$"; every other role reads
                        // "All enquiries". When the named query is missing, the id is null, no
                        // rows match, and "[]" is returned.
                        int? queryId = entities.UserQueries
                            .FirstOrDefault(x => x.QueryName == "$All Enquiries$")
                            ?.UserQueryId;
                        selectedColumns = entities.SelectedColumns
                            .Where(x => x.UserQueryId == queryId).Select(x => x.ColumnSelected).ToList();
                    }
                    else
                    {
                        int? queryId =
                            entities.UserQueries.FirstOrDefault(x => x.QueryName == "All enquiries")
                                ?.UserQueryId;
                        selectedColumns = entities.SelectedColumns
                            .Where(x => x.UserQueryId == queryId).Select(x => x.ColumnSelected).ToList();
                    }

                    // An empty list serializes as "[]"; null is returned only on an exception.
                    return JsonConvert.SerializeObject(selectedColumns);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetQueryId
        /// </summary>
        /// <param name="queryName"></param>
        /// <returns></returns>
        public int? GetQueryId(string queryName)
        {
            try
            {
                LoggingManager.Info("GetQueryId = " + queryName);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Returns null both when no query has this name and when the lookup throws, so
                    // callers cannot tell the two apart.
                    var queryId = entities.UserQueries.FirstOrDefault(x => x.QueryName == queryName)?.UserQueryId;
                    LoggingManager.Info("queryId = " + queryId);
                    return queryId;
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetQueryDetailsByQueryId
        /// </summary>
        /// <param name="userQueryId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetQueryDetailsByQueryId(int userQueryId, string userId)
        {
            try
            {
                LoggingManager.Info("userQueryId = " + userQueryId);
                LoggingManager.Info("userId = " + userId);

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // An id of 0 means "use this user's default query". A stored default of 0 (the
                    // access-block value written by SaveDefaultQueryId) keeps the id at 0. The
                    // lookup below then searches for id 0 and returns an empty entity when no such
                    // row exists.
                    if (userQueryId == 0)
                    {
                        var defaultQueryId = entities.Users.Where(x => x.usCode == userId).Select(x => x.usDefaultQueryId).FirstOrDefault();

                        if (defaultQueryId.HasValue)
                        {
                            userQueryId = defaultQueryId.Value;
                        }
                        else
                        {
                            // With no stored default, the fallback depends on the first role
                            // returned for the user. A null userId skips the role lookup and takes
                            // the non-Resteam branch.
                            string userRole = "";
                            if (userId != null)
                            {
                                // An empty role list throws here. The method then logs the
                                // exception and returns null.
                                userRole = UserService.GetAllRolesOfUser(userId)[0];
                            }
                            if (userRole == "Resteam")
                            {
                                // Resteam users get the "$All enquiries$" query, renamed to "All
                                // enquiries" on the returned copy only. SaveChanges is never
                                // called, so the stored name is unchanged.
                                var promote = new UserQueryEntity(entities.UserQueries.First(x => x.QueryName == "$All enquiries$"));
                                promote.QueryName = "All enquiries";
                                return JsonConvert.SerializeObject(promote);
                            }
                            // First throws when the named query is missing. The exception is
                            // caught and the method returns null.
                            return JsonConvert.SerializeObject(new UserQueryEntity(entities.UserQueries.First(x => x.QueryName == "All enquiries")));
                        }
                    }

                    var userQuery = entities.UserQueries.FirstOrDefault(x => x.UserQueryId == userQueryId);
                    LoggingManager.Info("Returning = " + userQuery);
                    // A view is tracked only for a query that exists. A missing id returns an
                    // empty UserQueryEntity rather than null.
                    if (userQuery != null)
                    {
                        TrackingAPI.InsertTrackingRecord(
                        "Query View",
                        new Dictionary<string, string>()
                        {
                        {"User", userId},
                        {"QueryName", userQuery.QueryName},
                        {"QueryType", userQuery.QueryType},
                        });
                        return JsonConvert.SerializeObject(new UserQueryEntity(userQuery));

                    }
                    return JsonConvert.SerializeObject(new UserQueryEntity());
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// These tracking helpers have no try/catch, so an exception from TrackingAPI reaches the
        /// caller instead of being logged here.
        /// </summary>
        public void CreateTrackingEntryForSearch(string userCode)
        {
            TrackingAPI.InsertTrackingRecord(
                        "Search Record",
                        new Dictionary<string, string>()
                        {
                        {"User", userCode},
                        });
        }

        public void CreateTrackingEntryForRefreshDashboard(string userCode, string selectedRole, string selectedUser)
        {
            TrackingAPI.InsertTrackingRecord(
                        "Refreshed Dashboard",
                        new Dictionary<string, string>()
                        {
                        {"User", userCode},
                        {"SelectedRole", selectedRole},
                        {"SelectedUser", selectedUser},
                        });
        }

        /// <summary>
        /// GetQueryDetailsByQueryName
        /// </summary>
        /// <param name="queryName"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetQueryDetailsByQueryName(string queryName)
        {
            try
            {
                LoggingManager.Info("GetQueryDetailsByQueryName = " + queryName);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQuery = entities.UserQueries.FirstOrDefault(x => x.QueryName == queryName);
                    LoggingManager.Info("Returning = " + userQuery);
                    // A missing name returns an empty entity. Unlike lookup by id, no view is
                    // tracked here.
                    return JsonConvert.SerializeObject(userQuery != null ? new UserQueryEntity(userQuery) : new UserQueryEntity());
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// CheckWhetherQueryNameExists
        /// </summary>
        /// <param name="queryType"></param>
        /// <param name="insertedQueryName"></param>
        /// <returns></returns>
        public string CheckWhetherQueryNameExists(string queryType, string insertedQueryName)
        {
            try
            {
                LoggingManager.Info("CheckWhetherQueryNameExists = " + insertedQueryName);
                string queryName = "";
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    if (queryType == "Personal")
                    {
                        // Names are compared case-insensitively by upper-casing both sides. For
                        // example, "weekly" matches a stored "Weekly". Personal names are checked
                        // across all users' personal queries, not just the caller's.
                        queryName = entities.UserQueries.Where
                           (x => x.QueryType == "Personal" && x.QueryName.ToUpper() == insertedQueryName.ToUpper()).Select(x => x.QueryName).FirstOrDefault();
                    }
                    else if (queryType == "Report")
                    {
                        queryName = entities.UserQueries.Where
                           (x => x.QueryType == "Report" && x.QueryName.ToUpper() == insertedQueryName.ToUpper()).Select(x => x.QueryName).FirstOrDefault();
                    }
                    else
                    {
                        // Any type other than "Personal" or "Report" is checked against Global
                        // queries.
                        queryName = entities.UserQueries.Where
                       (x => x.QueryType == "Global" && x.QueryName.ToUpper() == insertedQueryName.ToUpper()).Select(x => x.QueryName).FirstOrDefault();
                    }
                    if (!string.IsNullOrWhiteSpace(queryName))
                    {
                        return "Name Exists";
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            // Reached both when no match is found and after an exception, so a lookup failure also
            // reports "Name Not Exists".
            return "Name Not Exists";
        }

        /// <summary>
        /// GetIndividualQueries
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetIndividualQueries(string userId)
        {
            try
            {
                LoggingManager.Info("GetIndividualQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // An unknown user code yields 0, the default for int. The filter below then
                    // looks for queries owned by user id 0.
                    int user = entities.Users.Where(x => x.usCode == userId).Select(x => x.usID).FirstOrDefault();
                    LoggingManager.Info("Found User = " + user);
                    // Rows are loaded with ToList before the constructor runs. LINQ to Entities
                    // cannot translate a constructor with arguments into SQL.
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "Personal" && x.UserId == user).ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetGlobalQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetGlobalQueries()
        {
            try
            {
                LoggingManager.Info("GetGlobalQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Loaded first for the same reason as above: UserQueryEntity is built in
                    // memory, not in the query.
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "Global").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetExternalReportQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetExternalReportQueries()
        {
            try
            {
                LoggingManager.Info("GetExternalReportQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "Report").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetReservationsReportQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetReservationsReportQueries()
        {
            try
            {
                LoggingManager.Info("GetReservationsReportQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "ReservationReport").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetSalesReportQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetSalesReportQueries()
        {
            try
            {
                LoggingManager.Info("GetSalesReportQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "SalesReport").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }
        /// <summary>
        /// GetSupplyReportQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetSupplyReportQueries()
        {
            try
            {
                LoggingManager.Info("GetSupplyReportQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "SupplyReport").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }
        /// <summary>
        /// GetReportingQueries
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetReportingQueries()
        {
            try
            {
                LoggingManager.Info("GetReportingQueries");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var userQueriesEntity = entities.UserQueries.Where(x => x.QueryType == "ReportingReport").ToList().Select(x =>
                    {
                        return new UserQueryEntity(x);
                    }).ToList();
                    LoggingManager.Info("Returning = " + userQueriesEntity);
                    return JsonConvert.SerializeObject(userQueriesEntity);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// SaveDefaultQueryId
        /// </summary>
        /// <param name="queryId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string SaveDefaultQueryId(string queryId, string userId)
        {
            try
            {
                LoggingManager.Info("SaveDefaultQueryId");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var user = entities.Users.FirstOrDefault(x => x.usCode == userId);
                    // A null queryId writes 0, the access-block marker described below. It does
                    // not clear the default; clearing is done by RemoveDefaultQuery, which writes
                    // null.
                    if (queryId == null)
                    {
                        if (user != null)
                        {
                            /*Since we donot have a property to disable users access to velbeVo we use usDefaultQueryId = 0 as a measure to block
                             * access to users
                             */
                            user.usDefaultQueryId = 0;
                        }
                    }
                    else
                    {
                        if (user != null)
                        {
                            // A non-numeric queryId throws here, and "Failure" is returned.
                            user.usDefaultQueryId = Convert.ToInt32(queryId);
                            if (user.usWhiteLabel == null)
                            {
                                /*Since we donot have a property to disable users access to velbeVo we use usDefaultQueryId = 0 as a measure to block
                             * access to users hence if usWhiteLabel is null then we make it one while saving default query.
                             */
                                user.usWhiteLabel = 1;
                            }
                            // The tracking lookup uses the id just assigned, so only an existing
                            // query produces a "Made Query Default" record.
                            var queryRecord = entities.UserQueries.FirstOrDefault(x => x.UserQueryId == user.usDefaultQueryId);
                            if (queryRecord != null)
                            {
                                TrackingAPI.InsertTrackingRecord(
                                     "Made Query Default",
                                     new Dictionary<string, string>()
                                     {
                                        {"User", userId},
                                        {"QueryName", queryRecord.QueryName},
                                        {"QueryType", queryRecord.QueryType},
                                     });
                            }
                        }
                    }
                    // The cache is cleared only after the change is committed, so the next user
                    // read sees the new default. An unknown user still reaches this point and gets
                    // "Success" with nothing changed.
                    entities.SaveChanges();
                    UserService.ClearCache();
                    if (user != null)
                    {
                        LoggingManager.Info("usDefaultQueryId = " + user.usDefaultQueryId);
                    }

                    LoggingManager.Info("Exited from SaveDefaultQueryId");
                    return "Success";

                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return "Failure";
        }

        /// <summary>
        /// RemoveDefaultQuery
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string RemoveDefaultQuery(string userId)
        {
            try
            {
                LoggingManager.Info("RemoveDefaultQuery");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var user = entities.Users.FirstOrDefault(x => x.usCode == userId);
                    if (user != null)
                    {
                        TrackingAPI.InsertTrackingRecord(
                         "Removed Default Query",
                         new Dictionary<string, string>()
                         {
                            {"User", userId}
                         });

                        // Null removes the default. GetQueryDetailsByQueryId then falls back to
                        // the role's "All enquiries" query, unlike 0, which leaves the user on id
                        // 0.
                        user.usDefaultQueryId = null;
                    }

                    entities.SaveChanges();
                }
                LoggingManager.Info("Exited from RemoveDefaultQuery");
                return "Success";
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            // Failure returns null here, whereas SaveDefaultQueryId returns "Failure".
            return null;
        }

        /// <summary>
        /// Counts the rows returned for page 0 with a page size of 1000. The figure is the length
        /// of that list, not a separate total reported by the service. The nulls are positional
        /// arguments to the service call, so their order must match its parameter list.
        /// </summary>
        public int BookedEnquiriesCount(EnquiriesDashboardQueryInputEntity queryDetails)
        {
            {
                // Unlike the dashboard search, the source code and client group here are converted
                // to ids before the call. The corrected city also goes through the city-id lookup.
                List<EnquiriesDashboard_Result> dashBoarResults =
                              EnquiryService.GetEnquiriesDashboardResults("",
                                  "enCode",
                "desc",
                 0,
                1000,
                queryDetails.enCode,
                queryDetails.usFullName,
                queryDetails.enEDSpecialInterest,
                CountryService.GetCountryId(queryDetails.coName),
                CityService.GetCityId(queryDetails.ciDescription),
                CityService.GetCityId(queryDetails.correctedCiDescription),
                null,
                null,
                null,
                null,
                null,
                null,
                queryDetails.enEDNights,
                queryDetails.enEDNightsTo,
                BudgetCategoryService.GetBudgetCategoryCode(queryDetails.enEDBudgetCategoryCode),
                null,
                null,
                DeadReasonService.GetDeadReasonCode(queryDetails.enECDeadReasonCode),
                queryDetails.enClientName,
                queryDetails.enCDCompanyName,
                queryDetails.enFullName,
                SourceService.GetSourceId(queryDetails.enEDSourceCode),
                queryDetails.enEDSourceStatus,
                ClientGroupService.GetClientGroupCode(queryDetails.enCDClientGroup),
                queryDetails.enNewStatus,
                queryDetails.enAssignedStatus,
                queryDetails.enActionedStatus,
                queryDetails.enClosedStatus,
                queryDetails.enPossibleDuplicatesStatus,
                queryDetails.enActionRequiredStatus,
                null,
                null,
                queryDetails.enManualStatus,
                queryDetails.enBuddy,
                queryDetails.propertyName,
                queryDetails.privateNotes,
                queryDetails.enECAvailabilityReason,
                queryDetails.enEDRMC,
                queryDetails.enEmployeeID,
                queryDetails.enECLowestOfferedRate,
                queryDetails.enECHighestOfferedRate,
                queryDetails.enECOfferedCurrency);
                return dashBoarResults.Count;
            }
        }

        /// <summary>
        /// GetEnquiriesDashboard
        /// </summary>
        /// <param name="enquiriesDashboardQueryInputEntity"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetEnquiriesDashboard(EnquiriesDashboardQueryInputEntity enquiriesDashboardQueryInputEntity)
        {
            try
            {
                // The form fields ("draw", "start", "length", "order[0][...]", "columns[n][name]")
                // follow the DataTables server-side convention. "draw" is echoed back unchanged so
                // the client can match the reply to its request.
                string draw = Request.Form.GetValues("draw")?.FirstOrDefault();

                string searchValue = Request.Form.GetValues("search[value]").FirstOrDefault();

                string start = Request.Form.GetValues("start")?.FirstOrDefault();
                string length = Request.Form.GetValues("length")?.FirstOrDefault();
                // A missing "length" or "start" field becomes 0. Both values feed the page-number
                // calculation below.
                var pageSize = length != null ? Convert.ToInt32(length) : 0;
                var startIndex = start != null ? Convert.ToInt32(start) : 0;

                //Find Order Column
                var searchableColumnIndex = Request?.Form?.GetValues("order[0][column]")?.FirstOrDefault();
                // The order index selects which column entry holds the sort name. For example,
                // order[0][column] = 3 reads columns[3][name].
                var sortColumn = Request?.Form?.GetValues("columns[" + searchableColumnIndex + "][name]")?.FirstOrDefault();
                sortColumn = string.IsNullOrWhiteSpace(sortColumn) ? "enquiry_enCode" : GetSolrColumnNames(sortColumn);
                // Action-required queries replace the enquiry-code sort with the last-actioned
                // date. This happens both when the client asked for the code column and when the
                // column fell back to the code sort because it was unmapped.
                if (enquiriesDashboardQueryInputEntity.isActionRequiredQuery && sortColumn == "enquiry_enCode")
                {
                    sortColumn = "enquiry_enEDDateLastActioned";
                }

                //Find Sort Direction 
                bool isSortByAscending = (Request.Form.GetValues("order[0][dir]").FirstOrDefault() ?? "") == "asc";

                // "DONOTRETURN" in the assigned-user filter is a sentinel. It returns an empty
                // page without running a search, and the draw value is still echoed back.
                if (enquiriesDashboardQueryInputEntity.usFullName == "DONOTRETURN")
                {
                    List<EnquiryResultEntity> emptyListOfDashboardResults = new List<EnquiryResultEntity>();
                    return Json(new
                    {
                        draw = draw,
                        recordsFiltered = 0,
                        recordsTotal = 0,
                        data = emptyListOfDashboardResults
                    });
                }
                LoggingManager.Info("GetEnquiriesDashboard " + enquiriesDashboardQueryInputEntity);

                EnquirySearchInputEntity enquirySearchInputEntity = new EnquirySearchInputEntity()
                {
                    SearchText = searchValue,
                    // foreign key string values in enquiry record are stored as integer ids	
                    enCode = enquiriesDashboardQueryInputEntity.enCode,
                    usFullName = enquiriesDashboardQueryInputEntity.usFullName,
                    enEDSpecialInterest = enquiriesDashboardQueryInputEntity.enEDSpecialInterest,
                    enEDCountryCode = CountryService.GetCountryId(enquiriesDashboardQueryInputEntity.coName),
                    enEDCityName = enquiriesDashboardQueryInputEntity.ciDescription,
                    enEDCityCode = CityService.GetCityId(enquiriesDashboardQueryInputEntity.ciDescription),
                    correctedCiDescription = enquiriesDashboardQueryInputEntity.correctedCiDescription,
                    enArrivalValue = enquiriesDashboardQueryInputEntity.enArrivalValue,
                    enArrivalDate = enquiriesDashboardQueryInputEntity.enArrivalDate,
                    enArrivalDays = enquiriesDashboardQueryInputEntity.enArrivalDays,
                    enEDDateOfArrivalFrom = enquiriesDashboardQueryInputEntity.enEDDateOfArrivalFrom,
                    enEDDateOfArrivalTo = enquiriesDashboardQueryInputEntity.enEDDateOfArrivalTo,

                    enDateAddedDate = enquiriesDashboardQueryInputEntity.enDateAddedDate,
                    enDateAddedDays = enquiriesDashboardQueryInputEntity.enDateAddedDays,
                    enDateAddedvalue = enquiriesDashboardQueryInputEntity.enDateAddedvalue,
                    enDepartureDate = enquiriesDashboardQueryInputEntity.enDepartureDate,
                    enDepartureDays = enquiriesDashboardQueryInputEntity.enDepartureDays,
                    enDepartureValue = enquiriesDashboardQueryInputEntity.enDepartureValue,
                    enClosedDate = enquiriesDashboardQueryInputEntity.enClosedDate,
                    enClosedDateValue = enquiriesDashboardQueryInputEntity.enClosedDateValue,
                    enClosedDays = enquiriesDashboardQueryInputEntity.enClosedDays,
                    enEDDepartureDateFrom = enquiriesDashboardQueryInputEntity.enEDDepartureDateFrom,
                    enEDDepartureDateTo = enquiriesDashboardQueryInputEntity.enEDDepartureDateTo,
                    enEDDateClosedFrom = enquiriesDashboardQueryInputEntity.enEDDateClosedFrom,
                    enEDDateClosedTo = enquiriesDashboardQueryInputEntity.enEDDateClosedTo,

                    enEDNights = enquiriesDashboardQueryInputEntity.enEDNights,
                    enEDNightsTo = enquiriesDashboardQueryInputEntity.enEDNightsTo,
                    enEDBudgetCategoryCode = BudgetCategoryService.GetBudgetCategoryCode(enquiriesDashboardQueryInputEntity.enEDBudgetCategoryCode),
                    enEDBudgetAmountFrom = enquiriesDashboardQueryInputEntity.enEDBudgetAmountFrom,
                    enEDBudgetAmountTo = enquiriesDashboardQueryInputEntity.enEDBudgetAmountTo,
                    enEDBudgetAmount = enquiriesDashboardQueryInputEntity.enEDBudgetAmount,
                    enEDBudgetValue = enquiriesDashboardQueryInputEntity.enEDBudgetValue,
                    enECDeadReasonCode = DeadReasonService.GetDeadReasonCode(enquiriesDashboardQueryInputEntity.enECDeadReasonCode),
                    enClientName = enquiriesDashboardQueryInputEntity.enClientName,
                    enCDCompanyName = enquiriesDashboardQueryInputEntity.enCDCompanyName,
                    enFullName = enquiriesDashboardQueryInputEntity.enFullName,
                    enEDSourceCode = enquiriesDashboardQueryInputEntity.enEDSourceCode,
                    enEDSourceStatus = enquiriesDashboardQueryInputEntity.enEDSourceStatus,
                    enCDClientGroupDescription = enquiriesDashboardQueryInputEntity.enCDClientGroup,
                    enECAvailabilityReason = enquiriesDashboardQueryInputEntity.enECAvailabilityReason,
                    enNewStatus = enquiriesDashboardQueryInputEntity.enNewStatus,
                    enActionRequiredStatus = enquiriesDashboardQueryInputEntity.enActionRequiredStatus,
                    enAssignedStatus = enquiriesDashboardQueryInputEntity.enAssignedStatus,
                    enPossibleDuplicatesStatus = enquiriesDashboardQueryInputEntity.enPossibleDuplicatesStatus,
                    enActionedStatus = enquiriesDashboardQueryInputEntity.enActionedStatus,
                    enClosedStatus = enquiriesDashboardQueryInputEntity.enClosedStatus,
                    enEDDateAddedFrom = enquiriesDashboardQueryInputEntity.enEDDateAddedFrom,
                    enEDDateAddedTo = enquiriesDashboardQueryInputEntity.enEDDateAddedTo,
                    enManualStatus = enquiriesDashboardQueryInputEntity.enManualStatus,
                    enBuddy = enquiriesDashboardQueryInputEntity.enBuddy,
                    propertyName = enquiriesDashboardQueryInputEntity.propertyName,
                    privateNotes = enquiriesDashboardQueryInputEntity.privateNotes,

                    RequestingPageNumber = startIndex / pageSize + 1,
                    EnquiriesPerPage = pageSize,
                    SortByField = sortColumn,
                    IsSortByAscending = isSortByAscending,
                    enEDRMC = enquiriesDashboardQueryInputEntity.enEDRMC,
                    enEmployeeID = enquiriesDashboardQueryInputEntity.enEmployeeID,

                    enSfAssigneeOfficeAddress = enquiriesDashboardQueryInputEntity.enSfAssigneeOfficeAddress,
                    enSfBudgetAmount = enquiriesDashboardQueryInputEntity.enSfBudgetAmount,
                    enSfInvoiceAddress = enquiriesDashboardQueryInputEntity.enSfInvoiceAddress,
                    enSfInvoiceEmail = enquiriesDashboardQueryInputEntity.enSfInvoiceEmail,
                    enSfOfficeAddress = enquiriesDashboardQueryInputEntity.enSfOfficeAddress,
                    enECLowestOfferedRate = enquiriesDashboardQueryInputEntity.enECLowestOfferedRate,
                    enECHighestOfferedRate = enquiriesDashboardQueryInputEntity.enECHighestOfferedRate,
                    enECOfferedCurrency= enquiriesDashboardQueryInputEntity.enECOfferedCurrency
            };

                // The search runs against the index through the service. Each hit is mapped in the
                // order the service returns it.
                EnquirySearchResultsEntity enquirySearchResultsEntity = new EnquirySearchService().SearchAndGetResults(enquirySearchInputEntity);

                List<EnquiryResultEntity> listOfDashboardResults = new List<EnquiryResultEntity>();
                foreach (var searchResult in enquirySearchResultsEntity.EnquirySearchResults)
                {
                    EnquiryResultEntity resultToBeAdded = new EnquiryResultEntity()
                    {
                        disHighlight = Common.Utilities.HighlightCssIfNextActionTimeHasCrossed(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDateNextAction), Common.Utilities.ConvertToString(searchResult.EnEdTimeNextAction)),
                        enManualStatus = searchResult.EnEdManualStatus,
                        enCode = searchResult.EnCode
                    };
                    // If the last name is null, "None ." is appended after the first name. A null
                    // first name leaves a leading space. For example, first "Ann" with no last
                    // name displays as "Ann None .".
                    resultToBeAdded.usFullName = (searchResult?.UsFirstName + " " + (searchResult?.UsLastName ?? "None ."));
                    resultToBeAdded.enClientName = (searchResult.EnCdClientName);
                    resultToBeAdded.enFullName = (searchResult.EnPrimaryContactName);
                    resultToBeAdded.coName = (searchResult.EnEdCountryName);
                    resultToBeAdded.ciDescription = (searchResult.EnEdCityName);
                    resultToBeAdded.correctedCiDescription = searchResult.EnEdCorrectedCity;
                    resultToBeAdded.bcDescription = (searchResult.EnEdBudgetCategoryName);
                    resultToBeAdded.soDescription = (searchResult.EnEdSoDescription);
                    resultToBeAdded.drReason = (searchResult.EnEcDeadReasonName);
                    // A close date equal to DateTime.MinValue is treated like null. Both leave the
                    // displayed closed date empty instead of formatting the minimum date.
                    resultToBeAdded.disClosedDate = (searchResult.EnEcCloseDate == null || searchResult.EnEcCloseDate == DateTime.MinValue) ? null : Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEcCloseDate));
                    resultToBeAdded.disDateOfArrival = Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDateOfArrival));

                    resultToBeAdded.enEDNights = (searchResult.EnEdNights.ToString());
                    resultToBeAdded.disProgressWord = (Common.Utilities.ConvertToProgressWord((searchResult.EnProgress)));
                    resultToBeAdded.enCDCompanyName = (searchResult.EnCdCompanyName);
                    resultToBeAdded.disCheckedWord = (Common.Utilities.ConvertToChecked((searchResult.EnChecked)));
                    resultToBeAdded.disCheckedClass = (Common.Utilities.ConvertToCheckedClass(
                        (searchResult.EnChecked)));
                    resultToBeAdded.disProgressClass = (Common.Utilities.ConvertToProgressClass((searchResult.EnProgress)));
                    resultToBeAdded.enCDEmailAddress = (searchResult.EnCdEmailAddress);
                    resultToBeAdded.enProgress = (searchResult.EnProgress);
                    resultToBeAdded.enPrimaryContactName = (searchResult.EnPrimaryContactName);
                    resultToBeAdded.enPrimarySalutation = (searchResult.EnPrimarySalutation);
                    resultToBeAdded.enCDClientCode = (searchResult.EnCdClientCode.ToString());
                    resultToBeAdded.clClientGroup = (searchResult.ClClientGroupName);
                    resultToBeAdded.enCDFaxNo = (searchResult.EnCdFaxNo);
                    resultToBeAdded.enCDAddress1 = (searchResult.EnCdAddress1);
                    resultToBeAdded.enCDPostCode = (searchResult.EnCdPostCode);
                    resultToBeAdded.enCDJobTitle = (searchResult.EnCdJobTitle);
                    resultToBeAdded.enCDTelephone1 = (searchResult.EnCdTelephone1);
                    resultToBeAdded.enCDSkype = (searchResult.EnCdSkype);
                    resultToBeAdded.enCDTimeZone = (searchResult.EnCdTimeZone.ToString());
                    resultToBeAdded.enCDAddress2 = (searchResult.EnCdAddress2);
                    resultToBeAdded.enCDAddress3 = (searchResult.EnCdAddress3);
                    resultToBeAdded.enCDAddress4 = (searchResult.EnCdAddress4);
                    resultToBeAdded.enCDAddress5 = (searchResult.EnCdAddress5);
                    resultToBeAdded.enCDTASAccountOwner = (searchResult.EnCdTasAccountOwner);
                    resultToBeAdded.enCDGroupContact = (searchResult.EnCdGroupContact);
                    resultToBeAdded.enCDNotes = (searchResult.EnCdNotes);


                    resultToBeAdded.enTRClientCode = (searchResult.EnTrClientCode.ToString());
                    resultToBeAdded.enTRTitle = (searchResult.EnTrTitle);
                    resultToBeAdded.enTRFirstName = (searchResult.EnTrFirstName);
                    resultToBeAdded.enTRLastName = (searchResult.EnTrLastName);
                    resultToBeAdded.enTRCompanyName = (searchResult.EnTrCompanyName);
                    resultToBeAdded.enTRJobTitle = (searchResult.EnTrJobTitle);
                    resultToBeAdded.enTRTelephone1 = (searchResult.EnTrTelephone1);
                    resultToBeAdded.enTRSkype = (searchResult.EnTrSkype);
                    resultToBeAdded.enTRTimeZone = (searchResult.EnTrTimeZone.ToString());
                    resultToBeAdded.enTRCountryName = (searchResult.EnTrCountryName);
                    resultToBeAdded.enTRFaxNo = (searchResult.EnTrFaxNo);
                    resultToBeAdded.enTREmailAddress = (searchResult.EnTrEmailAddress);
                    resultToBeAdded.enTRAddress1 = (searchResult.EnTrAddress1);
                    resultToBeAdded.enTRAddress2 = (searchResult.EnTrAddress2);
                    resultToBeAdded.enTRAddress3 = (searchResult.EnTrAddress3);
                    resultToBeAdded.enTRAddress4 = (searchResult.EnTrAddress4);
                    resultToBeAdded.enTRAddress5 = (searchResult.EnTrAddress5);
                    resultToBeAdded.enTRPostCode = (searchResult.EnTrPostCode);
                    resultToBeAdded.enTRTASAccountOwner = (searchResult.EnTrTasAccountOwner);
                    resultToBeAdded.enTRNotes = (searchResult.EnTrNotes);


                    resultToBeAdded.enEDChildrensAges = (searchResult.EnEdChildrensAges);
                    resultToBeAdded.enEDDoubleBedroom = (searchResult.EnEdDoubleBedroom.ToString());
                    resultToBeAdded.enEDTwinBedroom = (searchResult.EnEdTwinBedroom.ToString());
                    resultToBeAdded.enEDSingleBedroom = (searchResult.EnEdSingleBedroom.ToString());
                    resultToBeAdded.enEDExtraBeds = (searchResult.EnEdExtraBeds.ToString());
                    resultToBeAdded.enEDSpecificApartment = (searchResult.EnEdSpecificApartment);
                    resultToBeAdded.atDescription = (searchResult.EnEdApartmentTypeDescription);
                    resultToBeAdded.enEDMaxDistance = (searchResult.EnEdMaxDistance);
                    resultToBeAdded.enEDDesiredLocationInfo = (searchResult.EnEdDesiredLocationInfo);
                    resultToBeAdded.enEDTripType = (searchResult.EnEdTripType);
                    resultToBeAdded.enEDSpecialInterest = (searchResult.EnEdSpecialInterest);
                    resultToBeAdded.disChecked = (Common.Utilities.ConvertToChecked((searchResult.EnChecked)));
                    resultToBeAdded.enEDTimeOfArrival = (searchResult.EnEdTimeOfArrival);
                    resultToBeAdded.enED1EmailAddress = (searchResult.EnEd1EmailAddress);
                    resultToBeAdded.enED2EmailAddress = (searchResult.EnEd2EmailAddress);
                    resultToBeAdded.enED1Relationship = (searchResult.EnEd1Relationship);
                    resultToBeAdded.enED2Relationship = (searchResult.EnEd2Relationship);
                    resultToBeAdded.enEDNoAdultPassengers = (searchResult.EnEdNoAdultPassengers);
                    resultToBeAdded.enEDTimeNextAction = (searchResult.EnEdTimeNextAction);
                    resultToBeAdded.enEDTimeAdded = (searchResult.EnEdTimeAdded);
                    resultToBeAdded.disNextAction = (Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDateNextAction)));
                    resultToBeAdded.enEDOrderRef = (searchResult.EnEdOrderRef);
                    resultToBeAdded.enED1PrimaryContact = (searchResult.EnEd1PrimaryContact.ToString());
                    resultToBeAdded.enED1Title = (searchResult.EnEd1Title);
                    resultToBeAdded.enED1FirstName = (searchResult.EnEd1FirstName);
                    resultToBeAdded.enED1LastName = (searchResult.EnEd1LastName);
                    resultToBeAdded.enED1Age = (searchResult.EnEd1Age.ToString());
                    resultToBeAdded.enED2Title = (searchResult.EnEd2Title);
                    resultToBeAdded.enED2FirstName = (searchResult.EnEd2FirstName);
                    resultToBeAdded.enED2LastName = (searchResult.EnEd2LastName);
                    resultToBeAdded.enED2Age = (searchResult.EnEd2Age.ToString());
                    resultToBeAdded.enEDTotalPassengers = (searchResult.EnEdTotalPassengers);
                    resultToBeAdded.enEDPreferredContact = (searchResult.EnEdPreferredContact);
                    resultToBeAdded.enEDComments = (searchResult.EnEdComments);
                    resultToBeAdded.enEDNoChildren = (searchResult.EnEdNoChildren);
                    // Assigned user is multi-valued in the search result. Only its first value is
                    // shown, and a null list becomes an empty string.
                    resultToBeAdded.enEDUserAssigned = (searchResult.EnEdUserAssigned != null ? searchResult.EnEdUserAssigned.FirstOrDefault() : "");
                    resultToBeAdded.enCDClientGroupName = (searchResult.EnCdGroupName);
                    resultToBeAdded.enTRClientGroupName = (searchResult.EnTrGroupName);
                    resultToBeAdded.disDepartureDate = (Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDepartureDate)));
                    resultToBeAdded.disDateAdded = (Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDateAdded)));
                    resultToBeAdded.enCDCountryName = (searchResult.EnCdCountryName);
                    resultToBeAdded.disDateLastAction = (Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(searchResult.EnEdDateLastActioned)));
                    resultToBeAdded.enECFiveStarRef = (searchResult.EnEcFiveStarRef);
                    resultToBeAdded.enDuplicates = (searchResult.EnDuplicates);
                    resultToBeAdded.enEDBudgetInGBP = (searchResult.EnEdBudgetInGbp);
                    resultToBeAdded.enTRMiddleName = (searchResult.EnTrMiddleName);
                    resultToBeAdded.enEDDesiredLocation = (searchResult.EnEdDesiredLocation);
                    resultToBeAdded.enTRPostCode = (searchResult.EnTrPostCode);
                    resultToBeAdded.enEDLeadPassengerName = (searchResult.EnEdLeadPassengerName);
                    resultToBeAdded.enEDDateAdded = (searchResult.EnEdDateAdded);
                    resultToBeAdded.enEDUTCDateAdded = (searchResult.EnEdUtcDateAdded);
                    resultToBeAdded.enECCloseDate = (searchResult.EnEcCloseDate);
                    resultToBeAdded.enECCloseDateUTC = (searchResult.EnEcCloseDateUtc);
                    resultToBeAdded.enECOfferedCurrency = (searchResult.EnEcOfferedCurrencyName);
                    resultToBeAdded.enECLowestOfferedRate= (searchResult.EnEcLowestOfferedRate);
                    resultToBeAdded.enECHighestOfferedRate = (searchResult.EnEcHighestOfferedRate);
                    resultToBeAdded.enEDDateNextAction = (searchResult.EnEdDateNextAction);
                    resultToBeAdded.enEDDateLastAction = (searchResult.EnEdDateLastActioned);
                    resultToBeAdded.enEDUTCNextActioned = (searchResult.EnEdUtcNextActioned);
                    resultToBeAdded.enEDUTCLastActioned = (searchResult.EnEdUtcLastActioned);
                    resultToBeAdded.enEDState = (searchResult.enEDState);
                    resultToBeAdded.enEDRMC = (searchResult.enEDRMC);


                    resultToBeAdded.enSfAssigneeOfficeAddress = (searchResult.enSfAssigneeOfficeAddress);
                    resultToBeAdded.enSfBudgetAmount = (searchResult.enSfBudgetAmount);
                    resultToBeAdded.enSfInvoiceAddress = (searchResult.enSfInvoiceAddress);
                    resultToBeAdded.enSfInvoiceEmail = (searchResult.enSfInvoiceEmail);
                    resultToBeAdded.enSfOfficeAddress = (searchResult.enSfOfficeAddress);
                    // Employee id is multi-valued as well. Only the first value is kept, and a
                    // null list gives an empty string.
                    resultToBeAdded.enEmployeeID = (searchResult.enEmployeeID != null ? searchResult.enEmployeeID.FirstOrDefault() : "");

                    listOfDashboardResults.Add(resultToBeAdded);
                }
                return Json(new
                {
                    draw = draw,
                    recordsFiltered = (enquirySearchResultsEntity.SearchResultsEnquiriesCount == 0) ? 0 : enquirySearchResultsEntity.SearchResultsEnquiriesCount,
                    recordsTotal = (enquirySearchResultsEntity.SearchResultsEnquiriesCount == 0) ? 0 : enquirySearchResultsEntity.SearchResultsEnquiriesCount,
                    data = listOfDashboardResults
                });
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }
        /// <summary>
        /// Get Solr Column names
        /// </summary>
        /// <param name="sortColumn"></param>
        /// <returns></returns>
        private string GetSolrColumnNames(string sortColumn)

        {
            if (sortColumn == "enCode")
                return "enquiry_enCode";

            // Names are matched exactly and case-sensitively, and the first matching check wins.
            if (sortColumn == "enEDUserAssigned")
                return "enquiry_enEDUserAssigned";

            if (sortColumn == "enPrimaryContactName")
                return "enquiry_enPrimaryContactName";

            if (sortColumn == "enCDCompanyName")
                return "enquiry_enCDCompanyName";

            if (sortColumn == "enEDBudgetInGBP")
                return "enquiry_enEDBudgetInGBP";

            if (sortColumn == "enCDTitle")
                return "enquiry_enCDTitle";

            if (sortColumn == "enCDFirstName")
                return "enquiry_enCDFirstName";

            if (sortColumn == "enCDLastName")
                return "enquiry_enCDLastName";

            // The city sort maps to the indexed city name, not to a city id, because
            // "enEDCityCode" here names the grid column. "ciDescription" below maps to the same
            // field, so both columns sort identically.
            if (sortColumn == "enEDCityCode")
                return "enquiry_enEDCityName";

            if (sortColumn == "enECFiveStarRef")
                return "enquiry_enECFiveStarRef";

            if (sortColumn == "enEDSpecialInterest")
                return "enquiry_enEDSpecialInterest";

            if (sortColumn == "enCDClientGroup")
                return "enquiry_enCDGroupName";

            if (sortColumn == "enCDClientGroupDescription")
                return "enquiry_enCDGroupNameDescription";

            if (sortColumn == "enEDSourceCode")
                return "enquiry_enEDSourceDescription";

            if (sortColumn == "enEDNights")
                return "enquiry_enEDNights";

            if (sortColumn == "enECOfferedCurrency")
                return "enquiry_enECOfferedCurrency";

            if (sortColumn == "enECLowestOfferedRate")
                return "enquiry_enECLowestOfferedRate";

            if (sortColumn == "enECHighestOfferedRate")
                return "enquiry_enECHighestOfferedRate";

            if (sortColumn == "enProgress")
                return "enquiry_enProgress";

            if (sortColumn == "enCDCompanyName")
                return "enquiry_enCDCompanyName";

            // The lead passenger column sorts on the primary contact name field.
            // "enPrimaryContactName" and "enFullName" also map there, so all three sort the same
            // way.
            if (sortColumn == "enEDLeadPassengerName")
                return "enquiry_enPrimaryContactName";

            if (sortColumn == "enPrimarySalutation")
                return "enquiry_enPrimarySalutation";

            if (sortColumn == "enCDJobTitle")
                return "enquiry_enCDJobTitle";

            if (sortColumn == "enCDTelephone1")
                return "enquiry_enCDTelephone1";

            if (sortColumn == "enCDSkype")
                return "enquiry_enCDSkype";

            if (sortColumn == "enCDTimeZone")
                return "enquiry_enCDTimeZone";

            if (sortColumn == "enCDFaxNo")
                return "enquiry_enCDFaxNo";

            if (sortColumn == "enCDEmailAddress")
                return "enquiry_enCDEmailAddress";

            if (sortColumn == "enCDAddress1")
                return "enquiry_enCDAddress1";

            if (sortColumn == "enCDAddress2")
                return "enquiry_enCDAddress2";

            if (sortColumn == "enCDAddress3")
                return "enquiry_enCDAddress3";

            if (sortColumn == "enCDAddress4")
                return "enquiry_enCDAddress4";

            if (sortColumn == "enCDAddress5")
                return "enquiry_enCDAddress5";

            if (sortColumn == "enCDPostCode")
                return "enquiry_enCDPostCode";

            if (sortColumn == "enCDTASAccountOwner")
                return "enquiry_enCDTasAccountOwner";

            if (sortColumn == "enCDGroupContact")
                return "enquiry_enCDGroupContact";

            if (sortColumn == "enCDNotes")
                return "enquiry_enCDNotes";

            if (sortColumn == "enTRTitle")
                return "enquiry_enTRTitle";

            if (sortColumn == "enTRFirstName")
                return "enquiry_enTRFirstName";

            if (sortColumn == "enTRMiddleName")
                return "enquiry_enTRMiddleName";

            if (sortColumn == "enTRLastName")
                return "enquiry_enTRLastName";

            if (sortColumn == "enTRCompanyName")
                return "enquiry_enTRCompanyName";

            if (sortColumn == "enTRJobTitle")
                return "enquiry_enTRJobTitle";

            if (sortColumn == "enTRTelephone1")
                return "enquiry_enTRTelephone1";
            if (sortColumn == "enTRSkype")
                return "enquiry_enTRSkype";

            if (sortColumn == "enTRTimeZone")
                return "enquiry_enTRTimeZone";

            if (sortColumn == "enTRCountryCode")
                return "enquiry_EnTrCountryName";

            if (sortColumn == "enTRFaxNo")
                return "enquiry_enTRFaxNo";

            if (sortColumn == "enTREmailAddress")
                return "enquiry_enTREmailAddress";

            if (sortColumn == "enTRAddress1")
                return "enquiry_enTRAddress1";

            if (sortColumn == "enTRAddress2")
                return "enquiry_enTRAddress2";

            if (sortColumn == "enTRAddress3")
                return "enquiry_enTRAddress3";

            if (sortColumn == "enTRAddress4")
                return "enquiry_enTRAddress4";
            if (sortColumn == "enTRAddress5")
                return "enquiry_enTRAddress5";

            if (sortColumn == "enTRPostCode")
                return "enquiry_enTRPostCode";

            if (sortColumn == "enTRTASAccountOwner")
                return "enquiry_enTRTASAccountOwner";

            if (sortColumn == "enTRNotes")
                return "enquiry_enTRNotes";

            if (sortColumn == "enEDSpecificApartment")
                return "enquiry_enEDSpecificApartment";

            if (sortColumn == "enEDMaxDistance")
                return "enquiry_enEDMaxDistance";

            if (sortColumn == "enEDDesiredLocation")
                return "enquiry_enEDDesiredLocation";

            if (sortColumn == "enEDTripType")
                return "enquiry_enEDTripType";

            if (sortColumn == "enED1PrimaryContact")
                return "enquiry_enED1PrimaryContact";

            if (sortColumn == "enED1Title")
                return "enquiry_enED1Title";

            if (sortColumn == "enED1FirstName")
                return "enquiry_enED1FirstName";

            if (sortColumn == "enED1LastName")
                return "enquiry_enED1LastName";

            if (sortColumn == "enED1Age")
                return "enquiry_enED1Age";

            if (sortColumn == "enED1EmailAddress")
                return "enquiry_enED1EmailAddress";

            if (sortColumn == "enED1Relationship")
                return "enquiry_enED1Relationship";

            if (sortColumn == "enED2Title")
                return "enquiry_enED2Title";

            if (sortColumn == "enED2FirstName")
                return "enquiry_enED2FirstName";

            if (sortColumn == "enED2LastName")
                return "enquiry_enED2LastName";

            if (sortColumn == "enED2Age")
                return "enquiry_enED2Age";

            if (sortColumn == "enED2EmailAddress")
                return "enquiry_enED2EmailAddress";

            if (sortColumn == "enED2Relationship")
                return "enquiry_enED2Relationship";

            if (sortColumn == "enEDTotalPassengers")
                 return "enquiry_enEDTotalPassengers";
                           
            if (sortColumn == "enEDPreferredContact")
                return "enquiry_enEDPreferredContact";

            if (sortColumn == "enEDComments")
                return "enquiry_enEDComments";

            if (sortColumn == "enEDNoAdultPassengers")
                return "enquiry_enEDNoAdultPassengers";

            if (sortColumn == "enEDNoChildren")
                return "enquiry_enEDNoChildren";

            if (sortColumn == "enEDChildrensAges")
                return "enquiry_enEDChildrensAges";

            if (sortColumn == "enEDDoubleBedroom")
                return "enquiry_enEDDoubleBedroom";

            if (sortColumn == "enEDTwinBedroom")
                return "enquiry_enEDTwinBedroom";

            if (sortColumn == "enEDSingleBedroom")
                return "enquiry_enEDSingleBedroom";

            if (sortColumn == "enEDExtraBeds")
                return "enquiry_enEDExtraBeds";

            if (sortColumn == "enManualStatus")
                return "enquiry_enManualStatus";

            if (sortColumn == "disDateOfArrival")
                return "enquiry_enEDDateOfArrival";

            if (sortColumn == "disDateAdded")
                return "enquiry_enEDDateAdded";

            if (sortColumn == "disDepartureDate")
                return "enquiry_enEDDepartureDate";

            if (sortColumn == "disNextAction")
                return "enquiry_enEDDateNextAction";

            if (sortColumn == "disDateLastAction")
                return "enquiry_enEDDateLastActioned";

            // The assigned-user column sorts on the assigned user field, not on the displayed full
            // name built in GetEnquiriesDashboard.
            if(sortColumn == "usFullName")
                return "enquiry_enEDAssignedUser";

            if(sortColumn =="enClientName")
                return "enquiry_enCDClientName";

            if(sortColumn=="ciDescription")
                return "enquiry_enEDCityName";

            if(sortColumn=="soDescription")
                return "enquiry_enEDSoDescription";

            if(sortColumn== "enFullName")
                return "enquiry_enPrimaryContactName";

            if(sortColumn=="coName")
            return "enquiry_enEDCountryName";

            // Progress sorts on the progress-word field, which can order differently from the
            // numeric "enProgress" field mapped above.
            if(sortColumn=="disProgressWord")
                return "enquiry_enProgressWord";

            if (sortColumn == "enEDState")
                return "enquiry_enEDState";

            if (sortColumn == "enEDRMC")
                return "enquiry_enEDRMC";

            if (sortColumn == "enSfAssigneeOfficeAddress")
                return "enquiry_enSfAssigneeOfficeAddress";


            if (sortColumn == "enSfInvoiceAddress")
                return "enquiry_enSfInvoiceAddress";

            if (sortColumn == "enSfInvoiceEmail")
                return "enquiry_enSfInvoiceEmail";

            if (sortColumn == "enSfOfficeAddress")
                return "enquiry_enSfOfficeAddress";

            if(sortColumn== "enEmployeeID")
                return "enquiry_enEdEmployeeId";

             // Any client column name not listed above falls back to sorting by enquiry code. The
             // caller relies on this: a blank or unknown column still produces a valid sort field.
             return "enquiry_enCode";


        }

        #region "Columns Stored Procedures"
        /// <summary>
        /// SaveQueryDetails
        /// </summary>
        /// <param name="detailsOfQuery"></param>
        /// <returns></returns>
        [HttpPost]
        public int SaveQueryDetails(UserQueryClientEntity detailsOfQuery)
        {
            try
            {
                LoggingManager.Info("SaveQueryDetails detailsOfQuery " + detailsOfQuery);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    int queryId = 0;
                    var userId = UserService.GetUserRecord(detailsOfQuery.user)?.usID;
                    // An id of 0 means create a new query; any other id updates that row. The
                    // return value is the saved id. A return of 0 covers a failed insert, an
                    // update of a missing row, or any exception.
                    if (detailsOfQuery.UserQueryId == 0)
                    {
                        var query = new UserQuery()
                        {
                            UserId = userId,
                            /*Consecutive white space in the query name is collapsed to a single space
                             so that names such as $privatenotefreetextsearch$ match when the query is edited.
                             */
                            QueryName = Regex.Replace(detailsOfQuery.QueryName, @"\s+", " "),
                            QueryType = detailsOfQuery.QueryType,
                            CreatedBy = userId,
                            UpdatedBy = userId,
                            CreatedDate = DateTime.Now,
                            UpdatedDate = DateTime.Now,
                            enCode = detailsOfQuery.enCode,
                            usFullName = detailsOfQuery.usFullName,
                            enEDSpecialInterest = detailsOfQuery.enEDSpecialInterest,
                            coName = detailsOfQuery.coName,
                            ciDescription = detailsOfQuery.ciDescription,
                            correctedCiDescription = detailsOfQuery.correctedCiDescription,
                            enEDDateOfArrivalFrom = detailsOfQuery.enEDDateOfArrivalFrom,
                            enEDDateOfArrivalTo = detailsOfQuery.enEDDateOfArrivalTo,
                            enEDDepartureDateFrom = detailsOfQuery.enEDDepartureDateFrom,
                            enEDDepartureDateTo = detailsOfQuery.enEDDepartureDateTo,
                            enEDDateClosedFrom = detailsOfQuery.enEDDateClosedFrom,
                            enEDDateClosedTo = detailsOfQuery.enEDDateClosedTo,
                            enEDNightsFrom = detailsOfQuery.enEDNights,
                            enEDNightsTo = detailsOfQuery.enEDNightsTo,
                            enEDBudgetCategoryCode = BudgetCategoryService.GetBudgetCategoryCode(detailsOfQuery.enEDBudgetCategoryCode),
                            enECDeadReasonCode = DeadReasonService.GetDeadReasonCode(detailsOfQuery.enECDeadReasonCode),
                            enClientName = detailsOfQuery.enClientName,
                            enCDCompanyName = detailsOfQuery.enCDCompanyName,
                            enEDLeadPassengerName = detailsOfQuery.enFullName,
                            soDescription = detailsOfQuery.enEDSourceCode,
                            enCDClientGroup = ClientGroupService.GetClientGroupCode(detailsOfQuery.enCDClientGroup),
                            enECAvailabilityReason = detailsOfQuery.enECAvailabilityReason,
                            enNewStatus = detailsOfQuery.enNewStatus,
                            enActionedStatus = detailsOfQuery.enActionedStatus,
                            enAssignedStatus = detailsOfQuery.enAssignedStatus,
                            enClosedStatus = detailsOfQuery.enClosedStatus,
                            enPossibleDuplicatesStatus = detailsOfQuery.enPossibleDuplicatesStatus,
                            enActionRequiredStatus = detailsOfQuery.enActionRequiredStatus,
                            enEDDateAddedFrom = detailsOfQuery.enEDDateAddedFrom,
                            enEDDateAddedTo = detailsOfQuery.enEDDateAddedTo,
                            enManualStatus = detailsOfQuery.enManualStatus,
                            enArrivalValue = detailsOfQuery.enArrivalValue,
                            enArrivalDays = detailsOfQuery.enArrivalDays,
                            enArrivalDate = detailsOfQuery.enArrivalDate,
                            enDepartureValue = detailsOfQuery.enDepartureValue,
                            enDepartureDays = detailsOfQuery.enDepartureDays,
                            enDepartureDate = detailsOfQuery.enDepartureDate,
                            enClosedDateValue = detailsOfQuery.enClosedDateValue,
                            enClosedDays = detailsOfQuery.enClosedDays,
                            enClosedDate = detailsOfQuery.enClosedDate,
                            enDateAddedvalue = detailsOfQuery.enDateAddedvalue,
                            enDateAddedDays = detailsOfQuery.enDateAddedDays,
                            enDateAddedDate = detailsOfQuery.enDateAddedDate,
                            propertyName = detailsOfQuery.propertyName,
                            privateNotes = detailsOfQuery.privateNotes,
                            enEDBudgetAmountFrom = detailsOfQuery.enEDBudgetAmountFrom,
                            enEDBudgetAmountTo = detailsOfQuery.enEDBudgetAmountTo,
                            enEDBudgetValue = detailsOfQuery.enEDBudgetValue,
                            enEDBudgetAmount = detailsOfQuery.enEDBudgetAmount,
                            enEDSourceStatus = detailsOfQuery.enEDSourceStatus,

                            enEDRMC = detailsOfQuery.enEDRMC,
                            enEmployeeID = detailsOfQuery.enEmployeeID,
                            enCDClientGroupDescription = detailsOfQuery.enCDClientGroup,

                            enECLowestOfferedRate=  detailsOfQuery.enECLowestOfferedRate,   
                            enECHighestOfferedRate= detailsOfQuery.enECHighestOfferedRate, 
                            enECOfferedCurrency=    detailsOfQuery.enECOfferedCurrency,
                        };
                        entities.UserQueries.Add(query);
                        entities.SaveChanges();
                        // The new id is read after SaveChanges because the database assigns it on
                        // insert.
                        queryId = query.UserQueryId;
                        TrackingAPI.InsertTrackingRecord(
                        "Create Query",
                        new Dictionary<string, string>()
                        {
                        {"User", detailsOfQuery.user},
                        {"QueryName", detailsOfQuery.QueryName},
                        {"QueryType", detailsOfQuery.QueryType},
                        });
                    }
                    else
                    {
                        var userQuery = entities.UserQueries.FirstOrDefault(x => x.UserQueryId == detailsOfQuery.UserQueryId);
                        if (userQuery != null)
                        {
                            // Updating a query reassigns its owner to the user who saved it. The
                            // same applies to UpdatedBy, so a Personal query edited by another
                            // user moves to that user's list.
                            userQuery.UserId = userId;
                            // A null name on update keeps the stored name. Any other value,
                            // including an uncollapsed one, is stored exactly as sent.
                            if (detailsOfQuery.QueryName != null)
                            {
                                userQuery.QueryName = detailsOfQuery.QueryName;

                            }
                            userQuery.UpdatedBy = userId;
                            userQuery.UpdatedDate = DateTime.Now;
                            userQuery.enCode = detailsOfQuery.enCode;
                            userQuery.usFullName = detailsOfQuery.usFullName;
                            userQuery.enEDSpecialInterest = detailsOfQuery.enEDSpecialInterest;
                            userQuery.coName = detailsOfQuery.coName;
                            userQuery.ciDescription = detailsOfQuery.ciDescription;
                            userQuery.correctedCiDescription = detailsOfQuery.correctedCiDescription;
                            userQuery.enEDDateOfArrivalFrom = detailsOfQuery.enEDDateOfArrivalFrom;
                            userQuery.enEDDateOfArrivalTo = detailsOfQuery.enEDDateOfArrivalTo;
                            userQuery.enEDDepartureDateFrom = detailsOfQuery.enEDDepartureDateFrom;
                            userQuery.enEDDepartureDateTo = detailsOfQuery.enEDDepartureDateTo;
                            userQuery.enEDDateClosedFrom = detailsOfQuery.enEDDateClosedFrom;
                            userQuery.enEDDateClosedTo = detailsOfQuery.enEDDateClosedTo;
                            // The form's single nights value is stored as the "from" bound of the
                            // nights range.
                            userQuery.enEDNightsFrom = detailsOfQuery.enEDNights;
                            userQuery.enEDNightsTo = detailsOfQuery.enEDNightsTo;
                            userQuery.enEDBudgetCategoryCode = BudgetCategoryService.GetBudgetCategoryCode(detailsOfQuery.enEDBudgetCategoryCode);
                            userQuery.enECDeadReasonCode = DeadReasonService.GetDeadReasonCode(detailsOfQuery.enECDeadReasonCode);
                            userQuery.enClientName = detailsOfQuery.enClientName;
                            userQuery.enCDCompanyName = detailsOfQuery.enCDCompanyName;
                            userQuery.enEDLeadPassengerName = detailsOfQuery.enFullName;
                            userQuery.soDescription = detailsOfQuery.enEDSourceCode;
                            userQuery.enCDClientGroup = ClientGroupService.GetClientGroupCode(detailsOfQuery.enCDClientGroup);
                            // The client group is stored twice: once as the code looked up by
                            // ClientGroupService and once as the text the client sent.
                            userQuery.enCDClientGroupDescription = detailsOfQuery.enCDClientGroup;
                            userQuery.enNewStatus = detailsOfQuery.enNewStatus;
                            userQuery.enActionedStatus = detailsOfQuery.enActionedStatus;
                            userQuery.enAssignedStatus = detailsOfQuery.enAssignedStatus;
                            userQuery.enClosedStatus = detailsOfQuery.enClosedStatus;
                            userQuery.enPossibleDuplicatesStatus = detailsOfQuery.enPossibleDuplicatesStatus;
                            userQuery.enActionRequiredStatus = detailsOfQuery.enActionRequiredStatus;
                            userQuery.enEDDateAddedFrom = detailsOfQuery.enEDDateAddedFrom;
                            userQuery.enEDDateAddedTo = detailsOfQuery.enEDDateAddedTo;
                            userQuery.enManualStatus = detailsOfQuery.enManualStatus;
                            userQuery.enArrivalValue = detailsOfQuery.enArrivalValue;
                            userQuery.enArrivalDays = detailsOfQuery.enArrivalDays;
                            userQuery.enArrivalDate = detailsOfQuery.enArrivalDate;
                            userQuery.enDepartureValue = detailsOfQuery.enDepartureValue;
                            userQuery.enDepartureDays = detailsOfQuery.enDepartureDays;
                            userQuery.enDepartureDate = detailsOfQuery.enDepartureDate;
                            userQuery.enClosedDateValue = detailsOfQuery.enClosedDateValue;
                            userQuery.enClosedDays = detailsOfQuery.enClosedDays;
                            userQuery.enClosedDate = detailsOfQuery.enClosedDate;
                            userQuery.enDateAddedvalue = detailsOfQuery.enDateAddedvalue;
                            userQuery.enDateAddedDays = detailsOfQuery.enDateAddedDays;
                            userQuery.enDateAddedDate = detailsOfQuery.enDateAddedDate;
                            userQuery.propertyName = detailsOfQuery.propertyName;
                            userQuery.privateNotes = detailsOfQuery.privateNotes;
                            userQuery.enEDBudgetAmountFrom = detailsOfQuery.enEDBudgetAmountFrom;
                            userQuery.enEDBudgetAmountTo = detailsOfQuery.enEDBudgetAmountTo;
                            userQuery.enEDBudgetValue = detailsOfQuery.enEDBudgetValue;
                            userQuery.enECAvailabilityReason = detailsOfQuery.enECAvailabilityReason;
                            userQuery.enEDBudgetAmount = detailsOfQuery.enEDBudgetAmount;
                            userQuery.enEDSourceStatus = detailsOfQuery.enEDSourceStatus;
                            userQuery.enEDRMC = detailsOfQuery.enEDRMC;
                            userQuery.enEmployeeID = detailsOfQuery.enEmployeeID;

                            userQuery.enECLowestOfferedRate = detailsOfQuery.enECLowestOfferedRate;
                            userQuery.enECHighestOfferedRate = detailsOfQuery.enECHighestOfferedRate;
                            userQuery.enECOfferedCurrency = detailsOfQuery.enECOfferedCurrency;
                            entities.SaveChanges();
                            queryId = detailsOfQuery.UserQueryId;
                        }

                        // This tracking record is written even when no query with the given id
                        // exists. In that case 0 is returned.
                        TrackingAPI.InsertTrackingRecord(
                        "Update Query",
                        new Dictionary<string, string>()
                        {
                        {"User", detailsOfQuery.user},
                        {"QueryName", detailsOfQuery.QueryName},
                        {"QueryType", detailsOfQuery.QueryType},
                        });
                    }

                    // For an update, the id returned is the one sent in, and only when the row was
                    // found and saved.
                    return queryId;
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return 0;
        }

        /// <summary>
        /// AddProperty
        /// </summary>
        /// <param name="expando"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            try
            {
                // ExpandoObject implements IDictionary<string, object>. Going through it lets a
                // property be set by a runtime name, replacing any existing value.
                var expandoDictionary = (IDictionary<String, object>)expando;
                if (expandoDictionary.ContainsKey(propertyName))
                {
                    expandoDictionary[propertyName] = propertyValue;
                }
                else
                {
                    expandoDictionary.Add(propertyName, propertyValue);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
        }

        /// <summary>
        /// SaveSelectedColumnsQuery
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="queryId"></param>
        /// <param name="selectedColumns"></param>
        /// <returns></returns>
        public string SaveSelectedColumnsQuery(string userId, int queryId, string[] selectedColumns)
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // A null column array, or an unknown user, still returns "Success" with
                    // nothing written.
                    if (selectedColumns != null)
                    {
                        var user = UserService.GetUserRecord(userId);

                        if (user != null)
                        {
                            int usID = user.usID;

                            // Rows are only appended and existing ones are never removed. Calling
                            // this twice for the same query stores each column twice.
                            foreach (var item in selectedColumns.ToList())
                            {
                                SelectedColumn column = new SelectedColumn()
                                {
                                    UserQueryId = queryId,
                                    ColumnSelected = item,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = usID,
                                    UpdatedDate = DateTime.Now,
                                    UpdatedBy = usID
                                };
                                entities.SelectedColumns.Add(column);
                            }
                            entities.SaveChanges();
                        }
                    }
                    return "Success";
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// DeleteAndInsertColumnsByQueryId
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="queryId"></param>
        /// <param name="selectedColumns"></param>
        /// <param name="columnsSorted"></param>
        /// <returns></returns>
        public string DeleteAndInsertColumnsByQueryId(string userId, int queryId, string[] selectedColumns, bool columnsSorted)
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    if (selectedColumns != null)
                    {
                        // Unordered save: only the difference is applied. For example, stored [A,
                        // B, C] with new [B, D] deletes A and C and adds D, and B's row is left
                        // untouched. Except treats both sides as sets, so duplicate names in the
                        // array are added once.
                        if (columnsSorted == false)
                        {
                            List<SelectedColumn> list = entities.SelectedColumns.Where(x => x.UserQueryId == queryId).ToList();

                            // This sequence is deferred, so it is evaluated inside the Contains
                            // calls below, against the already-loaded list.
                            var deletedColumns = list.Select(x => x.ColumnSelected).Except(selectedColumns);

                            var recordsToBeDeleted = list.Where(x => deletedColumns.Contains(x.ColumnSelected)).ToList();

                            bool isChanged = false;

                            if (recordsToBeDeleted.Count > 0)
                            {
                                entities.SelectedColumns.RemoveRange(recordsToBeDeleted);
                                isChanged = true;
                            }

                            var user = UserService.GetUserRecord(userId);

                            if (user != null)
                            {
                                int usID = user.usID;
                                // Only names not already stored are inserted. Comparing against
                                // the same loaded list keeps the added rows disjoint from the
                                // deleted ones.
                                foreach (var item in selectedColumns.Except(list.Select(x => x.ColumnSelected)).ToList())
                                {
                                    SelectedColumn column = new SelectedColumn()
                                    {
                                        UserQueryId = queryId,
                                        ColumnSelected = item,
                                        CreatedDate = DateTime.Now,
                                        CreatedBy = usID,
                                        UpdatedDate = DateTime.Now,
                                        UpdatedBy = usID
                                    };
                                    entities.SelectedColumns.Add(column);
                                    isChanged = true;
                                }
                            }

                            // SaveChanges runs only when a row was removed or added, so
                            // resubmitting the same set writes nothing.
                            if (isChanged)
                            {
                                entities.SaveChanges();
                            }
                        }
                        else
                        {
                            // Ordered save: all stored rows are deleted and the array is
                            // re-inserted in its own order. Nothing is written in this branch when
                            // the query has no stored columns.
                            List<SelectedColumn> list = entities.SelectedColumns.Where(x => x.UserQueryId == queryId).ToList();

                            if (list.Count != 0)
                            {
                                entities.SelectedColumns.RemoveRange(list);

                                var user = UserService.GetUserRecord(userId);
                                if (user != null)
                                {
                                    int usID = user.usID;
                                    foreach (var item in selectedColumns)
                                    {
                                        SelectedColumn column = new SelectedColumn()
                                        {
                                            UserQueryId = queryId,
                                            ColumnSelected = item,
                                            CreatedDate = DateTime.Now,
                                            CreatedBy = usID,
                                            UpdatedDate = DateTime.Now,
                                            UpdatedBy = usID
                                        };
                                        entities.SelectedColumns.Add(column);
                                    }
                                }

                                entities.SaveChanges();
                            }
                        }

                    }
                    return "Success";
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }
        #endregion

        #region "App Routines"
        /// <summary>
        /// GetAllSources
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetAllSources(string source)
        {
            try
            {
                List<V_Sources> listOfSources = SourceService.FindSources(source).ToList();
                return JsonConvert.SerializeObject(listOfSources);
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
                // Errors return an empty JSON list rather than null, so the client always receives
                // an array.
                return JsonConvert.SerializeObject(new List<V_Sources>());
            }
        }

        /// <summary>
        /// GetAllCountries
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        public string GetAllCountries(string country)
        {
            try
            {
                List<Country> listOfCountries = CountryService.FindCountries(country);
                return JsonConvert.SerializeObject(listOfCountries);
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
                // As with sources, an error yields "[]" so the client can bind the result without
                // a null check.
                return JsonConvert.SerializeObject(new List<Country>());
            }

        }
        /// <summary>
        /// getAllUsers
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public string getAllUsers(string user)
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Contains becomes a substring match in SQL. All matches are loaded before the
                    // first ten are taken in memory, in whatever order the database returns them.
                    var allUsersList = entities.V_velbeVoUsers.Where(x => x.usCode.Contains(user)).ToList().Take(10).ToList();
                    return JsonConvert.SerializeObject(allUsersList);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }
        /// <summary>
        /// DeleteQuery
        /// </summary>
        /// <param name="userQueryId"></param>
        /// <returns></returns>
        public string DeleteQuery(int userQueryId)
        {
            try
            {
                LoggingManager.Info("Entered into DeleteQuery method");
                LoggingManager.Info("Query id: " + userQueryId);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var query = entities.UserQueries.FirstOrDefault(x => x.UserQueryId == userQueryId);
                    // Tracking uses the first value of the "UserName" cookie, HTML-encoded.
                    // Without the cookie the delete still proceeds untracked.
                    HttpCookie cookie = Request.Cookies["UserName"];
                    if (cookie != null && query != null)
                    {
                        string userName = Server.HtmlEncode(cookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord(
                        "Delete Query",
                       new Dictionary<string, string>()
                       {
                        {"User", userName},
                        {"QueryName", query.QueryName},
                        {"QueryType", query.QueryType},
                       });
                    }

                    // Column rows are removed before the query row, and both removals are
                    // committed by the single SaveChanges below. When the query does not exist,
                    // SaveChanges is never reached and the column removals are discarded with the
                    // context.
                    List<SelectedColumn> list = entities.SelectedColumns.Where(x => x.UserQueryId == userQueryId).ToList();
                    entities.SelectedColumns.RemoveRange(list);

                    var userQuery = entities.UserQueries.FirstOrDefault(x => x.UserQueryId == userQueryId);
                    if (userQuery != null)
                    {
                        entities.UserQueries.Remove(userQuery);
                        entities.SaveChanges();
                        LoggingManager.Info("Exited from DeleteQuery method");
                        // Returns the deleted query's name, or null when no query has this id.
                        return userQuery.QueryName;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        public string GetUserClientGroup(string userId)
        {
            try
            {
                LoggingManager.Info("Entered into GetUserClientGroup method");
                LoggingManager.Info("User id: " + userId);

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // An unknown user gives a null group code. The group lookup then runs with
                    // null, and null is returned when nothing matches.
                    var clientGroupCode = entities.Users.FirstOrDefault(x => x.usCode == userId)?.usClientGroup;
                    var clientGroup = entities.ClientGroups.FirstOrDefault(x => x.cgCode == clientGroupCode)?.cgOrganisationName;
                    LoggingManager.Info("Exited from GetUserClientGroup method");
                    return clientGroup;
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// tickerText
        /// </summary>
        /// <param name="tickerTapeText"></param>
        /// <returns></returns>
        public string tickerText(string tickerTapeText)
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    TickerTape newTickerTape = new TickerTape();
                    // Only the row with the highest ID is updated. A new row is added only when
                    // the table is empty.
                    TickerTape tickerTape =
                        entities.TickerTapes.OrderByDescending(x => x.ID).FirstOrDefault();
                    if (tickerTape != null)
                    {
                        tickerTape.TickerText = tickerTapeText;
                    }
                    else
                    {
                        // The new row is used only when the table is empty; otherwise it is
                        // discarded unsaved.
                        newTickerTape.TickerText = tickerTapeText;

                        entities.TickerTapes.Add(newTickerTape);
                    }

                    HttpCookie cookie = Request.Cookies["UserName"];
                    if (cookie != null)
                    {
                        string userName = Server.HtmlEncode(cookie.Values[0]);

                        TrackingAPI.InsertTrackingRecord(
                        "Changed Service Announcement",
                       new Dictionary<string, string>()
                       {
                        {"User", userName},
                       });
                    }
                    // The text change and any tracking happen before this single commit, so a
                    // failed save leaves the tracking record without a stored text change.
                    entities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            // Always returns null, whether the save succeeded or failed.
            return null;
        }

        /// <summary>
        /// GetTickerText
        /// </summary>
        /// <returns></returns>
        public JsonResult GetTickerText()
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // First throws when the table has no rows. The exception is caught and null is
                    // returned to the client.
                    string tickerText = entities.TickerTapes.First(x => x.ID != null).TickerText;
                    return Json(tickerText, JsonRequestBehavior.AllowGet);
                }

            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return null;
        }

        /// <summary>
        /// GetDuplicatesStatus
        /// </summary>
        /// <returns></returns>
        public Boolean? GetDuplicatesStatus()
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // The status is kept in a single row, and only the first row is read. A
                    // missing row or an exception gives false; a null column gives null.
                    DuplicatesStatu statu = entities.DuplicatesStatus.FirstOrDefault();
                    if (statu != null)
                    {
                        return statu.dsDuplicateStatus;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            return false;
        }

        /// <summary>
        /// SaveDuplicatesStatus
        /// </summary>
        /// <param name="duplicateStatus"></param>
        /// <returns></returns>
        public string SaveDuplicatesStatus(bool duplicateStatus)
        {
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    DuplicatesStatu statu = entities.DuplicatesStatus.FirstOrDefault();
                    // With no status row nothing is updated, but the change is still tracked when
                    // the cookie is present.
                    if (statu != null)
                    {
                        statu.dsDuplicateStatus = duplicateStatus;
                    }

                    HttpCookie cookie = Request.Cookies["UserName"];
                    if (cookie != null)
                    {
                        string userName = Server.HtmlEncode(cookie.Values[0]);

                        TrackingAPI.InsertTrackingRecord(
                        "Changed Duplicate Status",
                       new Dictionary<string, string>()
                       {
                        {"User", userName},
                       });
                    }

                    entities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error(exception);
            }
            // Always returns null, whether the save succeeded or failed.
            return null;
        }
        #endregion

    }
}
