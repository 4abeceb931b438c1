/*
 * Runs a saved enquiry query, looked up by its name, and returns the matching enquiries as an HTML
 * table string. GetQuerySchedule loads the query and its chosen column names, adds time companions
 * or a default column set, then hands it to GetQueryResults. GetQueryResults turns each saved date
 * operator and the budget operator into concrete bounds, fills status defaults and calls the
 * enquiry dashboard service. Each enquiry becomes an ExpandoObject keyed by column name through
 * GetValueOfColumn and AddProperty, and GetMyTable writes only the selected columns as encoded
 * cells. Exceptions are logged and become a null result, or "not found" for one cell.
 */
using UserQueryResult = velbeVo.WindowsService.Entities.UserQueryResult;
using velbeVo.Common;
using velbeVo.Controllers;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace velbeVo.Entities
{
    /// <summary>
    /// Holder of static helpers that keeps no state between calls. Every call reads the database
    /// afresh and builds its own column list, result rows and table text.
    /// </summary>
    public class QueryScheduleTemplate
    {
        /// <summary>
        /// queryName selects the saved query, and userCode is used only to replace the "*Me*" user
        /// filter inside GetQueryResults. Returns the HTML table text, or null when no saved query
        /// has that name or any step fails. The rows depend on the moment of the call, because
        /// relative operators such as "today" or "this week" are worked out from DateTime.Now each
        /// time.
        /// </summary>
        public static string GetQuerySchedule(string queryName, string userCode)
        {
            LoggingManager.Info("Entered into GetQueryDetails method");
            try
            {
                // The return sits inside this using block, so the context is disposed only after
                // GetMyTable has produced the table text. Only the first query below reads from
                // this context.
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Reads the first saved query whose QueryName equals queryName and copies its
                    // filter fields into a UserQueryClientEntity. It also collects the names from
                    // SelectedColumns rows linked by UserQueryId. Budget category, dead reason and
                    // client group are turned into strings here. The source filter is filled from
                    // the description column, not a code, and GetSourceId later matches it back by
                    // description. Members such as enFullName, enEDSourceStatus or enEmployeeID
                    // are not set by this projection, so they keep whatever a new
                    // UserQueryClientEntity holds.
                    var queryResult = velbeVoEntities.UserQueries.Where(x => x.QueryName == queryName)
                        .Select(x => new UserQueryClientEntity()
                        {
                            QueryName = x.QueryName,
                            enCode = x.enCode,
                            usFullName = x.usFullName,
                            enEDSpecialInterest = x.enEDSpecialInterest,
                            coName = x.coName,
                            ciDescription = x.ciDescription,
                            correctedCiDescription = x.correctedCiDescription,
                            enEDDateOfArrivalFrom = x.enEDDateOfArrivalFrom,
                            enEDDateOfArrivalTo = x.enEDDateOfArrivalTo,
                            enEDDepartureDateFrom = x.enEDDepartureDateFrom,
                            enEDDepartureDateTo = x.enEDDepartureDateTo,
                            enEDDateClosedFrom = x.enEDDateClosedFrom,
                            enEDDateClosedTo = x.enEDDateClosedTo,
                            enEDNightsFrom = x.enEDNightsFrom,
                            enEDNightsTo = x.enEDNightsTo,
                            enDepartureDate = x.enDepartureDate,
                            enEDBudgetCategoryCode = x.enEDBudgetCategoryCode.ToString(),
                            enEDBudgetValue = x.enEDBudgetValue,
                            enEDBudgetAmount = x.enEDBudgetAmount,
                            enEDBudgetAmountFrom = x.enEDBudgetAmountFrom,
                            enEDBudgetAmountTo = x.enEDBudgetAmountTo,
                            enECDeadReasonCode = x.enECDeadReasonCode.ToString(),
                            enClientName = x.enClientName,
                            enCDCompanyName = x.enCDCompanyName,
                            enEDLeadPassengerName = x.enEDLeadPassengerName,
                            enEDSourceCode = x.soDescription,
                            enCDClientGroup = x.enCDClientGroup.ToString(),

                            enNewStatus = x.enNewStatus,
                            enActionedStatus = x.enActionedStatus,
                            enAssignedStatus = x.enAssignedStatus,
                            enClosedStatus = x.enClosedStatus,
                            enActionRequiredStatus = x.enActionRequiredStatus,
                            enPossibleDuplicatesStatus = x.enPossibleDuplicatesStatus,
                            enEDDateAddedFrom = x.enEDDateAddedFrom,
                            enEDDateAddedTo = x.enEDDateAddedTo,
                            enManualStatus = x.enManualStatus,
                            enArrivalDays = x.enArrivalDays,
                            enArrivalValue = x.enArrivalValue,
                            enArrivalDate = x.enArrivalDate,
                            enDepartureDays = x.enDepartureDays,
                            enDepartureValue = x.enDepartureValue,
                            enClosedDateValue = x.enClosedDateValue,
                            enClosedDays = x.enClosedDays,
                            enClosedDate = x.enClosedDate,
                            enDateAddedDays = x.enDateAddedDays,
                            enDateAddedvalue = x.enDateAddedvalue,
                            enDateAddedDate = x.enDateAddedDate,
                            propertyName = x.propertyName,
                            privateNotes = x.privateNotes,

                            SelectedColumnList = velbeVoEntities.SelectedColumns
                          .Where(y => y.UserQueryId == (Int32?)x.UserQueryId)
                          .Select(z => new SelectedColumns()
                          { ColumnSelected = z.ColumnSelected }).ToList(),

                        }).FirstOrDefault();

                    // Companion columns are gathered in a separate list and added after the loop.
                    // Adding to SelectedColumnList while the foreach enumerates it would make
                    // List<T> throw InvalidOperationException.
                    List<SelectedColumns> newCols = new List<SelectedColumns>();
                    // When no saved query has that name, queryResult is null and control skips to
                    // the null return after the using block, with no error logged.
                    if (queryResult != null)
                    {
                        // Each of the four date columns tested below pulls in a matching time
                        // column. For example, a saved list of enCode, enEDDateAdded,
                        // enECCloseDate ends up as enCode, enEDDateAdded, enECCloseDate,
                        // enEDAddedTime, enECCloseTime.
                        foreach (var col in queryResult.SelectedColumnList)
                        {
                            // GetValueOfColumn renders enEDAddedTime as the time part of
                            // enEDDateAdded followed by the UTC added field.
                            if (col.ColumnSelected == "enEDDateAdded")
                            {
                                SelectedColumns e = new SelectedColumns();
                                e.ColumnSelected = "enEDAddedTime";
                                newCols.Add(e);
                            }
                            // The next-action date gets enEDNextActionTime, which is built from
                            // enEDDateNextAction plus enEDUTCNextActioned.
                            if (col.ColumnSelected == "enEDDateNextAction")
                            {
                                SelectedColumns e = new SelectedColumns { ColumnSelected = "enEDNextActionTime" };
                                newCols.Add(e);
                            }
                            // The last-action date gets enEDDateLastActionTime, which is built
                            // from enEDDateLastAction plus enEDUTCLastActioned.
                            if (col.ColumnSelected == "enEDDateLastAction")
                            {
                                SelectedColumns e = new SelectedColumns { ColumnSelected = "enEDDateLastActionTime" };
                                newCols.Add(e);
                            }
                            // The close date gets enECCloseTime, which is built from enECCloseDate
                            // plus enECCloseDateUTC.
                            if (col.ColumnSelected == "enECCloseDate")
                            {
                                SelectedColumns e = new SelectedColumns { ColumnSelected = "enECCloseTime" };
                                newCols.Add(e);
                            }
                        }
                        // Companions land after all saved columns, so they appear at the
                        // right-hand end of the table, not next to their dates. Names already
                        // present are not checked for. If a saved list already holds enEDAddedTime
                        // beside enEDDateAdded, it appears twice, giving two identical header
                        // cells and two identical cells per row.
                        queryResult.SelectedColumnList.AddRange(newCols);

                        // The list can be empty here only when the query had no SelectedColumns
                        // rows at all, because companions are added only for names that are
                        // already present.
                        if (queryResult.SelectedColumnList.Count == 0)
                        {
                            // Default column set for a query with no saved columns. It already
                            // contains the time companions, so nothing more is appended, and its
                            // order becomes the header order of the table. Each name in it has a
                            // branch in GetValueOfColumn; a name added here without one would show
                            // "not found" in every row.
                            queryResult.SelectedColumnList = new List<SelectedColumns>()
                            {
                                new SelectedColumns { ColumnSelected = "enCode" },
                                new SelectedColumns { ColumnSelected = "usFullName" },
                                new SelectedColumns { ColumnSelected = "enFullName" },
                                new SelectedColumns { ColumnSelected = "clCompanyName" },
                                new SelectedColumns { ColumnSelected = "enClientName" },
                                new SelectedColumns { ColumnSelected = "coName" },
                                new SelectedColumns  { ColumnSelected = "ciDescription" },
                                new SelectedColumns { ColumnSelected = "correctedCiDescription" },
                                new SelectedColumns { ColumnSelected = "enEDSpecialInterest" },
                                new SelectedColumns { ColumnSelected = "enEDCountryCode" },
                                new SelectedColumns { ColumnSelected = "enEDCityCode" },
                                new SelectedColumns { ColumnSelected = "enCDClientCode" },
                                new SelectedColumns { ColumnSelected = "clClientGroup" },
                                new SelectedColumns { ColumnSelected = "enEDBudgetCategoryCode" },
                                new SelectedColumns { ColumnSelected = "enEDSourceCode" },
                                new SelectedColumns { ColumnSelected = "enECDeadReasonCode" },

                                new SelectedColumns { ColumnSelected = "disDateOfArrival" },
                                new SelectedColumns { ColumnSelected = "isoDateArrival" },
                                new SelectedColumns { ColumnSelected = "enEDNights" },
                                new SelectedColumns { ColumnSelected = "enProgress" },
                                new SelectedColumns { ColumnSelected = "disProgressClass" },
                                new SelectedColumns { ColumnSelected = "disProgressWord" },
                                new SelectedColumns { ColumnSelected = "disChecked" },
                                new SelectedColumns { ColumnSelected = "disCheckedClass" },
                                new SelectedColumns { ColumnSelected = "enEDUserAssigned" },
                                new SelectedColumns { ColumnSelected = "enEDDateAdded" },
                                new SelectedColumns { ColumnSelected = "enEDAddedTime" },
                                new SelectedColumns { ColumnSelected = "enEDNextActionTime" },
                                new SelectedColumns { ColumnSelected = "enEDDateLastActionTime" },
                                new SelectedColumns { ColumnSelected = "enEDDateOfArrival" },
                                new SelectedColumns { ColumnSelected = "wlCode" },
                                new SelectedColumns { ColumnSelected = "wlName" },
                                new SelectedColumns { ColumnSelected = "enEDTimeNextAction" },
                                new SelectedColumns { ColumnSelected = "disDepartureDate" },

                                //Client Details
                                new SelectedColumns { ColumnSelected = "enCDCompanyName" },
                                new SelectedColumns { ColumnSelected = "soDescription" },
                                new SelectedColumns { ColumnSelected = "enCDClientGroupName" },
                                new SelectedColumns { ColumnSelected = "bcDescription" },
                                new SelectedColumns { ColumnSelected = "drReason" },
                                new SelectedColumns { ColumnSelected = "enECCloseDate" },
                                new SelectedColumns { ColumnSelected = "enECCloseTime" },
                                new SelectedColumns { ColumnSelected = "enECOfferedCurrency" },
                                new SelectedColumns { ColumnSelected = "enECLowestOfferedRate" },
                                new SelectedColumns { ColumnSelected = "enECHighestOfferedRate" },

                                //Enquiry deatils
                                new SelectedColumns { ColumnSelected = "enEDLeadPassengerName" },
                                new SelectedColumns { ColumnSelected = "disDateAdded" },
                                new SelectedColumns { ColumnSelected = "disDateLastAction" },
                                new SelectedColumns { ColumnSelected = "disNextAction" },
                                //Primary Contact Details
                                new SelectedColumns { ColumnSelected = "enPrimaryContactName" },
                                new SelectedColumns { ColumnSelected = "enPrimarySalutation" },
                                new SelectedColumns { ColumnSelected = "enCDJobTitle" },
                                new SelectedColumns { ColumnSelected = "enCDTelephone1" },
                                new SelectedColumns { ColumnSelected = "enCDSkype" },
                                new SelectedColumns { ColumnSelected = "enCDCountryName" },
                                new SelectedColumns { ColumnSelected = "enCDTimeZone" },
                                new SelectedColumns { ColumnSelected = "enCDFaxNo" },
                                new SelectedColumns { ColumnSelected = "enCDEmailAddress" },
                                new SelectedColumns { ColumnSelected = "enCDAddress1" },
                                new SelectedColumns { ColumnSelected = "enCDAddress2" },
                                new SelectedColumns { ColumnSelected = "enCDAddress3" },
                                new SelectedColumns { ColumnSelected = "enCDAddress4" },
                                new SelectedColumns { ColumnSelected = "enCDAddress5" },
                                new SelectedColumns { ColumnSelected = "enCDPostCode" },
                                new SelectedColumns { ColumnSelected = "enCDTASAccountOwner" },
                                new SelectedColumns { ColumnSelected = "enCDGroupContact" },
                                new SelectedColumns { ColumnSelected = "enCDNotes" },

                                //Team Contact Details
                                new SelectedColumns { ColumnSelected = "enTRClientGroupName" },
                                new SelectedColumns { ColumnSelected = "enTRTitle" },
                                new SelectedColumns { ColumnSelected = "enTRFirstName" },
                                new SelectedColumns { ColumnSelected = "enTRMiddleName" },
                                new SelectedColumns { ColumnSelected = "enTRLastName" },
                                new SelectedColumns { ColumnSelected = "enTRCompanyName" },
                                new SelectedColumns { ColumnSelected = "enTRJobTitle" },
                                new SelectedColumns { ColumnSelected = "enTRTelephone1" },
                                new SelectedColumns { ColumnSelected = "enTRSkype" },
                                new SelectedColumns { ColumnSelected = "enTRTimeZone" },
                                new SelectedColumns { ColumnSelected = "enTRCountryName" },
                                new SelectedColumns { ColumnSelected = "enTRFaxNo" },
                                new SelectedColumns { ColumnSelected = "enTREmailAddress" },
                                new SelectedColumns { ColumnSelected = "enTRAddress1" },
                                new SelectedColumns { ColumnSelected = "enTRAddress2" },
                                new SelectedColumns { ColumnSelected = "enTRAddress3" },
                                new SelectedColumns { ColumnSelected = "enTRAddress4" },
                                new SelectedColumns { ColumnSelected = "enTRAddress5" },
                                new SelectedColumns { ColumnSelected = "enTRPostCode" },
                                new SelectedColumns { ColumnSelected = "enTRTASAccountOwner" },
                                new SelectedColumns { ColumnSelected = "enTRNotes" },

                                //Hotel and Room Details
                                new SelectedColumns { ColumnSelected = "enEDTimeAdded" },
                                new SelectedColumns { ColumnSelected = "enEDSpecificApartment" },
                                new SelectedColumns { ColumnSelected = "enEDMaxDistance" },
                                new SelectedColumns { ColumnSelected = "enEDDesiredLocation" },
                                new SelectedColumns { ColumnSelected = "enEDDesiredLocationInfo" },
                                new SelectedColumns { ColumnSelected = "enEDOrderRef" },
                                new SelectedColumns { ColumnSelected = "enEDTripType" },
                                new SelectedColumns { ColumnSelected = "atDescription" },
                                new SelectedColumns { ColumnSelected = "enEDTimeOfArrival" },

                                //Passenger Details

                                new SelectedColumns { ColumnSelected = "enED1PrimaryContact" },
                                new SelectedColumns { ColumnSelected = "enED1Title" },
                                new SelectedColumns { ColumnSelected = "enED1FirstName" },
                                new SelectedColumns { ColumnSelected = "enED1LastName" },
                                new SelectedColumns { ColumnSelected = "enED1Age" },
                                new SelectedColumns { ColumnSelected = "enED1EmailAddress" },
                                new SelectedColumns { ColumnSelected = "enED1Relationship" },


                                new SelectedColumns { ColumnSelected = "enED2Title" },
                                new SelectedColumns { ColumnSelected = "enED2FirstName" },
                                new SelectedColumns { ColumnSelected = "enED2LastName" },
                                new SelectedColumns { ColumnSelected = "enED2Age" },
                                new SelectedColumns { ColumnSelected = "enED2EmailAddress" },
                                new SelectedColumns { ColumnSelected = "enED2Relationship" },

                                new SelectedColumns { ColumnSelected = "enEDTotalPassengers" },
                                new SelectedColumns { ColumnSelected = "enEDPreferredContact" },
                                new SelectedColumns { ColumnSelected = "enEDComments" },

                                new SelectedColumns { ColumnSelected = "enEDNoAdultPassengers" },
                                new SelectedColumns { ColumnSelected = "enEDNoChildren" },
                                new SelectedColumns { ColumnSelected = "enEDChildrensAges" },
                                new SelectedColumns { ColumnSelected = "enEDDoubleBedroom" },
                                new SelectedColumns { ColumnSelected = "enEDTwinBedroom" },
                                new SelectedColumns { ColumnSelected = "enEDSingleBedroom" },
                                new SelectedColumns { ColumnSelected = "enEDExtraBeds" },

                                //Dates & Times

                                new SelectedColumns { ColumnSelected = "enEDDateNextAction" },
                                new SelectedColumns { ColumnSelected = "enEDDateLastAction" },
                                new SelectedColumns { ColumnSelected = "enEDDepartureDate" },
                                new SelectedColumns { ColumnSelected = "enEDBudgetInGBP" }


                            };
                        }
                        // Filtering and rendering run in one expression. If GetQueryResults fails
                        // and returns null, GetMyTable throws on the null argument inside its own
                        // try block, logs it and returns null, so the caller still receives null.
                        return GetMyTable(GetQueryResults(queryResult, userCode));
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from the database query or from the later steps is logged and
                // swallowed. The method then returns null just as in the no-match case, so a
                // caller cannot tell the two apart.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Turns a saved query into concrete filter values, fetches the matching enquiries and
        /// builds one ExpandoObject row per enquiry holding the selected columns. It changes
        /// userQueryClientEntity in place through the status defaults and the "*Me*" replacement.
        /// Returns null when any step throws, for example on an unparseable budget amount or code.
        /// </summary>
        private static UserQueryResult GetQueryResults(UserQueryClientEntity userQueryClientEntity, string user)
        {
            try
            {
                LoggingManager.Info("GetQueryResults Method in query schedule");
                // Result holder, filled only at the end: ColumnHeaders come from the selected list
                // and EnquiryResults from the row list.
                UserQueryResult userQueryResult = new UserQueryResult();

                // Codes arrive as strings from the projection. An empty string means no filter and
                // becomes null. Any other text goes through Convert.ToInt32, so "12" gives 12 and
                // a null string gives 0 rather than null. Non-numeric text throws FormatException,
                // which the catch turns into a null result for the whole query.
                int? budgetCategoryId = userQueryClientEntity.enEDBudgetCategoryCode != "" ? Convert.ToInt32(userQueryClientEntity.enEDBudgetCategoryCode) : (int?)null;
                // Client group follows the same rule: an empty string gives no filter and a null
                // string gives 0.
                int? enCDClientGroup = userQueryClientEntity.enCDClientGroup != "" ? Convert.ToInt32(userQueryClientEntity.enCDClientGroup) : (int?)null;
                // The dead-reason code follows the same rule as the budget category.
                int? enECDeadReason = userQueryClientEntity.enECDeadReasonCode != "" ? Convert.ToInt32(userQueryClientEntity.enECDeadReasonCode) : (int?)null;
                // Both budget bounds stay null unless one of the budget operators further down
                // matches.
                float? fromBudget = null, toBudget = null;
                // Day count read by the relative arrival operators such as "days ago".
                int? noArrivalDays = userQueryClientEntity.enArrivalDays;
                // Arrival bounds start null. They stay null when enArrivalValue matches none of
                // the words below, including null or differently spelled or cased text, because
                // the comparisons are exact. The if blocks are not chained with else, but each
                // tests a different word, so at most one of them runs.
                DateTime? minArrivalDate = null, maxArrivalDate = null;
                // "is" sets minimum and maximum to the same parsed date, and a blank enArrivalDate
                // leaves both null.
                if (userQueryClientEntity.enArrivalValue == "is" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enArrivalDate))
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enArrivalDate);
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enArrivalDate);
                }
                // ">=" takes the lower bound from the single date field and the upper bound from
                // the saved To field, which may be blank. What blank text parses to is decided by
                // Utilities.GetTheDateTimeParsed.
                if (userQueryClientEntity.enArrivalValue == ">=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enArrivalDate))
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enArrivalDate);
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalTo);
                }
                // "<=" is the mirror case: the lower bound comes from the saved From field and the
                // upper bound from the single date.
                if (userQueryClientEntity.enArrivalValue == "<=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enArrivalDate))
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalFrom);
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enArrivalDate);
                }
                // "between" needs both From and To to be filled; if either is blank, both bounds
                // stay null. Unlike the single-date operators, it ignores enArrivalDate.
                if (userQueryClientEntity.enArrivalValue == "between" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateOfArrivalFrom) && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateOfArrivalTo))
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalFrom);
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalTo);
                }
                // "less than days ago" runs from N days before now up to today; with N = 7 on the
                // 20th, the bounds are the 13th and the 20th. A negative N moves the lower bound
                // into the future. A null count passes the != 0 test, becomes 0 through
                // Convert.ToInt32, and gives today to today.
                if (userQueryClientEntity.enArrivalValue == "less than days ago")
                {
                    // A count of 0 leaves both bounds null, so "0 days" means no arrival filter at
                    // all, not today.
                    if (userQueryClientEntity.enArrivalDays != 0)
                    {
                        // Dates are formatted as day-month-year text and parsed back, so the time
                        // of day from DateTime.Now is not carried into the text. The format string
                        // and the parser must agree on field order.
                        minArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noArrivalDays)).ToString("dd-MM-yyyy"));
                        maxArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }
                }
                // "more than days ago" is open towards the past. The lower bound comes from the
                // saved From field and the upper bound is N days before now; with N = 30 on the
                // 31st, the upper bound is the 1st.
                if (userQueryClientEntity.enArrivalValue == "more than days ago")
                {
                    if (userQueryClientEntity.enArrivalDays != 0)
                    {
                        minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalFrom);
                        maxArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noArrivalDays)).ToString("dd-MM-yyyy"));
                    }
                }
                // "in the past" computes exactly the same window as "less than days ago", from N
                // days ago up to today.
                if (userQueryClientEntity.enArrivalValue == "in the past")
                {
                    if (userQueryClientEntity.enArrivalDays != 0)
                    {
                        minArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noArrivalDays)).ToString("dd-MM-yyyy"));
                        maxArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }

                }
                // "days ago" picks a single day; N = 3 on the 10th gives the 7th as both bounds.
                // daysAgo is computed once, so both bounds come from the same moment even around
                // midnight.
                if (userQueryClientEntity.enArrivalValue == "days ago")
                {
                    if (userQueryClientEntity.enArrivalDays != 0)
                    {
                        var daysAgo = DateTime.Now.AddDays(-Convert.ToInt32(noArrivalDays));
                        minArrivalDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                        maxArrivalDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                    }
                }
                // "today" needs no day count or saved dates; both bounds are today's date text,
                // parsed twice.
                if (userQueryClientEntity.enArrivalValue == "today")
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                }
                // "yesterday" is the single day before now. AddDays crosses month and year
                // boundaries, so on the 1st it yields the last day of the previous month.
                if (userQueryClientEntity.enArrivalValue == "yesterday")
                {
                    var yesterday = DateTime.Now.AddDays(-1);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                }
                // "this week" runs from Monday to Sunday around now. On a Wednesday the 10th, the
                // loop steps back to Monday the 8th and the end is Sunday the 14th. On a Sunday,
                // the loop steps back six days, so that Sunday ends the range rather than starting
                // it.
                if (userQueryClientEntity.enArrivalValue == "this week")
                {
                    var dt = DateTime.Now;
                    // The loop runs at most six times, because any seven consecutive days contain
                    // a Monday.
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // "last week" starts from the same weekday one week earlier, steps back to that
                // Monday, and adds six days. On Wednesday the 24th: the 17th, back to Monday the
                // 15th, ending Sunday the 21st, the day before this week's Monday.
                if (userQueryClientEntity.enArrivalValue == "last week")
                {
                    var dt = (DateTime.Now).AddDays(-7);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // "last 2 weeks" covers the two full Monday-to-Sunday weeks before the current
                // week. On Wednesday the 24th: 14 days back is the 10th, back to Monday the 8th,
                // plus 13 gives Sunday the 21st. No day of the current week is included.
                if (userQueryClientEntity.enArrivalValue == "last 2 weeks")
                {
                    var dt = (DateTime.Now).AddDays(-14);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(13);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }





                
                // "this month" spans the first to the last day of the current month. On the 17th
                // of a 30-day month, AddDays(1 - 17) moves back 16 days to the 1st; adding one
                // month and subtracting one day gives the 30th.
                if (userQueryClientEntity.enArrivalValue == "this month")
                {
                    DateTime today = DateTime.Now;
                    // On the 1st itself the offset is 0, so the date does not move.
                    DateTime firstOfThisMonth = today.AddDays(1 - today.Day);
                    DateTime lastDayOfTheMonth = firstOfThisMonth.AddMonths(1).AddDays(-1);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(firstOfThisMonth.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }
                // Moves to the 1st of this month using today's day number, then back one month. The
                // end date is that 1st plus one month minus one day.
                if (userQueryClientEntity.enArrivalValue == "last month")
                {
                    DateTime today = DateTime.Now;
                    // Example: on the 31st of a month that follows a 30-day month, the start is
                    // that earlier month's 1st and the end is its 30th. Moving to day 1 before
                    // AddMonths keeps the start on the 1st, because AddMonths clamps a day number
                    // that would fall past the end of a shorter month.
                    DateTime firstOfLastMonth = today.AddDays(1 - today.Day).AddMonths(-1);
                    DateTime lastDayOfTheMonth = firstOfLastMonth.AddMonths(1).AddDays(-1);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(firstOfLastMonth.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }

                // "this year" runs from the first of January to the thirty-first of December of
                // the current year, built with the DateTime constructor.
                if (userQueryClientEntity.enArrivalValue == "this year")
                {
                    var year = DateTime.Now.Year;
                    var startDate = new DateTime(year, 1, 1);
                    var endDate = new DateTime(year, 12, 31);
                    minArrivalDate = Utilities.GetTheDateTimeParsed(startDate.ToString("dd-MM-yyyy"));
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(endDate.ToString("dd-MM-yyyy"));
                }
                
                // "any" passes the saved From and To fields unchanged; blank fields reach the
                // parser as they are.
                if (userQueryClientEntity.enArrivalValue == "any")
                {
                    minArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalFrom);
                    maxArrivalDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateOfArrivalTo);
                }
                // Departure filter: the same operator words and arithmetic as arrival, driven by
                // enDepartureValue, enDepartureDays, enDepartureDate and the saved departure From
                // and To fields. The four operator sections must stay in step, because a word
                // handled in one section but not another quietly gives no bound there.
                int? noDepartureDays = userQueryClientEntity.enDepartureDays;
                // Departure bounds stay null when no operator word matches.
                DateTime? minDepartureDate = null, maxDepartureDate = null;
                // Departure "is": both bounds equal the parsed enDepartureDate, and a blank date
                // leaves them null.
                if (userQueryClientEntity.enDepartureValue == "is" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDepartureDate))
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDepartureDate);
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDepartureDate);
                }
                // Departure ">=" uses the single date as the lower bound and the saved departure
                // To field as the upper bound.
                if (userQueryClientEntity.enDepartureValue == ">=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDepartureDate))
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDepartureDate);
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateTo);
                }
                // Departure "<=" uses the saved departure From field as the lower bound and the
                // single date as the upper bound.
                if (userQueryClientEntity.enDepartureValue == "<=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDepartureDate))
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateFrom);
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDepartureDate);
                }
                // Both departure From and To must be filled, otherwise this operator sets nothing.
                if (userQueryClientEntity.enDepartureValue == "between" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDepartureDateFrom) && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDepartureDateTo))
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateFrom);
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateTo);
                }
                // Runs from N days back up to today; N = 10 on the 25th gives the 15th to the
                // 25th.
                if (userQueryClientEntity.enDepartureValue == "less than days ago")
                {
                    // Zero days turns off the departure filter entirely.
                    if (userQueryClientEntity.enDepartureDays != 0)
                    {
                        minDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noDepartureDays)).ToString("dd-MM-yyyy"));
                        maxDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }
                }
                // The upper bound is N days back and the lower bound is the saved From field; N =
                // 5 on the 12th caps departures at the 7th.
                if (userQueryClientEntity.enDepartureValue == "more than days ago")
                {
                    if (userQueryClientEntity.enDepartureDays != 0)
                    {
                        minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateFrom);
                        maxDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noDepartureDays)).ToString("dd-MM-yyyy"));
                    }
                }
                // Same window as "less than days ago", applied to departure.
                if (userQueryClientEntity.enDepartureValue == "in the past")
                {
                    if (userQueryClientEntity.enDepartureDays != 0)
                    {
                        minDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noDepartureDays)).ToString("dd-MM-yyyy"));
                        maxDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }

                }
                // A single departure day N days back; the shared daysAgo keeps both bounds equal.
                if (userQueryClientEntity.enDepartureValue == "days ago")
                {
                    if (userQueryClientEntity.enDepartureDays != 0)
                    {
                        var daysAgo = DateTime.Now.AddDays(-Convert.ToInt32(noDepartureDays));
                        minDepartureDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                        maxDepartureDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                    }
                }
                // Both departure bounds are today's date.
                if (userQueryClientEntity.enDepartureValue == "today")
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                }
                // Both departure bounds are the day before today.
                if (userQueryClientEntity.enDepartureValue == "yesterday")
                {
                    var yesterday = DateTime.Now.AddDays(-1);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                }
                // Current Monday-to-Sunday week for departures, found by stepping back from today
                // to Monday. The end can lie in the future.
                if (userQueryClientEntity.enDepartureValue == "this week")
                {
                    var dt = DateTime.Now;
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Previous full week for departures: start one week back, step to Monday, add six
                // days.
                if (userQueryClientEntity.enDepartureValue == "last week")
                {
                    var dt = (DateTime.Now).AddDays(-7);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // The two previous full weeks for departures: 14 days back, step to Monday, add 13
                // days, ending on the Sunday before the current week.
                if (userQueryClientEntity.enDepartureValue == "last 2 weeks")
                {
                    var dt = (DateTime.Now).AddDays(-14);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(13);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Current calendar month for departures; on the 5th of a 31-day month this gives
                // the 1st to the 31st.
                if (userQueryClientEntity.enDepartureValue == "this month")
                {
                    DateTime today = DateTime.Now;
                    DateTime firstOfThisMonth = today.AddDays(1 - today.Day);
                    DateTime lastDayOfTheMonth = firstOfThisMonth.AddMonths(1).AddDays(-1);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(firstOfThisMonth.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }
                // Moves to the 1st, then back one month, then ends one day before the next 1st.
                if (userQueryClientEntity.enDepartureValue == "last month")
                {
                    DateTime today = DateTime.Now;
                    // Example: on the 15th of a month that follows a 28-day month, the start is
                    // the 1st of that shorter month and the end is its 28th.
                    DateTime firstOfLastMonth = today.AddDays(1 - today.Day).AddMonths(-1);
                    DateTime lastDayOfTheMonth = firstOfLastMonth.AddMonths(1).AddDays(-1);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(firstOfLastMonth.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }

                // The whole current calendar year for departures.
                if (userQueryClientEntity.enDepartureValue == "this year")
                {
                    var year = DateTime.Now.Year;
                    var startDate = new DateTime(year, 1, 1);
                    var endDate = new DateTime(year, 12, 31);
                    minDepartureDate = Utilities.GetTheDateTimeParsed(startDate.ToString("dd-MM-yyyy"));
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(endDate.ToString("dd-MM-yyyy"));
                }

                // Saved departure From and To are passed through unchanged.
                if (userQueryClientEntity.enDepartureValue == "any")
                {
                    minDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateFrom);
                    maxDepartureDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDepartureDateTo);
                }


                // Closed-date filter, the same operator set again, keyed by enClosedDateValue with
                // enClosedDays and enClosedDate. Its bounds go to the service as the closed-date
                // range, separate from the arrival and departure ranges.
                int? noClosedDateDays = userQueryClientEntity.enClosedDays;
                DateTime? minClosedDate = null, maxClosedDate = null;
                // Closed "is": both bounds come from enClosedDate, and a blank date sets nothing.
                if (userQueryClientEntity.enClosedDateValue == "is" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enClosedDate))
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enClosedDate);
                    maxClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enClosedDate);
                }
                // Closed ">=": the lower bound comes from enClosedDate and the upper bound from
                // the saved closed To field.
                if (userQueryClientEntity.enClosedDateValue == ">=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enClosedDate))
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enClosedDate);
                    maxClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedTo);
                }
                // Closed "<=": the lower bound comes from the saved closed From field and the
                // upper bound from enClosedDate.
                if (userQueryClientEntity.enClosedDateValue == "<=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enClosedDate))
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedFrom);
                    maxClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enClosedDate);
                }
                // Closed "between" ignores enClosedDate and needs both saved closed fields to be
                // filled.
                if (userQueryClientEntity.enClosedDateValue == "between" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateClosedFrom) && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateClosedTo))
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedFrom);
                    maxClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedTo);
                }
                // Closed within the last N days, today included; N = 1 gives yesterday and today,
                // two calendar days.
                if (userQueryClientEntity.enClosedDateValue == "less than days ago")
                {
                    if (userQueryClientEntity.enClosedDays != 0)
                    {
                        minClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noClosedDateDays)).ToString("dd-MM-yyyy"));
                        maxClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }
                }
                // Closed on or before N days ago, back to the saved From field. A blank From
                // leaves the lower bound to whatever the parser makes of blank text.
                if (userQueryClientEntity.enClosedDateValue == "more than days ago")
                {
                    if (userQueryClientEntity.enClosedDays != 0)
                    {
                        minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedFrom);
                        maxClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noClosedDateDays)).ToString("dd-MM-yyyy"));
                    }
                }
                // Same result as "less than days ago", applied to closed dates.
                if (userQueryClientEntity.enClosedDateValue == "in the past")
                {
                    if (userQueryClientEntity.enClosedDays != 0)
                    {
                        minClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noClosedDateDays)).ToString("dd-MM-yyyy"));
                        maxClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }

                }
                // Closed exactly N days ago; both bounds share one computed day.
                if (userQueryClientEntity.enClosedDateValue == "days ago")
                {
                    if (userQueryClientEntity.enClosedDays != 0)
                    {
                        var daysAgo = DateTime.Now.AddDays(-Convert.ToInt32(noClosedDateDays));
                        minClosedDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                        maxClosedDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                    }
                }
                // Both closed bounds are today's date.
                if (userQueryClientEntity.enClosedDateValue == "today")
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                }
                // Both closed bounds are yesterday's date.
                if (userQueryClientEntity.enClosedDateValue == "yesterday")
                {
                    var yesterday = DateTime.Now.AddDays(-1);
                    minClosedDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                }
                // Closed in the current Monday-to-Sunday week. On a Monday the loop does not run
                // and the range starts today.
                if (userQueryClientEntity.enClosedDateValue == "this week")
                {
                    var dt = DateTime.Now;
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minClosedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Closed in the previous full week, Monday to Sunday.
                if (userQueryClientEntity.enClosedDateValue == "last week")
                {
                    var dt = (DateTime.Now).AddDays(-7);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minClosedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Closed in the two full weeks before the current week.
                if (userQueryClientEntity.enClosedDateValue == "last 2 weeks")
                {
                    var dt = (DateTime.Now).AddDays(-14);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(13);
                    minClosedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Closed in the current calendar month.
                if (userQueryClientEntity.enClosedDateValue == "this month")
                {
                    DateTime today = DateTime.Now;
                    DateTime firstOfThisMonth = today.AddDays(1 - today.Day);
                    DateTime lastDayOfTheMonth = firstOfThisMonth.AddMonths(1).AddDays(-1);
                    minClosedDate = Utilities.GetTheDateTimeParsed(firstOfThisMonth.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }
                // Closed in the previous calendar month. On the 1st of a month, the start is the
                // 1st of the month before and the end is yesterday.
                if (userQueryClientEntity.enClosedDateValue == "last month")
                {
                    DateTime today = DateTime.Now;
                    DateTime firstOfLastMonth = today.AddDays(1 - today.Day).AddMonths(-1);
                    DateTime lastDayOfTheMonth = firstOfLastMonth.AddMonths(1).AddDays(-1);
                    minClosedDate = Utilities.GetTheDateTimeParsed(firstOfLastMonth.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }

                // Closed in the current calendar year.
                if (userQueryClientEntity.enClosedDateValue == "this year")
                {
                    var year = DateTime.Now.Year;
                    var startDate = new DateTime(year, 1, 1);
                    var endDate = new DateTime(year, 12, 31);
                    minClosedDate = Utilities.GetTheDateTimeParsed(startDate.ToString("dd-MM-yyyy"));
                    maxClosedDate = Utilities.GetTheDateTimeParsed(endDate.ToString("dd-MM-yyyy"));
                }

                // Saved closed From and To are used directly.
                if (userQueryClientEntity.enClosedDateValue == "any")
                {
                    minClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedFrom);
                    maxClosedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateClosedTo);
                }

                //Added date logic
                int? noAddedDateDays = userQueryClientEntity.enDateAddedDays;
                // Date-added filter, the last of the four operator sections, read from
                // enDateAddedvalue, enDateAddedDays and enDateAddedDate. Its bounds are passed
                // after the status flags in the service call.
                DateTime? minAddedDate = null, maxAddedDate = null;
                // Added "is": both bounds come from enDateAddedDate.
                if (userQueryClientEntity.enDateAddedvalue == "is" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDateAddedDate))
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDateAddedDate);
                    maxAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDateAddedDate);
                }
                // Added ">=" and "<=" pair the single date with the saved added To or From field,
                // as in the other sections.
                if (userQueryClientEntity.enDateAddedvalue == ">=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDateAddedDate))
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDateAddedDate);
                    maxAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedTo);
                }
                if (userQueryClientEntity.enDateAddedvalue == "<=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enDateAddedDate))
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedFrom);
                    maxAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enDateAddedDate);
                }
                // Added "between" needs both saved added fields to be filled.
                if (userQueryClientEntity.enDateAddedvalue == "between" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateAddedFrom) && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDDateAddedTo))
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedFrom);
                    maxAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedTo);
                }
                // Added within the last N days up to today.
                if (userQueryClientEntity.enDateAddedvalue == "less than days ago")
                {
                    if (userQueryClientEntity.enDateAddedDays != 0)
                    {
                        minAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noAddedDateDays)).ToString("dd-MM-yyyy"));
                        maxAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }
                }
                // Added on or before N days ago, from the saved From field onwards.
                if (userQueryClientEntity.enDateAddedvalue == "more than days ago")
                {
                    if (userQueryClientEntity.enDateAddedDays != 0)
                    {
                        minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedFrom);
                        maxAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noAddedDateDays)).ToString("dd-MM-yyyy"));
                    }
                }
                // Same window as "less than days ago", applied to the date added.
                if (userQueryClientEntity.enDateAddedvalue == "in the past")
                {
                    if (userQueryClientEntity.enDateAddedDays != 0)
                    {
                        minAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.AddDays(-Convert.ToInt32(noAddedDateDays)).ToString("dd-MM-yyyy"));
                        maxAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    }

                }
                // Added exactly N days ago.
                if (userQueryClientEntity.enDateAddedvalue == "days ago")
                {
                    if (userQueryClientEntity.enDateAddedDays != 0)
                    {
                        var daysAgo = DateTime.Now.AddDays(-Convert.ToInt32(noAddedDateDays));
                        minAddedDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                        maxAddedDate = Utilities.GetTheDateTimeParsed(daysAgo.ToString("dd-MM-yyyy"));
                    }
                }
                // Added today.
                if (userQueryClientEntity.enDateAddedvalue == "today")
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(DateTime.Now.ToString("dd-MM-yyyy"));
                }
                // Added yesterday.
                if (userQueryClientEntity.enDateAddedvalue == "yesterday")
                {
                    var yesterday = DateTime.Now.AddDays(-1);
                    minAddedDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(yesterday.ToString("dd-MM-yyyy"));
                }
                // Added during the current week, Monday to Sunday; the end may lie in the future.
                if (userQueryClientEntity.enDateAddedvalue == "this week")
                {
                    var dt = DateTime.Now;
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minAddedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Added in the previous full week.
                if (userQueryClientEntity.enDateAddedvalue == "last week")
                {
                    var dt = (DateTime.Now).AddDays(-7);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(6);
                    minAddedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Added in the two full weeks before the current week.
                if (userQueryClientEntity.enDateAddedvalue == "last 2 weeks")
                {
                    var dt = (DateTime.Now).AddDays(-14);
                    while (dt.DayOfWeek != DayOfWeek.Monday)
                    {
                        dt = dt.AddDays(-1);
                    }
                    var monday = dt;
                    var sunday = dt.AddDays(13);
                    minAddedDate = Utilities.GetTheDateTimeParsed(monday.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(sunday.ToString("dd-MM-yyyy"));
                }
                // Added in the current calendar month.
                if (userQueryClientEntity.enDateAddedvalue == "this month")
                {
                    DateTime today = DateTime.Now;
                    DateTime firstOfThisMonth = today.AddDays(1 - today.Day);
                    DateTime lastDayOfTheMonth = firstOfThisMonth.AddMonths(1).AddDays(-1);
                    minAddedDate = Utilities.GetTheDateTimeParsed(firstOfThisMonth.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }
                // Added in the previous calendar month.
                if (userQueryClientEntity.enDateAddedvalue == "last month")
                {
                    DateTime today = DateTime.Now;
                    DateTime firstOfLastMonth = today.AddDays(1 - today.Day).AddMonths(-1);
                    DateTime lastDayOfTheMonth = firstOfLastMonth.AddMonths(1).AddDays(-1);
                    minAddedDate = Utilities.GetTheDateTimeParsed(firstOfLastMonth.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(lastDayOfTheMonth.ToString("dd-MM-yyyy"));
                }

                // Added in the current calendar year.
                if (userQueryClientEntity.enDateAddedvalue == "this year")
                {
                    var year = DateTime.Now.Year;
                    var startDate = new DateTime(year, 1, 1);
                    var endDate = new DateTime(year, 12, 31);
                    minAddedDate = Utilities.GetTheDateTimeParsed(startDate.ToString("dd-MM-yyyy"));
                    maxAddedDate = Utilities.GetTheDateTimeParsed(endDate.ToString("dd-MM-yyyy"));
                }

                // Saved added From and To are used directly.
                if (userQueryClientEntity.enDateAddedvalue == "any")
                {
                    minAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedFrom);
                    maxAddedDate = Utilities.GetTheDateTimeParsed(userQueryClientEntity.enEDDateAddedTo);
                }

                // Status flags may be null in the saved query. Each null is read as false before
                // the all-false check below, so a missing flag and an unticked flag behave the
                // same.
                if (userQueryClientEntity.enNewStatus == null)
                {
                    userQueryClientEntity.enNewStatus = false;
                }

                if (userQueryClientEntity.enActionedStatus == null)
                {
                    userQueryClientEntity.enActionedStatus = false;
                }

                if (userQueryClientEntity.enAssignedStatus == null)
                {
                    userQueryClientEntity.enAssignedStatus = false;
                }

                if (userQueryClientEntity.enClosedStatus == null)
                {
                    userQueryClientEntity.enClosedStatus = false;
                }

                if (userQueryClientEntity.enActionRequiredStatus == null)
                {
                    userQueryClientEntity.enActionRequiredStatus = false;
                }

                if (userQueryClientEntity.enPossibleDuplicatesStatus == null)
                {
                    userQueryClientEntity.enPossibleDuplicatesStatus = false;
                }

                // "*Me*" is replaced by the userCode passed to GetQuerySchedule, so one saved
                // query yields different rows for different users. Any other value, including
                // null, is passed on unchanged.
                if (userQueryClientEntity.usFullName == "*Me*")
                {
                    userQueryClientEntity.usFullName = user;
                }

                // When no status is chosen, a default set is used rather than returning no rows:
                // every status except closed is switched on. For example, with all six flags null,
                // New, Assigned, Actioned, ActionRequired and PossibleDuplicates end up true and
                // Closed stays false.
                if (userQueryClientEntity.enNewStatus == false
                    && userQueryClientEntity.enAssignedStatus == false
                    && userQueryClientEntity.enActionedStatus == false
                    && userQueryClientEntity.enClosedStatus == false
                    && userQueryClientEntity.enActionRequiredStatus == false
                    && userQueryClientEntity.enPossibleDuplicatesStatus == false
                    )
                {
                    userQueryClientEntity.enNewStatus = true;
                    userQueryClientEntity.enAssignedStatus = true;
                    userQueryClientEntity.enActionedStatus =true;
                    userQueryClientEntity.enActionRequiredStatus = true;
                    userQueryClientEntity.enPossibleDuplicatesStatus = true;
                }

                // Budget "is" uses the same amount for both bounds. float.Parse follows the
                // current culture, so "1,500.50" parses differently by locale, and non-numeric
                // text throws and makes the whole query return null.
                if (userQueryClientEntity.enEDBudgetValue == "is" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDBudgetAmount))
                {
                    fromBudget = float.Parse(userQueryClientEntity.enEDBudgetAmount);
                    toBudget = float.Parse(userQueryClientEntity.enEDBudgetAmount);
                }
                // ">=" keeps only a lower budget bound; toBudget is reset to null explicitly.
                if (userQueryClientEntity.enEDBudgetValue == ">=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDBudgetAmount))
                {
                    fromBudget = float.Parse(userQueryClientEntity.enEDBudgetAmount);
                    toBudget = null;
                }
                // "<=" keeps only an upper budget bound.
                if (userQueryClientEntity.enEDBudgetValue == "<=" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDBudgetAmount))
                {
                    fromBudget = null;
                    toBudget = float.Parse(userQueryClientEntity.enEDBudgetAmount);
                }
                // "between" needs both saved amounts; with either blank, no budget bound is set
                // even if enEDBudgetAmount holds a value.
                if (userQueryClientEntity.enEDBudgetValue == "between" && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDBudgetAmountFrom) && !string.IsNullOrWhiteSpace(userQueryClientEntity.enEDBudgetAmountTo))
                {
                    fromBudget = float.Parse(userQueryClientEntity.enEDBudgetAmountFrom);
                    toBudget = float.Parse(userQueryClientEntity.enEDBudgetAmountTo);
                }
                // One service call carries every filter, and ToList reads the rows once before the
                // loop. Country, city and corrected-city names are turned into ids by the lookup
                // services, and the source description by GetSourceId, before the call. The
                // positional arguments must stay in the order the service declares. Swapping two
                // nullable dates or flags of the same type would still compile but filter on the
                // wrong field.
                IEnumerable<EnquiriesDashboard_Result> enquiries = EnquiryService.GetEnquiriesDashboardResults("", "", "", 0, 10000, userQueryClientEntity.enCode, userQueryClientEntity.usFullName,
                userQueryClientEntity.enEDSpecialInterest, CountryService.GetCountryId(userQueryClientEntity.coName), CityService.GetCityId(userQueryClientEntity.ciDescription), CityService.GetCityId(userQueryClientEntity.correctedCiDescription),
                minArrivalDate, maxArrivalDate, minDepartureDate, maxDepartureDate, minClosedDate, maxClosedDate, userQueryClientEntity.enEDNightsFrom, userQueryClientEntity.enEDNightsTo,
                budgetCategoryId, fromBudget, toBudget, enECDeadReason, userQueryClientEntity.enClientName,
                userQueryClientEntity.enCDCompanyName, userQueryClientEntity.enFullName, GetSourceId(userQueryClientEntity.enEDSourceCode),
                userQueryClientEntity.enEDSourceStatus, enCDClientGroup, userQueryClientEntity.enNewStatus, userQueryClientEntity.enAssignedStatus,
                userQueryClientEntity.enActionedStatus, userQueryClientEntity.enClosedStatus, userQueryClientEntity.enPossibleDuplicatesStatus,
                userQueryClientEntity.enActionRequiredStatus, minAddedDate, maxAddedDate, userQueryClientEntity.enManualStatus, null,
                userQueryClientEntity.propertyName, userQueryClientEntity.privateNotes, userQueryClientEntity.enECAvailabilityReason, userQueryClientEntity.enEDRMC,
                userQueryClientEntity.enEmployeeID, userQueryClientEntity.enECLowestOfferedRate, userQueryClientEntity.enECHighestOfferedRate, userQueryClientEntity.enECOfferedCurrency).ToList();
                
                // Anonymous holder for the row list; only its allEnquiries list is used
                // afterwards.
                var resultObject = new
                {
                    allEnquiries = new List<ExpandoObject>()
                };
                // Each enquiry becomes one dynamic row whose keys are column names, so GetMyTable
                // can look up values by the same names it uses as headers.
                foreach (var enquiry in enquiries)
                {
                    dynamic expando = new ExpandoObject();
                    // disHighlight is stored in every row before any selected column. GetMyTable
                    // shows it only if it is also in ColumnHeaders, which happens only when it is
                    // selected.
                    AddProperty(expando, "disHighlight", enquiry.disHighlight);

                    // The selected names are projected again for each enquiry. This list sets the
                    // key order inside a row, while the table order comes from ColumnHeaders.
                    foreach (var columnHeader in userQueryClientEntity.SelectedColumnList.Select(x => x.ColumnSelected).ToList())
                    {
                        // Names without a mapping still get a key, holding the text "not found"
                        // from GetValueOfColumn.
                        AddProperty(expando, columnHeader, GetValueOfColumn(enquiry, columnHeader));

                        // Selecting disChecked also stores disCheckedClass. Like disHighlight, it
                        // shows in the table only if disCheckedClass is itself selected.
                        if (columnHeader == "disChecked")
                        {
                            AddProperty(expando, "disCheckedClass", enquiry.disCheckedClass);
                        }

                        // An arrival-date column also stores disDateOfArrival. GetValueOfColumn
                        // already returns that display value for enEDDateOfArrival, so both keys
                        // hold the same value. The default list contains both names, and
                        // AddProperty overwrites rather than failing on the second write.
                        if (columnHeader == "enEDDateOfArrival")
                        {
                            AddProperty(expando, "disDateOfArrival", enquiry.disDateOfArrival);
                        }

                        // enProgress brings its class and word fields along; they are stored in
                        // the row but shown only when selected themselves.
                        if (columnHeader == "enProgress")
                        {
                            AddProperty(expando, "disProgressClass", enquiry.disProgressClass);
                            AddProperty(expando, "disProgressWord", enquiry.disProgressWord);
                        }
                    }
                    resultObject.allEnquiries.Add(expando);
                }
                // Headers are the selected names in list order, duplicates included. This is the
                // only list GetMyTable uses to choose both header cells and row values.
                userQueryResult.ColumnHeaders = new List<string>();
                foreach (var col in userQueryClientEntity.SelectedColumnList)
                {
                    userQueryResult.ColumnHeaders.Add(col.ColumnSelected);
                }
                // The list is attached as it is. When no enquiry matched, EnquiryResults is empty
                // and the table has a header but no body rows.
                userQueryResult.EnquiryResults = resultObject.allEnquiries;
                return userQueryResult;
            }
            catch (Exception ex)
            {
                // Parsing or service failures are logged here and the method returns null, which
                // GetMyTable then receives as a null argument.
                LoggingManager.Error(ex);
            }
            return null;

        }

        /// <summary>
        /// Maps the source filter, which holds a source description copied from soDescription, back
        /// to its soCode. Blank or null text means no source filter and returns null without
        /// touching the database.
        /// </summary>
        private static int? GetSourceId(string enEdSourceCode)
        {

            if (string.IsNullOrWhiteSpace(enEdSourceCode))
            {
                return null;
            }
            var dbContext = new velbeVoEntities();
            // Matching ignores case by upper-casing both sides, so "web" finds "WEB" or "Web".
            // When several sources share a description, the first one the database returns is
            // used.
            var source = dbContext.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == enEdSourceCode.ToUpper());
            // No match returns null, so an unknown description becomes no source filter rather
            // than an error.
            return source?.soCode;
        }

        /// <summary>
        /// Renders the rows as a plain HTML table string: header cells from ColumnHeaders, then one
        /// row per ExpandoObject with one cell per header. Returns null if anything throws,
        /// including a null userQueryResult.
        /// </summary>
        private static string GetMyTable(UserQueryResult userQueryResult)
        {
            try
            {
                LoggingManager.Info("GetMyTable Method");
                StringBuilder stringBuilder = new StringBuilder();
                // Tags and newlines are written as literal text; header cells are placed directly
                // inside THead.
                stringBuilder.Append("<TABLE>\n");
                stringBuilder.Append("<THead>\n");
                foreach (string columnHeader in userQueryResult.ColumnHeaders)
                {
                    stringBuilder.Append("<TH>\n");
                    // Headers and cell values are HTML-encoded, so characters such as < or & in
                    // enquiry data appear as text instead of being read as markup.
                    stringBuilder.Append(WebUtility.HtmlEncode(columnHeader));
                    stringBuilder.Append("</TH>\n");
                }
                stringBuilder.Append("</THead>\n");
                // One TR per enquiry, in the order the service returned them.
                foreach (var o in userQueryResult.EnquiryResults)
                {
                    stringBuilder.Append("<TR>\n");
                    // Cells follow ColumnHeaders, so every row has exactly as many cells as there
                    // are headers, whatever extra keys the row holds.
                    foreach (string columnHeader in userQueryResult.ColumnHeaders)
                    {
                        stringBuilder.Append("<TD>");
                        // ExpandoObject enumerates as key-value pairs, so the value is found by a
                        // linear scan on the exact, case-sensitive key. A missing key yields null,
                        // which Convert.ToString turns into an empty cell.
                        var val = o.Where(x => x.Key == columnHeader).Select(x => x.Value).FirstOrDefault();
                        // Convert.ToString formats each value in its own way, so numbers and
                        // DateTime values follow the current culture.
                        stringBuilder.Append(WebUtility.HtmlEncode(Convert.ToString(val)));
                        stringBuilder.Append("</TD>");
                    }
                    stringBuilder.Append("</TR>\n");
                }
                stringBuilder.Append("</TABLE>");
                var result = stringBuilder.ToString();
                return result;

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; the null result reaches the caller of
                // GetQuerySchedule unchanged.
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Maps a column name to the value shown for one enquiry. Most names return the property of
        /// the same name, while a few return formatted or substituted values. Names are matched
        /// exactly and case-sensitively from top to bottom, and the first match wins.
        /// </summary>
        private static object GetValueOfColumn(EnquiriesDashboard_Result enquiry, string columnName)
        {
            try
            {
                // Runs once per enquiry per selected column, so 500 rows with 20 columns write
                // 10,000 of these info entries.
                LoggingManager.Info("GetValueOfColumn method");
                if (columnName == "enCode")
                {
                    return enquiry.enCode;
                }
                else if (columnName == "usFullName")
                {
                    return enquiry.usFullName;
                }
                else if (columnName == "enFullName")
                {
                    return enquiry.enFullName;
                }
                else if (columnName == "clCompanyName")
                {
                    return enquiry.clCompanyName;
                }
                else if (columnName == "enClientName")
                {
                    return enquiry.enClientName;
                }
                else if (columnName == "coName")
                {
                    return enquiry.coName;
                }
                else if (columnName == "ciDescription")
                {
                    return enquiry.ciDescription;
                }
                else if (columnName == "correctedCiDescription")
                {
                    return enquiry.correctedCiDescription;
                }
                else if (columnName == "enEDSpecialInterest")
                {
                    return enquiry.enEDSpecialInterest;
                }
                else if (columnName == "enEDCountryCode")
                {
                    return enquiry.enEDCountryCode;
                }
                else if (columnName == "enEDCityCode")
                {
                    return enquiry.enEDCityCode;
                }
                else if (columnName == "enCDClientCode")
                {
                    return enquiry.enCDClientCode;
                }
                else if (columnName == "clClientGroup")
                {
                    return enquiry.clClientGroup;
                }
                else if (columnName == "enEDBudgetCategoryCode")
                {
                    return enquiry.enEDBudgetCategoryCode;
                }

                else if (columnName == "enEDSourceCode")
                {
                    return enquiry.enEDSourceCode;
                }
                else if (columnName == "enECDeadReasonCode")
                {
                    return enquiry.enECDeadReasonCode;
                }
                else if (columnName == "disDateOfArrival")
                {
                    return enquiry.disDateOfArrival;
                }
                else if (columnName == "isoDateArrival")
                {
                    return enquiry.isoDateArrival;
                }
                else if (columnName == "enEDNights")
                {
                    return enquiry.enEDNights;
                }
                else if (columnName == "enProgress")
                {
                    return enquiry.enProgress;
                }
                else if (columnName == "disProgressClass")
                {
                    return enquiry.disProgressClass;
                }
                else if (columnName == "disProgressWord")
                {
                    return enquiry.disProgressWord;
                }
                else if (columnName == "disChecked")
                {
                    return enquiry.disChecked;
                }
                else if (columnName == "disCheckedClass")
                {
                    return enquiry.disCheckedClass;
                }
                else if (columnName == "enEDUserAssigned")
                {
                    return enquiry.enEDUserAssigned;
                }
                else if (columnName == "enEDDateAdded")
                {
                    // Date columns go through Utilities.ConvertDateTime rather than returning the
                    // raw property. The companion time column reads the same property through
                    // ConvertDateTimeToTime.
                    return Utilities.ConvertDateTime(enquiry.enEDDateAdded);
                }
                else if (columnName == "enEDAddedTime")
                {
                    // Time companion: the time part of enEDDateAdded, a space, then
                    // enEDUTCDateAdded. A null UTC field is treated as empty by string
                    // concatenation, which leaves a trailing space.
                    return Utilities.ConvertDateTimeToTime(enquiry.enEDDateAdded) + " " + enquiry.enEDUTCDateAdded;
                }
                else if (columnName == "enEDDateOfArrival")
                {
                    // enEDDateOfArrival returns the display field disDateOfArrival rather than a
                    // raw date, so it looks the same as the disDateOfArrival column.
                    return enquiry.disDateOfArrival;
                }

                else if (columnName == "wlCode")
                {
                    return enquiry.wlCode;
                }
                else if (columnName == "wlName")
                {
                    return enquiry.wlName;
                }
                else if (columnName == "enEDTimeNextAction")
                {
                    return enquiry.enEDTimeNextAction;
                }
                else if (columnName == "disDepartureDate")
                {
                    return enquiry.disDepartureDate;
                }
                else if (columnName == "enCDCompanyName")
                {
                    return enquiry.enCDCompanyName;
                }
                else if (columnName == "soDescription")
                {
                    return enquiry.soDescription;
                }
                else if (columnName == "enCDClientGroupName")
                {
                    return enquiry.enCDClientGroupName;
                }
                else if (columnName == "bcDescription")
                {
                    return enquiry.bcDescription;
                }
                else if (columnName == "drReason")
                {
                    return enquiry.drReason;
                }
                else if (columnName == "enECCloseDate")
                {
                    // The close date is formatted like the other date columns.
                    return Utilities.ConvertDateTime(enquiry.enECCloseDate);
                }
                else if (columnName == "enECCloseTime")
                {
                    // Close time plus enECCloseDateUTC; GetQuerySchedule pairs it with
                    // enECCloseDate through the companion step.
                    return Utilities.ConvertDateTimeToTime(enquiry.enECCloseDate) + " " + enquiry.enECCloseDateUTC;
                }
                else if (columnName == "enECOfferedCurrency")
                {
                    return enquiry.enECOfferedCurrency;
                }
                else if (columnName == "enECLowestOfferedRate")
                {
                    return enquiry.enECLowestOfferedRate;
                }
                else if (columnName == "enECHighestOfferedRate")
                {
                    return enquiry.enECHighestOfferedRate;
                }
                else if (columnName == "enEDLeadPassengerName")
                {
                    return enquiry.enEDLeadPassengerName;
                }
                else if (columnName == "disDateAdded")
                {
                    return enquiry.disDateAdded;
                }
                else if (columnName == "disClosedDate")
                {
                    // disClosedDate, and enECFiveStarRef further down, have branches but are not
                    // in the default column set, so they appear only when a saved query lists
                    // them.
                    return enquiry.disClosedDate;
                }
                else if (columnName == "disDateLastAction")
                {
                    return enquiry.disDateLastAction;
                }
                else if (columnName == "disNextAction")
                {
                    return enquiry.disNextAction;
                }
                else if (columnName == "enPrimaryContactName")
                {
                    return enquiry.enPrimaryContactName;
                }
                else if (columnName == "enPrimarySalutation")
                {
                    return enquiry.enPrimarySalutation;
                }
                else if (columnName == "enCDJobTitle")
                {
                    return enquiry.enCDJobTitle;
                }
                else if (columnName == "enCDTelephone1")
                {
                    return enquiry.enCDTelephone1;
                }
                else if (columnName == "enCDSkype")
                {
                    return enquiry.enCDSkype;
                }
                else if (columnName == "enCDCountryName")
                {
                    return enquiry.enCDCountryName;
                }
                else if (columnName == "enCDTimeZone")
                {
                    return enquiry.enCDTimeZone;
                }
                else if (columnName == "enCDFaxNo")
                {
                    return enquiry.enCDFaxNo;
                }
                else if (columnName == "enCDEmailAddress")
                {
                    return enquiry.enCDEmailAddress;
                }
                else if (columnName == "enCDAddress1")
                {
                    return enquiry.enCDAddress1;
                }
                else if (columnName == "enCDAddress2")
                {
                    return enquiry.enCDAddress2;
                }
                else if (columnName == "enCDAddress3")
                {
                    return enquiry.enCDAddress3;
                }
                else if (columnName == "enCDAddress4")
                {
                    return enquiry.enCDAddress4;
                }
                else if (columnName == "enCDAddress5")
                {
                    return enquiry.enCDAddress5;
                }
                else if (columnName == "enCDPostCode")
                {
                    return enquiry.enCDPostCode;
                }
                else if (columnName == "enCDTASAccountOwner")
                {
                    return enquiry.enCDTASAccountOwner;
                }
                else if (columnName == "enCDGroupContact")
                {
                    return enquiry.enCDGroupContact;
                }
                else if (columnName == "enCDNotes")
                {
                    return enquiry.enCDNotes;
                }


                //Team Contact Details
                else if (columnName == "enTRClientGroupName")
                {
                    return enquiry.enTRClientGroupName;
                }
                else if (columnName == "enTRTitle")
                {
                    return enquiry.enTRTitle;

                }
                else if (columnName == "enTRFirstName")
                {
                    return enquiry.enTRFirstName;

                }
                else if (columnName == "enTRMiddleName")
                {
                    return enquiry.enTRMiddleName;

                }
                else if (columnName == "enTRLastName")
                {
                    return enquiry.enTRLastName;

                }
                else if (columnName == "enTRCompanyName")
                {
                    return enquiry.enTRCompanyName;

                }
                else if (columnName == "enTRJobTitle")
                {
                    return enquiry.enTRJobTitle;

                }
                else if (columnName == "enTRTelephone1")
                {
                    return enquiry.enTRTelephone1;

                }
                else if (columnName == "enTRSkype")
                {
                    return enquiry.enTRSkype;

                }
                else if (columnName == "enTRTimeZone")
                {
                    return enquiry.enTRTimeZone;

                }
                else if (columnName == "enTRCountryName")
                {
                    return enquiry.enTRCountryName;

                }
                else if (columnName == "enTRFaxNo")
                {
                    return enquiry.enTRFaxNo;

                }
                else if (columnName == "enTREmailAddress")
                {
                    return enquiry.enTREmailAddress;

                }
                else if (columnName == "enTRAddress1")
                {
                    return enquiry.enTRAddress1;

                }
                else if (columnName == "enTRAddress2")
                {
                    return enquiry.enTRAddress2;

                }
                else if (columnName == "enTRAddress3")
                {
                    return enquiry.enTRAddress3;

                }
                else if (columnName == "enTRAddress4")
                {
                    return enquiry.enTRAddress4;

                }
                else if (columnName == "enTRAddress5")
                {
                    return enquiry.enTRAddress5;

                }
                else if (columnName == "enTRPostCode")
                {
                    return enquiry.enTRPostCode;

                }
                else if (columnName == "enTRTASAccountOwner")
                {
                    return enquiry.enTRTASAccountOwner;

                }

                else if (columnName == "enTRNotes")
                {
                    return enquiry.enTRNotes;

                }
                else if (columnName == "enEDTimeAdded")
                {
                    return enquiry.enEDTimeAdded;

                }
                else if (columnName == "enEDSpecificApartment")
                {
                    return enquiry.enEDSpecificApartment;

                }
                else if (columnName == "enEDMaxDistance")
                {
                    return enquiry.enEDMaxDistance;

                }
                else if (columnName == "enEDDesiredLocation")
                {
                    return enquiry.enEDDesiredLocation;

                }
                else if (columnName == "enEDDesiredLocationInfo")
                {
                    return enquiry.enEDDesiredLocationInfo;

                }
                else if (columnName == "enEDOrderRef")
                {
                    return enquiry.enEDOrderRef;

                }
                else if (columnName == "enEDTripType")
                {
                    return enquiry.enEDTripType;

                }
                else if (columnName == "atDescription")
                {
                    return enquiry.atDescription;

                }
                else if (columnName == "enEDTimeOfArrival")
                {
                    return enquiry.enEDTimeOfArrival;

                }

                //Passenger Details
                else if (columnName == "enED1PrimaryContact")
                {
                    return enquiry.enED1PrimaryContact;
                }
                else if (columnName == "enED1Title")
                {
                    return enquiry.enED1Title;
                }
                else if (columnName == "enED1FirstName")
                {
                    return enquiry.enED1FirstName;
                }
                else if (columnName == "enED1LastName")
                {
                    return enquiry.enED1LastName;
                }
                else if (columnName == "enED1Age")
                {
                    return enquiry.enED1Age;
                }
                else if (columnName == "enED1EmailAddress")
                {
                    return enquiry.enED1EmailAddress;
                }
                else if (columnName == "enED1Relationship")
                {
                    return enquiry.enED1Relationship;
                }
                else if (columnName == "enED2Title")
                {
                    return enquiry.enED2Title;
                }
                else if (columnName == "enED2FirstName")
                {
                    return enquiry.enED2FirstName;
                }
                else if (columnName == "enED2LastName")
                {
                    return enquiry.enED2LastName;
                }
                else if (columnName == "enED2Age")
                {
                    return enquiry.enED2Age;
                }
                else if (columnName == "enED2EmailAddress")
                {
                    return enquiry.enED2EmailAddress;
                }
                else if (columnName == "enED2Relationship")
                {
                    return enquiry.enED2Relationship;
                }
                else if (columnName == "enEDTotalPassengers")
                {
                    return enquiry.enEDTotalPassengers;
                }
                else if (columnName == "enEDPreferredContact")
                {
                    return enquiry.enEDPreferredContact;
                }
                else if (columnName == "enEDComments")
                {
                    return enquiry.enEDComments;
                }
                else if (columnName == "enEDNoAdultPassengers")
                {
                    return enquiry.enEDNoAdultPassengers;
                }
                else if (columnName == "enEDNoChildren")
                {
                    return enquiry.enEDNoChildren;
                }
                else if (columnName == "enEDChildrensAges")
                {
                    return enquiry.enEDChildrensAges;
                }
                else if (columnName == "enEDDoubleBedroom")
                {
                    return enquiry.enEDDoubleBedroom;
                }
                else if (columnName == "enEDTwinBedroom")
                {
                    return enquiry.enEDTwinBedroom;
                }
                else if (columnName == "enEDSingleBedroom")
                {
                    return enquiry.enEDSingleBedroom;
                }
                else if (columnName == "enEDExtraBeds")
                {
                    return enquiry.enEDExtraBeds;
                }
                else if (columnName == "enEDDateNextAction")
                {
                    // The next-action date uses the same ConvertDateTime formatting as the other
                    // date columns.
                    return Utilities.ConvertDateTime(enquiry.enEDDateNextAction);
                }
                else if (columnName == "enEDNextActionTime")
                {
                    // Time part of the next-action date, a space, then the UTC next-action field.
                    return Utilities.ConvertDateTimeToTime(enquiry.enEDDateNextAction) + " " + enquiry.enEDUTCNextActioned;
                }
                else if (columnName == "enEDDateLastAction")
                {
                    // The last-action date is formatted like the other date columns.
                    return Utilities.ConvertDateTime(enquiry.enEDDateLastAction);
                }
                else if (columnName == "enEDDateLastActionTime")
                {
                    // Time part of the last-action date, a space, then the UTC last-action field.
                    return Utilities.ConvertDateTimeToTime(enquiry.enEDDateLastAction) + " " + enquiry.enEDUTCLastActioned;
                }
                else if (columnName == "enEDDepartureDate")
                {
                    // enEDDepartureDate returns the display field disDepartureDate, mirroring the
                    // arrival-date substitution.
                    return enquiry.disDepartureDate;
                }
                else if (columnName == "enECFiveStarRef")
                {
                    return enquiry.enECFiveStarRef;
                }
                else if (columnName == "enEDBudgetInGBP")
                {
                    return enquiry.enEDBudgetInGBP;
                }
                // Names without a branch return the literal text "not found", which then fills
                // that column in every row of the table.
                return "not found";
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Any exception while reading or formatting a value also produces "not found" after
            // logging, so a failed value and an unknown name look alike in the table.
            return "not found";
        }

        /// <summary>
        /// Sets a named value on an ExpandoObject through its IDictionary view, which allows names
        /// known only at run time. Writing an existing name overwrites it. Calling Add directly
        /// would throw ArgumentException whenever a companion key such as disCheckedClass or
        /// disDateOfArrival is also selected.
        /// </summary>
        private static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            var expandoDict = expando as IDictionary<String, object>;
            if (expandoDict.ContainsKey(propertyName))
                expandoDict[propertyName] = propertyValue;
            else
                expandoDict.Add(propertyName, propertyValue);
        }
    }
}
