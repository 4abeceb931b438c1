/*
 * Finds which saved report schedules are due, runs each due schedule's saved enquiry search, and
 * queues the results for its recipients as email rows, with an uploaded CSV attachment when asked.
 * Run loads every schedule and passes each through ScheduleRunToday, which applies the recurrence
 * and end rules. It then skips any schedule that already has a non-manual QueryAudit row for
 * today, and runs the rest once today's start time has passed. RunSchedule rebuilds the search
 * input from the matching UserQueries row, gets the rows through GetQueryResults and
 * GetValueOfColumn, and renders them with GetMyTable or with CreateDataTable and ToCsv. Finally it
 * adds a QueryAudit row whether the run succeeded or threw, and GetLastRunDate and
 * HasThisQueryFailedTheEndDate both read those rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common = velbeVo.Common;
using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.SearchLibrary.Solr.Services;
using velbeVo.WindowsService.Entities;
using UserService = velbeVo.Dal.Services.UserService;

namespace velbeVo.WindowsService.Services
{
    /// <summary>
    /// The class holds no fields. Each method here that queries velbeVoEntities creates its own
    /// context, so no database state carries over between schedules or between calls of Run, and
    /// the only state shared across runs is the rows written to the database. Run is the only
    /// public member.
    /// </summary>
    public class ReportSchedulerService
    {
        /// <summary>
        /// Makes one pass over all schedules, and the order of the three checks matters.
        /// ScheduleRunToday decides whether today is a recurrence day. The last-run check keeps a
        /// schedule to one scheduled run per day however often Run is called. The start-time check
        /// holds it back until its time of day, so a schedule whose time passes between two calls
        /// is run by the first call after that time.
        /// </summary>
        public void Run()
        {
            LoggingManager.Debug("Entered into Run method");
            // Loads every schedule row without a filter. Schedules that have not started or have
            // already ended are still returned here and are weeded out only by ScheduleRunToday.
            var queriesSchedule = GetAllQueriesSchedule();
            if (queriesSchedule != null && queriesSchedule.Any())
            {
                LoggingManager.Info("All Queries Schedules Count: " + queriesSchedule.Count);
                foreach (var querySchedule in queriesSchedule)
                {
                    LoggingManager.Info(querySchedule.ToString());
                    // The day-level filter comes first. When it gives false, the audit query and
                    // the time parsing are skipped, so a schedule that is not due today costs no
                    // further database reads in this loop.
                    if (!ScheduleRunToday(querySchedule))
                    {
                        LoggingManager.Debug("Schedule not supposed to run today.");
                        continue;
                    }

                    LoggingManager.Info("Schedule Id: " + querySchedule.qs_ID);
                    // Gets the latest recorded run time from QueryAudit rows that are not marked
                    // as manual runs. RunSchedule also writes an audit row when a run fails, so a
                    // failure earlier today counts as today's run here.
                    var lastRunDate = GetLastRunDate(querySchedule.qs_ID);
                    LoggingManager.Info("Last Run Date: " + lastRunDate?.ToString());
                    // Compares only the date part, so a run at any hour today blocks further runs
                    // until midnight. With no audit rows, lastRunDate is null and the check is
                    // passed.
                    if (lastRunDate.HasValue && lastRunDate.Value.Date == DateTime.Today)
                    {
                        LoggingManager.Info("lastRunDate.HasValue && lastRunDate.Value.Date == DateTime.Today");
                        // schedule already ran today
                        continue;
                    }

                    // Today's date combined with the schedule's stored start time. It is null when
                    // that text cannot be parsed, which the else branch below treats the same as
                    // "not time yet".
                    var runScheduleTime = GetRunScheduleTime(querySchedule);
                    LoggingManager.Info("runScheduleTime = " + runScheduleTime.ToString());
                    // Runs once the start time is reached or passed. For a start time of 09:00, a
                    // call at 08:59 only logs, and a call at 09:00 or any later time today runs
                    // the schedule. The audit row that run writes then stops a 09:05 call through
                    // the last-run check above.
                    if (runScheduleTime.HasValue && runScheduleTime.Value <= DateTime.Now)
                    {
                        // RunSchedule writes the QueryAudit row that GetLastRunDate reads on later
                        // calls. It reads the schedule's query name, owner code, template code,
                        // recipient list, file type and ID from the object passed here.
                        LoggingManager.Info("runScheduleTime.HasValue && runScheduleTime.Value > DateTime.Now");
                        //Time to run the schedule.
                        //call the query
                        //get data
                        //email to the recipients.
                        RunSchedule("reports@scheduler.example", querySchedule);
                    }
                    else
                    {
                        // Nothing is recorded here, so the same schedule is simply checked again
                        // on the next call of Run.
                        LoggingManager.Info("not time yet for today.");
                    }
                }
            }
            else
            {
                LoggingManager.Info("No query schedules exist to run.");
            }
        }

        /// <summary>
        /// Returns true when today is one of the schedule's run days. The checks run in a fixed
        /// order and the first match decides: no start date, start date today, start date in the
        /// future, end date today, end rule used up, then the daily or weekly recurrence. The
        /// monthly and yearly fields are copied onto the entity but never read here, so a schedule
        /// that sets only those flags ends at the final false.
        /// </summary>
        private bool ScheduleRunToday(QueryScheduleEntity queryScheduleEntity)
        {
            LoggingManager.Debug("Entered into ScheduleRunToday");
            // A schedule without a start date never runs, whatever its recurrence flags say.
            if (queryScheduleEntity.qs_StartDate == null)
            {
                LoggingManager.Info("queryScheduleEntity.qs_StartDate == null");
                return false;
            }

            if (queryScheduleEntity.qs_StartDate != null)
            {
                LoggingManager.Info("queryScheduleEntity.qs_StartDate != null");

                // The start day itself always runs, before any recurrence or weekday test, so a
                // weekly schedule set for Mondays still runs on its start day when that is a
                // Wednesday. The comparison is against today at midnight, so a stored start date
                // that carries a time of day does not match here.
                if (queryScheduleEntity.qs_StartDate == DateTime.Now.Date)
                {
                    LoggingManager.Info("queryScheduleEntity.qs_StartDate == DateTime.Now.Date");
                    return true;
                }

                // A start date after today means the schedule has not begun, so the end and
                // recurrence rules are never consulted for it.
                if (queryScheduleEntity.qs_StartDate > DateTime.Now.Date)
                {
                    LoggingManager.Info("queryScheduleEntity.qs_StartDate > DateTime.Now.Date");
                    return false;
                }

                // The end day always runs too. This test comes before
                // HasThisQueryFailedTheEndDate, which on its own would treat an end date equal to
                // today as already past and return true.
                if (queryScheduleEntity.qs_EndDate != null)
                {
                    LoggingManager.Info("queryScheduleEntity.qs_EndDate.HasValue");
                    if (queryScheduleEntity.qs_EndDate.Value == DateTime.Now.Date)
                    {
                        LoggingManager.Info("queryScheduleEntity.qs_EndDate.Value == DateTime.Now.Date");
                        return true;
                    }
                }

                // True means the end rule is used up: either the end date is before today or the
                // number of scheduled runs has reached its limit. Either way, none of the
                // recurrence checks below are reached.
                if (HasThisQueryFailedTheEndDate(queryScheduleEntity))
                {
                    LoggingManager.Debug(
                        "HasThisQueryFailedTheEndDate(queryScheduleEntity)");
                    return false;
                }
                
                //Convert start date to DateTime StartDate
                var noOfDaysFromStart =
                    Math.Abs(queryScheduleEntity.qs_StartDate.Value.Date.Subtract(DateTime.Now.Date).Days);
                // Counts the whole days between the start date and today. Start dates in the
                // future already returned false above, so the difference is never negative here; a
                // start date ten days ago gives 10.
                LoggingManager.Info("noOfDaysFromStart is " + noOfDaysFromStart);

                // Once the daily flag is true, this branch returns in every case. A schedule
                // marked daily therefore never falls through to the weekly rules, even when its
                // weekly day flags are also set.
                if (queryScheduleEntity.qs_Daily.HasValue)
                {
                    if (queryScheduleEntity.qs_Daily.Value)
                    {
                        LoggingManager.Info("queryScheduleEntity.qs_Daily.HasValue && queryScheduleEntity.qs_Daily.Value");
                        // The recurrence is stored as text. ConvertToInt turns empty or
                        // non-numeric text into null, so such a value behaves as if no day
                        // recurrence were set.
                        var recurNoOfDays = ConvertToInt(queryScheduleEntity.qs_da_RecurNoOfDays);
                        LoggingManager.Info("recurNoOfDays = " + recurNoOfDays);
                        // With a recurrence of 5 days and 10 days since the start, 10 % 5 = 0, so
                        // the schedule runs. At 11 days it does not. A recurrence of 0 is treated
                        // like a missing value. A non-numeric value gives null, and the
                        // every-weekday flag then decides.
                        if (recurNoOfDays != null && recurNoOfDays != 0 && (noOfDaysFromStart % recurNoOfDays) == 0)
                        {
                            LoggingManager.Info("noOfDaysFromStart % recurNoOfDays == 0");
                            return true;
                        }
                        // This is reached only when the day count is not a multiple of the
                        // recurrence, or the recurrence is missing. When the flag is set, it
                        // returns true on Monday to Friday.
                        if (queryScheduleEntity.qs_da_EveryWeekDay.HasValue)
                        {
                            if (queryScheduleEntity.qs_da_EveryWeekDay.Value
                                && DateTime.Today.DayOfWeek != DayOfWeek.Saturday
                                && DateTime.Today.DayOfWeek != DayOfWeek.Sunday)
                            {
                                LoggingManager.Info("queryScheduleEntity.qs_da_EveryWeekDay.HasValue && queryScheduleEntity.qs_da_EveryWeekDay.Value");
                                return true;
                            }
                        }

                        // The daily schedule is not on a multiple of its recurrence, and no
                        // weekday rule applies today.
                        return false;
                    }
                }

                // Integer division, so days 0 to 6 fall in week 0 and days 7 to 13 in week 1. With
                // 10 days since the start, the week number is 1.
                var noOfWeeksFromStart = noOfDaysFromStart / 7;
                LoggingManager.Info("noOfWeeksFromStart = " + noOfWeeksFromStart);

                // Reached only when the schedule is not marked daily, because a true daily flag
                // always returns above.
                if (queryScheduleEntity.qs_Weekly.HasValue)
                {
                    if (queryScheduleEntity.qs_Weekly.Value)
                    {
                        LoggingManager.Info("queryScheduleEntity.qs_Weekly.HasValue && queryScheduleEntity.qs_Weekly.Value");
                        var recurNoOfWeeks = ConvertToInt(queryScheduleEntity.qs_wk_RecurNoOfWeeks);
                        LoggingManager.Info("recurNoOfWeeks " + recurNoOfWeeks);
                        // A missing or non-numeric week recurrence means every week qualifies.
                        // With a recurrence of 2, weeks 0 and 2 pass (0 % 2 and 2 % 2 are 0) and
                        // week 1 fails, so 10 days after the start gives week 1 and no run. Once
                        // the week passes, the day flags below decide.
                        if (recurNoOfWeeks == null || (noOfWeeksFromStart % recurNoOfWeeks) == 0)
                        {
                            LoggingManager.Info("recurNoOfWeeks == null || noOfWeeksFromStart % recurNoOfWeeks == 0");

                            // Only the one block for today's weekday can match, and it returns
                            // true only when that day's flag is set. A null flag counts as not
                            // set.
                            if (DateTime.Today.DayOfWeek == DayOfWeek.Monday)
                            {
                                if (queryScheduleEntity.qs_wk_Mon.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Mon.Value)
                                    {
                                        LoggingManager.Info("Monday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Tuesday)
                            {
                                if (queryScheduleEntity.qs_wk_Tue.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Tue.Value)
                                    {
                                        LoggingManager.Info("Tuesday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Wednesday)
                            {
                                if (queryScheduleEntity.qs_wk_Wed.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Wed.Value)
                                    {
                                        LoggingManager.Info("Wednesday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Thursday)
                            {
                                if (queryScheduleEntity.qs_wk_Thu.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Thu.Value)
                                    {
                                        LoggingManager.Info("Thursday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (queryScheduleEntity.qs_wk_Fri.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Fri.Value)
                                    {
                                        LoggingManager.Info("Friday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Saturday)
                            {
                                if (queryScheduleEntity.qs_wk_Sat.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Sat.Value)
                                    {
                                        LoggingManager.Info("Saturday Match");
                                        return true;
                                    }
                                }
                            }

                            if (DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
                            {
                                if (queryScheduleEntity.qs_wk_Sun.HasValue)
                                {
                                    if (queryScheduleEntity.qs_wk_Sun.Value)
                                    {
                                        LoggingManager.Info("Sunday Match");
                                        return true;
                                    }
                                }
                            }

                            // The week qualifies, but today's weekday is not one of the chosen
                            // days.
                            return false;
                        }

                        // The week does not fall on a multiple of the recurrence, so no weekday
                        // can run in it.
                        return false;
                    }
                }
            }

            // Reached when neither the daily flag nor the weekly flag is true, which includes
            // schedules that only set the monthly or yearly flags.
            LoggingManager.Info("Final");
            return false;
        }

        /// <summary>
        /// Says whether the schedule's end rule is used up; false means it may still run. The first
        /// check that applies decides. A set no-end flag gives false, an end date after today gives
        /// false, and no end settings at all give false. An occurrence limit is compared with the
        /// audit count, and anything else, such as an end date before today, gives true.
        /// ScheduleRunToday catches an end date equal to today before calling this.
        /// </summary>
        private static bool HasThisQueryFailedTheEndDate(QueryScheduleEntity queryScheduleEntity)
        {
            // This context is used only for the occurrence count below. The other cases decide
            // from the entity's own fields without touching the database.
            var velbeVoEntities = new velbeVoEntities();
            /*
             * case 1
             *      End-Timings => NoEndDateSpecified (true) 
             */
            //run always
            if (queryScheduleEntity.qs_NoEndDate.HasValue)
            {
                // A set no-end flag wins even when an end date is also stored.
                if (queryScheduleEntity.qs_NoEndDate.Value == true)
                {
                    LoggingManager.Info("queryScheduleEntity.qs_NoEndDate.HasValue && queryScheduleEntity.qs_NoEndDate.Value");
                    return false;
                }
            }

            /*
             * case 2
             *      End-Timings => EndDate (13/06/23)
             */
            //run till end date
            if (queryScheduleEntity.qs_EndDate.HasValue)
            {
                // The end date must be strictly after today. An end date of today or earlier falls
                // through to the checks below.
                if (queryScheduleEntity.qs_EndDate.Value > DateTime.Now.Date)
                {
                    LoggingManager.Info("queryScheduleEntity.qs_EndDate.HasValue && queryScheduleEntity.qs_EndDate.Value > DateTime.Now.Date");
                    return false;
                }
            }

            /*
             * case 3
             *      End-Timings => end after (5) occurrences
             */
            //run till occurances * recur no of days
            if (queryScheduleEntity.qs_NoEndDate == null && queryScheduleEntity.qs_EndDate == null)
            {
                // With neither a no-end flag nor an end date, the schedule is open-ended, even
                // when an occurrence limit is stored. This check comes before the occurrence
                // branch, so that limit is not read in this case.
                LoggingManager.Info("!queryScheduleEntity.qs_NoEndDate.HasValue && !queryScheduleEntity.qs_EndDate.HasValue");
                return false;
            }

            // The occurrence limit is read only when the no-end flag is explicitly false and no
            // end date exists. A false flag with a past end date drops to the final true.
            if (queryScheduleEntity.qs_NoEndDate == false)
            {
                if (!queryScheduleEntity.qs_EndDate.HasValue)
                {
                    if (queryScheduleEntity.qs_EndAfterOccurences != null)
                    {
                        // Counts every audit row for this schedule that is not a manual run.
                        // RunSchedule audits failed runs as well, so failures use up occurrences
                        // in the same way as successful runs.
                        var occurrencesCount = velbeVoEntities.QueryAudits
                            .Count(x => x.au_QueryScheduleId == queryScheduleEntity.qs_ID
                                        && x.au_ManualRun != true);
                        // With a limit of 5, four earlier runs give 4 < 5 and the schedule may run
                        // again. After the fifth run the count equals the limit and this returns
                        // true, so no further scheduled run happens. A limit of 0 returns true
                        // from the start.
                        if (occurrencesCount < Convert.ToInt32(queryScheduleEntity.qs_EndAfterOccurences))
                        {
                            LoggingManager.Info("occurrencesCount != 0 && occurrencesCount <= queryScheduleEntity.qs_EndAfterOccurences");
                            return false;
                        }
                        LoggingManager.Info("Occurrences count greater than specified");
                        return true;
                    }

                    // No end date and no occurrence limit under a false no-end flag is treated as
                    // open-ended.
                    LoggingManager.Info("!queryScheduleEntity.qs_NoEndDate.HasValue && !queryScheduleEntity.qs_EndDate.HasValue");
                    return false;
                }
            }
            LoggingManager.Info("returning HasThisQueryFailedTheEndDate");
            // Every other combination counts as ended, chiefly an end date that is already before
            // today.
            return true;
        }

        /// <summary>
        /// Parses a whole number from text and returns null instead of throwing. "7" gives 7, while
        /// null, empty text or "7 days" give null. "0" gives 0, which the daily check treats like a
        /// missing value.
        /// </summary>
        private int? ConvertToInt(string qsDaRecurNoOfDays)
        {
            if (int.TryParse(qsDaRecurNoOfDays, out int value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Returns every schedule as a detached QueryScheduleEntity. The projection is run by the
        /// database when ToList executes, so later code works on plain objects and this context is
        /// not used again.
        /// </summary>
        private List<QueryScheduleEntity> GetAllQueriesSchedule()
        {
            LoggingManager.Info("Entered into GetAllQueriesSchedule method");

            var velbeVoEntities = new velbeVoEntities();

            // The monthly and yearly fields are carried across here, even though ScheduleRunToday
            // reads only the start, end, daily and weekly fields.
            var queriesSchedule =
                velbeVoEntities.QueriesSchedules.Select(x => new QueryScheduleEntity
                {
                    qs_ID = x.qs_ID,
                    qs_ScheduleName = x.qs_ScheduleName,
                    qs_QueryId = x.qs_QueryId,
                    qs_QueryName = x.qs_QueryName,
                    qs_Email = x.qs_Email,
                    qs_TemplateId = x.qs_TemplateId,
                    qs_Template = x.qs_Template,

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
                    qs_yr_RecurNoOfMonths = x.qs_yr_RecurNoOfMonths,

                    qs_FileType = x.qs_FileType,
                    qs_UserCode = x.qs_UserCode
                }).ToList();
            LoggingManager.Info("All Queries Schedules Count:" + queriesSchedule.Count);
            LoggingManager.Info("Exited from GetAllQueriesSchedule method");

            return queriesSchedule;
        }

        /// <summary>
        /// Returns the latest recorded run time of the schedule, or null when it has never run.
        /// Manual runs are excluded, so a manual run today does not stop today's scheduled run.
        /// Failed scheduled runs are included, because RunSchedule audits them as well.
        /// </summary>
        private DateTime? GetLastRunDate(int queryScheduleId)
        {
            LoggingManager.Info("Entered into GetLastRunDate method");
            LoggingManager.Info("Schedule Id: " + queryScheduleId);

            var velbeVoEntities = new velbeVoEntities();

            // All matching rows are loaded before sorting, so the ordering below happens in memory
            // rather than in the database.
            var queryAudits = velbeVoEntities.QueryAudits.Where(x => x.au_QueryScheduleId == queryScheduleId
                    && x.au_ManualRun != true).ToList();

            if (queryAudits.Count != 0)
            {
                // Descending order puts the latest run first. Rows with a null run time sort last,
                // so such a row comes first only when every row lacks a time.
                var lastRunDateOrderedByDesc =
                    queryAudits.OrderByDescending(x => x.au_RunDateTime)
                        .FirstOrDefault();

                // The list is not empty here, so FirstOrDefault returns a row. This check only
                // matters when every row has a null run time, and in that case the method returns
                // null.
                if (lastRunDateOrderedByDesc != null && lastRunDateOrderedByDesc.au_RunDateTime != null)
                {
                    var lastRunDate = lastRunDateOrderedByDesc.au_RunDateTime.Value;
                    LoggingManager.Info("Last run date when count not equal to zero: " + lastRunDate);
                    return lastRunDate;
                }
            }

            return null;
        }


        /// <summary>
        /// Builds today's run moment from the schedule's start time. The date is written as a
        /// two-digit day, an abbreviated month name and a four-digit year, then a space and the
        /// stored time, and the whole text goes back through DateTime.TryParse. For a start time of
        /// 14:30 the result is today at 14:30. Both the formatting and the parsing use the current
        /// culture, so the parser can read the month name that was written.
        /// </summary>
        private DateTime? GetRunScheduleTime(QueryScheduleEntity schedule)
        {
            var runDateString = DateTime.Today.ToString("dd-MMM-yyyy") + " " + schedule.qs_StartTime;
            LoggingManager.Info("runDateString = " + runDateString);
            // Text that cannot be read as a date and time gives null, and Run then logs that it is
            // not yet time.
            if (DateTime.TryParse(runDateString, out DateTime shouldBeRunDateTime))
            {
                LoggingManager.Info("shouldBeRunDateTime = " + shouldBeRunDateTime);
                return shouldBeRunDateTime;
            }

            return null;
        }

        /// <summary>
        /// Runs one schedule from end to end. It finds the saved query and rebuilds its search
        /// filters, fetches the rows with the chosen columns, and fills the email template with an
        /// HTML table. It then writes one EmailSends row per recipient, plus an uploaded CSV
        /// attachment when the file type is CSV, and adds a QueryAudit row. An exception inside the
        /// main try is recorded as a failed run instead of being rethrown. The returned string is
        /// always null.
        /// </summary>
        private async Task<string> RunSchedule(string fromAddress, QueryScheduleEntity scheduleObject)
        {
            LoggingManager.Info("Entered into GetQueryDetails method");
            LoggingManager.Info("query name: " + scheduleObject.qs_QueryName);

            // One context serves the whole run: the saved query and column lookups, every
            // EmailSends and attachment row, and the audit row in both the success path and the
            // failure path.
            var db = new Dal.Models.velbeVoEntities();
            try
            {
                LoggingManager.Info("Entered into GetQueryDetails method");
                LoggingManager.Info("query name: " + scheduleObject.qs_QueryName);

                var searchText = "";
                var offset = 0;
                // PageSize is an app setting read as text. Convert.ToInt32 throws on non-numeric
                // text, which lands in the catch below and is audited as a failed run. With offset
                // 0 the page number is 0 / pageSize + 1 = 1, so the search asks for the first page
                // with PageSize enquiries per page.
                var pageSizeAppsSetting = ConfigurationManager.AppSettings["PageSize"];
                // Saved queries are matched by name: the schedule owner's own query with that name
                // first, else the first query with that name (one an admin scheduled for others).
                var userQueryData = db.UserQueries.FirstOrDefault(x => x.QueryName == scheduleObject.qs_QueryName && x.CreatedBy == scheduleObject.qs_UserCode)
                    ?? db.UserQueries.FirstOrDefault(x => x.QueryName == scheduleObject.qs_QueryName);
                // When no saved query matches, no email is written, but the success audit after
                // this block is still added. The schedule then counts as run for today and uses up
                // one occurrence.
                if (userQueryData != null)
                {
                    // Copies the saved filters into a search input. Country and city names are
                    // turned back into IDs through lookup services, and become 0 when the name is
                    // null. Budget category and dead reason codes pass through their services as
                    // text. Nullable status flags become false when null.
                    var enquirySearchInputEntity = new EnquirySearchInputEntity
                    {
                        SearchText = searchText,
                        QueryName = userQueryData.QueryName,
                        enCode = userQueryData.enCode,
                        usFullName = userQueryData.usFullName,
                        enEDSpecialInterest = userQueryData.enEDSpecialInterest,
                        enEDCountryCode = userQueryData.coName != null
                            ? Dal.Services.CountryService.GetCountryId(userQueryData.coName)
                            : 0,
                        enEDCityName = userQueryData.ciDescription,
                        enEDCityCode = userQueryData.ciDescription != null
                            ? Dal.Services.CityService.GetCityId(userQueryData.ciDescription)
                            : 0,
                        enEDBudgetCategoryCode = Dal.Services.BudgetCategoryService.GetBudgetCategoryCode(userQueryData.enEDBudgetCategoryCode.ToString()),
                        enECDeadReasonCode = Dal.Services.DeadReasonService.GetDeadReasonCode(userQueryData.enECDeadReasonCode.ToString()),
                        enClientName = userQueryData.enClientName,
                        enCDCompanyName = userQueryData.enCDCompanyName,
                        enFullName = userQueryData.enEDLeadPassengerName,
                        correctedCiDescription = userQueryData.correctedCiDescription,
                        enEDDateOfArrivalFrom = userQueryData.enEDDateOfArrivalFrom,
                        enEDDateOfArrivalTo = userQueryData.enEDDateOfArrivalTo,
                        enEDDepartureDateFrom = userQueryData.enEDDepartureDateFrom,
                        enEDDepartureDateTo = userQueryData.enEDDepartureDateTo,
                        enEDDateClosedFrom = userQueryData.enEDDateClosedFrom,
                        enEDDateClosedTo = userQueryData.enEDDateClosedTo,
                        enEDSourceCode = userQueryData.soDescription,
                        enEDNights = userQueryData.enEDNightsFrom,
                        enEDNightsTo = userQueryData.enEDNightsTo,
                        enCDClientGroupDescription = userQueryData.enCDClientGroup.ToString(),
                        enDepartureDate = userQueryData.enDepartureDate,
                        enNewStatus = userQueryData.enNewStatus == null ? false : userQueryData.enNewStatus.Value,
                        enActionedStatus = userQueryData.enActionedStatus == null
                            ? false
                            : userQueryData.enActionedStatus.Value,
                        enAssignedStatus = userQueryData.enAssignedStatus == null
                            ? false
                            : userQueryData.enAssignedStatus.Value,
                        enClosedStatus = userQueryData.enClosedStatus == null ? false : userQueryData.enClosedStatus.Value,
                        enPossibleDuplicatesStatus = userQueryData.enPossibleDuplicatesStatus == null
                            ? false
                            : userQueryData.enPossibleDuplicatesStatus.Value,
                        enActionRequiredStatus = userQueryData.enActionRequiredStatus == null
                            ? false
                            : userQueryData.enActionRequiredStatus.Value,
                        enEDDateAddedFrom = userQueryData.enEDDateAddedFrom,
                        enEDDateAddedTo = userQueryData.enEDDateAddedTo,
                        enManualStatus = userQueryData.enManualStatus,
                        enArrivalDays = userQueryData.enArrivalDays,
                        enArrivalValue = userQueryData.enArrivalValue,
                        enArrivalDate = userQueryData.enArrivalDate,
                        enDepartureDays = userQueryData.enDepartureDays,
                        enDepartureValue = userQueryData.enDepartureValue,
                        enClosedDateValue = userQueryData.enClosedDateValue,
                        enClosedDays = userQueryData.enClosedDays,
                        enClosedDate = userQueryData.enClosedDate,
                        enDateAddedDays = userQueryData.enDateAddedDays,
                        enDateAddedvalue = userQueryData.enDateAddedvalue,
                        enDateAddedDate = userQueryData.enDateAddedDate,
                        propertyName = userQueryData.propertyName,
                        privateNotes = userQueryData.privateNotes,
                        enEDBudgetAmountFrom = userQueryData.enEDBudgetAmountFrom,
                        enEDBudgetAmountTo = userQueryData.enEDBudgetAmountTo,
                        enEDBudgetValue = userQueryData.enEDBudgetValue,
                        enEDBudgetAmount = userQueryData.enEDBudgetAmount,
                        enEDSourceStatus = userQueryData.enEDSourceStatus,
                        enEDRMC = userQueryData.enEDRMC,
                        enEmployeeID = userQueryData.enEmployeeID,
                        enECAvailabilityReason = userQueryData.enECAvailabilityReason,
                        enECLowestOfferedRate = userQueryData.enECLowestOfferedRate,
                        enECHighestOfferedRate = userQueryData.enECHighestOfferedRate,
                        enECOfferedCurrency = userQueryData.enECOfferedCurrency,
                        UserQueryId = userQueryData.UserQueryId,
                        RequestingPageNumber = (offset / Convert.ToInt32(pageSizeAppsSetting) + 1),
                        EnquiriesPerPage = Convert.ToInt32(pageSizeAppsSetting)
                    };


                    // Loads the columns the user chose for this saved query. They become the
                    // report columns and the CSV header, in the order the database returns them.
                    var selectedColumnList = db.SelectedColumns.Where(y => y.UserQueryId == enquirySearchInputEntity.UserQueryId).Select(z =>
                        new SelectedColumns
                        {
                            ColumnSelected = z.ColumnSelected
                        }).ToList();

                    var selectedColumnListForAddedTime = new List<SelectedColumns>();

                    // Each chosen date column gets its matching time column: enEDDateAdded adds
                    // enEDAddedTime, enEDDateNextAction adds enEDNextActionTime,
                    // enEDDateLastAction adds enEDDateLastActionTime, and enECCloseDate adds
                    // enECCloseTime. They go into a separate list because the list being
                    // enumerated cannot be changed inside the foreach.
                    foreach (var viewModel in selectedColumnList)
                    {
                        if (viewModel.ColumnSelected == "enEDDateAdded")
                        {
                            var SelectedColumnslistForAddedTime = new SelectedColumns
                            {
                                ColumnSelected = "enEDAddedTime"
                            };
                            selectedColumnListForAddedTime.Add(SelectedColumnslistForAddedTime);
                        }

                        if (viewModel.ColumnSelected == "enEDDateNextAction")
                        {
                            var SelectedColumnslistForNextActionTime = new SelectedColumns
                            {
                                ColumnSelected = "enEDNextActionTime"
                            };
                            selectedColumnListForAddedTime.Add(SelectedColumnslistForNextActionTime);
                        }

                        if (viewModel.ColumnSelected == "enEDDateLastAction")
                        {
                            var SelectedColumnslistForLastActionTime = new SelectedColumns
                            {
                                ColumnSelected = "enEDDateLastActionTime"
                            };
                            selectedColumnListForAddedTime.Add(SelectedColumnslistForLastActionTime);
                        }
                        if (viewModel.ColumnSelected == "enECCloseDate")
                        {
                            var SelectedColumnslistForClosedTime = new SelectedColumns
                            {
                                ColumnSelected = "enECCloseTime"
                            };
                            selectedColumnListForAddedTime.Add(SelectedColumnslistForClosedTime);
                        }
                    }

                    // The time columns are appended after all the chosen columns, not placed
                    // beside their dates. Choosing enCode and enEDDateAdded gives enCode,
                    // enEDDateAdded, enEDAddedTime.
                    selectedColumnList.AddRange(selectedColumnListForAddedTime);

                    // Only a query with no chosen columns at all gets this full default list. The
                    // list already contains the time columns, which is why the companion step
                    // above has nothing to add in that case.
                    if (selectedColumnList.Count == 0)
                    {
                        selectedColumnList = new List<SelectedColumns>
                        {
                            new SelectedColumns
                            {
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

                    // Each row comes back as a dictionary keyed by column name, and ColumnHeaders
                    // follows the order of selectedColumnList. GetQueryResults returns null after
                    // logging when the search throws. GetMyTable then throws on that null, so the
                    // run ends in the catch below and is audited as failed.
                    var queryResult = GetQueryResults(enquirySearchInputEntity, scheduleObject.qs_UserCode, selectedColumnList);
                    // The HTML table is built once and reused as the body text for every
                    // recipient.
                    var htmlFormattedData = GetMyTable(queryResult);
                    LoggingManager.Info("htmlFormattedData: " + htmlFormattedData);
                    // The template is looked up by the schedule's stored template code. When none
                    // matches, templateWithData below stays null and every email row gets a null
                    // body.
                    var emailTemplateData = db.EmailTemplates
                        .FirstOrDefault(x => x.etCode == scheduleObject.qs_Template);

                    // The data goes wherever the template contains the ##Data## placeholder. A
                    // template without that placeholder is sent unchanged, without the table.
                    var templateWithData = emailTemplateData?.etTemplate.Replace("##Data##", htmlFormattedData);
                    // Bodies longer than 50000 characters are cut to their first 50000. A
                    // 60000-character body keeps characters 0 to 49999, and the rest of the table
                    // is dropped.
                    if (templateWithData != null && templateWithData.Length > 50000)
                    {
                        templateWithData = templateWithData.Substring(0, 50000);
                    }
                    // Recipients are stored as one comma-separated string. Spaces around each
                    // entry are trimmed, so two entries separated by a comma and a space give two
                    // clean recipients, each of which gets its own row below.
                    var emails = scheduleObject.qs_Email.Split(',').Select(sValue => sValue.Trim()).ToArray();

                    // The file type is compared exactly, so only the upper-case text CSV adds an
                    // attachment. Any other value, including null, sends the HTML table alone.
                    if (scheduleObject.qs_FileType == "CSV")
                    {
                        var blobService = new BlobService();
                        LoggingManager.Info("qs_FileType: " + scheduleObject.qs_FileType);
                        // Writes the rows to a CSV file in the temp folder named after the
                        // schedule, then reads the whole file into memory. The upload therefore
                        // does not depend on the file, and the file can be deleted afterwards.
                        var filePath = CreateDataTable(queryResult, scheduleObject.qs_ScheduleName);
                        var fileName = Path.GetFileName(filePath);
                        FileStream file = File.OpenRead(filePath ?? "");
                        MemoryStream ms = new MemoryStream();
                        file.CopyTo(ms);
                        file.Dispose();
                        // Turns a few percent-encoded sequences in the file name back into their
                        // characters before the upload, for example %20 into a space and %23 into
                        // #. Any other encoded sequence is left as it is.
                        fileName = fileName.Replace("%20", " ");
                        fileName = fileName.Replace("%25", "%");
                        fileName = fileName.Replace("%23", "#");
                        fileName = fileName.Replace("%5E", "^");
                        fileName = fileName.Replace("%7B", "{");
                        fileName = fileName.Replace("%7D", "}");
                        fileName = fileName.Replace("%5B", "[");
                        fileName = fileName.Replace("%5D", "]");
                        var attachmentUploadModel = new AttachementUploadModel
                        {
                            FileName = fileName,
                            MemoryBytes = ms
                        };
                        // The upload takes a list of files and returns one stored path per file.
                        // With a single file, the first entry is the path that every recipient's
                        // attachment row refers to.
                        var azureFilePath = await blobService.UploadReceivedAttachmentFromEmail(new List<AttachementUploadModel> { attachmentUploadModel }, 0);
                        var attachmentParam = azureFilePath[0];
                        // A failed delete of the temp file is only logged and the run goes on.
                        // ToCsv overwrites the file, so a later run with the same schedule name
                        // replaces it anyway.
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception ex)
                        {
                            LoggingManager.Info("File not deleted, due to: " + ex.Message);
                        }

                        foreach (var email in emails)
                        {
                            // Writes one EmailSends row per recipient, all with the same subject
                            // and body; seAttachments marks that an attachment row follows. This
                            // code only stores the rows and does no sending itself.
                            var emailSend = new EmailSend
                            {
                                seFrom = fromAddress,
                                seDisplayTo = email,
                                seTo = email,
                                seSubject = "[velbeVo report] " + scheduleObject.qs_ScheduleName,
                                seBody = templateWithData,
                                seDateSent = DateTime.Now,
                                seAttachments = "1",
                            };
                            // The row is saved before the attachment row is built, so that
                            // emailSend.ID holds the generated key the attachment row refers to.
                            db.EmailSends.Add(emailSend);
                            db.SaveChanges();
                            LoggingManager.Info("Inserted data into email send table");
                            // Both the full-path field and the file-name field get the uploaded
                            // path returned by the blob service.
                            var emailSendAttachment = new EmailSendAttachment
                            {
                                seID = emailSend.ID,
                                seAttachmentsFullPath = attachmentParam,
                                seAttachmentsFileName = attachmentParam
                            };
                            db.EmailSendAttachments.Add(emailSendAttachment);
                            db.SaveChanges();
                            LoggingManager.Info("Inserted data into email send attachments table");
                        }
                    }
                    else
                    {
                        // Without CSV, the same EmailSends rows are written, but with no
                        // attachment flag and no attachment rows.
                        foreach (var email in emails)
                        {
                            var emailSend = new EmailSend
                            {
                                seFrom = fromAddress,
                                seDisplayTo = email,
                                seTo = email,
                                seSubject = "[velbeVo report] " + scheduleObject.qs_ScheduleName,
                                seBody = templateWithData,
                                seDateSent = DateTime.Now,
                            };
                            db.EmailSends.Add(emailSend);
                            db.SaveChanges();
                            LoggingManager.Info("Inserted data into email send table");
                        }
                    }
                }

                // GetLastRunDate and the occurrence count read this audit row. au_ManualRun is
                // left unset, so the row always passes their "not a manual run" filter.
                var queryAudit = new QueryAudit
                {
                    au_RunDateTime = DateTime.Now,
                    au_QueryScheduleId = scheduleObject.qs_ID,
                    au_Log = "Query has been run successfully"
                };
                db.QueryAudits.Add(queryAudit);
                LoggingManager.Info("Inserted data into QueryAudit table");
                db.SaveChanges();
                LoggingManager.Info("Exited from GetQueryDetails method");
            }
            catch (Exception e)
            {
                // The failure is recorded as an audit row as well, so a failed schedule is not
                // retried later the same day and still uses up an occurrence. The inner try keeps
                // an error raised while saving that row inside this method; both exceptions are
                // only logged.
                try
                {
                    LoggingManager.Error("Entered into catch block");
                    var queryAudit = new QueryAudit
                    {
                        au_RunDateTime = DateTime.Now,
                        au_QueryScheduleId = scheduleObject.qs_ID,
                        au_Log = "Query running failed"
                    };
                    db.QueryAudits.Add(queryAudit);
                    db.SaveChanges();
                    LoggingManager.Error(e);
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                }
            }

            // Callers get no result text. The outcome shows only in the audit and email tables and
            // in the log.
            return null;
        }
        /// <summary>
        /// Copies the query rows into a DataTable of string columns named after ColumnHeaders,
        /// writes it to the temp folder with ToCsv, and returns the file path. For a schedule named
        /// Weekly Sales the file is Weekly Sales.csv inside Path.GetTempPath(). That path ends in a
        /// directory separator, so plain concatenation gives a valid file path.
        /// </summary>
        private string CreateDataTable(UserQueryResult userQueryResult, string scheduleName)
        {
            var dataTable = new DataTable();

            foreach (var columnHeader in userQueryResult.ColumnHeaders)
            {
                // Column order follows ColumnHeaders, which keeps the CSV columns in the same
                // order as the HTML table.
                dataTable.Columns.Add(columnHeader, typeof(string));
            }
            foreach (var enquiry in userQueryResult.EnquiryResults)
            {
                var newRow = dataTable.NewRow();
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    // Looks up the row's value by exact key. ColumnHeaders and the row keys both
                    // come from the same chosen column list, so each header has a matching key in
                    // every row.
                    newRow[dataColumn] = enquiry.Where(x => x.Key == dataColumn.ColumnName).Select(x => x.Value).FirstOrDefault();
                }
                dataTable.Rows.Add(newRow);
            }

            var strFilePath = Path.GetTempPath() + scheduleName + ".csv";

            ToCsv(dataTable, strFilePath);
            return strFilePath;

        }
        /// <summary>
        /// Writes the table as comma-separated text: a header line of column names, then one line
        /// per row. The file is created or overwritten, and column names are written as they are,
        /// without quoting.
        /// </summary>
        private static void ToCsv(DataTable dtDataTable, string strFilePath)
        {
            StreamWriter sw = new StreamWriter(strFilePath, false);
            //headers    
            for (int i = 0; i < dtDataTable.Columns.Count; i++)
            {
                // DataColumn.ToString gives the column name. A comma goes between fields only,
                // never after the last, so three columns a, b and c give the line a,b,c.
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
                    // A DBNull cell writes nothing, which leaves an empty field between its
                    // commas; a row of a, DBNull and c gives the line a,,c.
                    if (!Convert.IsDBNull(dr[i]))
                    {
                        string value = dr[i].ToString();
                        // A value containing a comma or a double quote is wrapped in double quotes
                        // so it stays one field, with each double quote inside it doubled.
                        if (value.Contains(',') || value.Contains('"'))
                        {
                            value = "\"" + value.Replace("\"", "\"\"") + "\"";
                            sw.Write(value);
                        }
                        else if (value.Contains("\n"))
                        {
                            // A value with a line break but no comma or quote turns each \n into a
                            // tab, so the row stays on one line. A value quoted by the branch
                            // above keeps its line breaks inside the quotes.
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
            sw.Close();
        }

        /// <summary>
        /// Runs the enquiry search and turns each hit into an EnquiryResultEntity, with codes
        /// resolved to names and dates made displayable. It then keeps only the chosen columns, in
        /// one ExpandoObject per row. ColumnHeaders is set to the chosen column names in list
        /// order. Any exception is logged and null is returned.
        /// </summary>
        private UserQueryResult GetQueryResults(EnquirySearchInputEntity enquirySearchInputEntity, int? userCode, List<SelectedColumns> selectedColumnList)
        {
            try
            {
                LoggingManager.Info("GetQueryResults Method in query schedule");

                var userQueryResult = new UserQueryResult();
                // The search input carries the saved filters, page number and page size built by
                // RunSchedule, so the hits here are at most that one page.
                var enquirySearchResultsEntity = new EnquirySearchService().SearchAndGetResults(enquirySearchInputEntity);

                var enquiryResultEntity = new List<EnquiryResultEntity>();

                foreach (var enquiry in enquirySearchResultsEntity.EnquirySearchResults)
                {
                    var enEntity = new EnquiryResultEntity
                    {
                        disHighlight = Common.Utilities.HighlightCssIfNextActionTimeHasCrossed(
                            Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEdDateNextAction),
                            Common.Utilities.ConvertToString(enquiry.EnEdTimeNextAction)),
                        enManualStatus = enquiry.EnEdManualStatus
                    };
                    enEntity.enCode = enquiry.EnCode.ToString();
                    // Only the first assigned user is resolved to a full name; when no user is
                    // assigned, an empty string is passed to the lookup.
                    enEntity.usFullName = UserService.GetUserFullName(
                        Common.Utilities.ConvertToString(enquiry.EnEdUserAssigned != null ? enquiry.EnEdUserAssigned.FirstOrDefault() : ""));
                    enEntity.enClientName = enquiry.EnCdClientName;
                    //Traveller
                    enEntity.enFullName = enquiry.EnPrimaryContactName;
                    // Codes are turned into names through the Dal lookup services, with one call
                    // per field for every row.
                    enEntity.coName = Dal.Services.CountryService.GetCountryName(enquiry.EnEdCountryCode);
                    enEntity.ciDescription = Dal.Services.CityService.GetCityName(enquiry.EnEdCityCode);
                    enEntity.correctedCiDescription = enquiry.EnEdCorrectedCity;
                    enEntity.bcDescription = Dal.Services.BudgetCategoryService.GetBudgetCategoryName(enquiry.EnEdBudgetCategoryCode);
                    enEntity.soDescription = Dal.Services.SourceService.GetSourceName(enquiry.EnEdSourceCode);
                    enEntity.drReason = Dal.Services.DeadReasonService.GetDeadReasonName(enquiry.EnEcDeadReasonCode);
                    // A close date equal to DateTime.MinValue means there is no close date, and it
                    // becomes null instead of a displayable date. The same rule applies to the
                    // close date-time and to the raw close date further down.
                    enEntity.disClosedDate = enquiry.EnEcCloseDate == DateTime.MinValue
                        ? null
                        : Common.Utilities.ConvertDisplayableDateTime(
                            Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEcCloseDate));
                    enEntity.disDateOfArrival =
                        Common.Utilities.ConvertDisplayableDateTime(Common.Utilities.ConvertToDaTimeFromDatabase(
                            enquiry.EnEdDateOfArrival));
                    enEntity.enEDNights = enquiry.EnEdNights.ToString();
                    enEntity.disProgressWord = Common.Utilities.ConvertToProgressWord(enquiry.EnProgress);
                    enEntity.enCDCompanyName = enquiry.EnCdCompanyName;
                    enEntity.disCheckedWord = Common.Utilities.ConvertToChecked(enquiry.EnChecked);
                    enEntity.disCheckedClass = Common.Utilities.ConvertToCheckedClass(enquiry.EnChecked);
                    enEntity.disProgressClass = Common.Utilities.ConvertToProgressClass(enquiry.EnProgress);
                    enEntity.enCDEmailAddress = enquiry.EnCdEmailAddress;
                    enEntity.enProgress = enquiry.EnProgress;
                    enEntity.enPrimaryContactName = enquiry.EnPrimaryContactName;
                    enEntity.enPrimarySalutation = enquiry.EnPrimarySalutation;
                    enEntity.enCDClientCode = enquiry.EnCdClientCode.ToString();
                    enEntity.clClientGroup = Dal.Services.ClientGroupService.GetClientGroupName(enquiry.ClClientGroup);
                    enEntity.enCDFaxNo = enquiry.EnCdFaxNo;
                    enEntity.enCDAddress1 = enquiry.EnCdAddress1;
                    enEntity.enCDPostCode = enquiry.EnCdPostCode;
                    enEntity.enCDJobTitle = enquiry.EnCdJobTitle;
                    enEntity.enCDTelephone1 = enquiry.EnCdTelephone1;
                    enEntity.enCDSkype = enquiry.EnCdSkype;
                    enEntity.enCDTimeZone = enquiry.EnCdTimeZone.ToString();
                    enEntity.enCDAddress2 = enquiry.EnCdAddress2;
                    enEntity.enCDAddress3 = enquiry.EnCdAddress3;
                    enEntity.enCDAddress4 = enquiry.EnCdAddress4;
                    enEntity.enCDAddress5 = enquiry.EnCdAddress5;
                    enEntity.enCDTASAccountOwner = enquiry.EnCdTasAccountOwner;
                    enEntity.enCDGroupContact = enquiry.EnCdGroupContact;
                    enEntity.enCDNotes = enquiry.EnCdNotes;
                    enEntity.enTRClientCode = enquiry.EnTrClientCode.ToString();
                    enEntity.enTRTitle = enquiry.EnTrTitle;
                    enEntity.enTRFirstName = enquiry.EnTrFirstName;
                    enEntity.enTRLastName = enquiry.EnTrLastName;
                    enEntity.enTRCompanyName = enquiry.EnTrCompanyName;
                    enEntity.enTRJobTitle = enquiry.EnTrJobTitle;
                    enEntity.enTRTelephone1 = enquiry.EnTrTelephone1;
                    enEntity.enTRSkype = enquiry.EnTrSkype;
                    enEntity.enTRTimeZone = enquiry.EnTrTimeZone.ToString();
                    enEntity.enTRCountryName = enquiry.EnTrCountryName;
                    enEntity.enTRFaxNo = enquiry.EnTrFaxNo;
                    enEntity.enTREmailAddress = enquiry.EnTrEmailAddress;
                    enEntity.enTRAddress1 = enquiry.EnTrAddress1;
                    enEntity.enTRAddress2 = enquiry.EnTrAddress2;
                    enEntity.enTRAddress3 = enquiry.EnTrAddress3;
                    enEntity.enTRAddress4 = enquiry.EnTrAddress4;
                    enEntity.enTRAddress5 = enquiry.EnTrAddress5;
                    enEntity.enTRTASAccountOwner = enquiry.EnTrTasAccountOwner;
                    enEntity.enTRNotes = enquiry.EnTrNotes;
                    enEntity.enEDChildrensAges = enquiry.EnEdChildrensAges;
                    enEntity.enEDDoubleBedroom = enquiry.EnEdDoubleBedroom.ToString();
                    enEntity.enEDTwinBedroom = enquiry.EnEdTwinBedroom.ToString();
                    enEntity.enEDSingleBedroom = enquiry.EnEdSingleBedroom.ToString();
                    enEntity.enEDExtraBeds = enquiry.EnEdExtraBeds.ToString();
                    enEntity.enEDSpecificApartment = enquiry.EnEdSpecificApartment;
                    enEntity.atDescription =
                        Dal.Services.ApartmentTypeService.GetApartmentType(enquiry.EnEdApartmentTypeCode);
                    enEntity.enEDMaxDistance = enquiry.EnEdMaxDistance;
                    enEntity.enEDDesiredLocationInfo = enquiry.EnEdDesiredLocationInfo;
                    enEntity.enEDTripType = enquiry.EnEdTripType;
                    enEntity.enEDSpecialInterest = enquiry.EnEdSpecialInterest;
                    enEntity.disChecked = Common.Utilities.ConvertToChecked(enquiry.EnChecked);
                    enEntity.enEDTimeOfArrival = enquiry.EnEdTimeOfArrival;
                    enEntity.enED1EmailAddress = enquiry.EnEd1EmailAddress;
                    enEntity.enED2EmailAddress = enquiry.EnEd2EmailAddress;
                    enEntity.enED1Relationship = enquiry.EnEd1Relationship;
                    enEntity.enED2Relationship = enquiry.EnEd2Relationship;
                    enEntity.enEDNoAdultPassengers = enquiry.EnEdNoAdultPassengers;
                    enEntity.enEDTimeNextAction = enquiry.EnEdTimeNextAction;
                    enEntity.enEDTimeAdded = enquiry.EnEdTimeAdded;
                    enEntity.disNextAction =
                        Common.Utilities.ConvertDisplayableDateTime(
                            Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEdDateNextAction));
                    enEntity.enEDOrderRef = enquiry.EnEdOrderRef;
                    enEntity.enED1PrimaryContact = enquiry.EnEd1PrimaryContact.ToString();
                    enEntity.enED1Title = enquiry.EnEd1Title;
                    enEntity.enED1FirstName = enquiry.EnEd1FirstName;
                    enEntity.enED1LastName = enquiry.EnEd1LastName;
                    enEntity.enED1Age = enquiry.EnEd1Age.ToString();
                    enEntity.enED2Title = enquiry.EnEd2Title;
                    enEntity.enED2FirstName = enquiry.EnEd2FirstName;
                    enEntity.enED2LastName = enquiry.EnEd2LastName;
                    enEntity.enED2Age = enquiry.EnEd2Age.ToString();
                    enEntity.enEDTotalPassengers = enquiry.EnEdTotalPassengers;
                    enEntity.enEDPreferredContact = enquiry.EnEdPreferredContact;
                    enEntity.enEDComments = enquiry.EnEdComments;
                    enEntity.enEDNoChildren = enquiry.EnEdNoChildren;
                    // The raw first assigned user is kept as well, or an empty string when no user
                    // is assigned.
                    enEntity.enEDUserAssigned = enquiry.EnEdUserAssigned != null ? enquiry.EnEdUserAssigned.FirstOrDefault() : "";
                    enEntity.enCDClientGroupName = enquiry.EnCdGroupName;
                    enEntity.enTRClientGroupName = enquiry.EnTrGroupName;
                    enEntity.disDepartureDate =
                        Common.Utilities.ConvertDisplayableDateTime(
                            Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEdDepartureDate));
                    enEntity.disDateAdded = Common.Utilities.ConvertDisplayableDateTime(
                        Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEdDateAdded));
                    enEntity.enCDCountryName = Dal.Services.CountryService.GetCountryName(enquiry.EnCdCountryCode);
                    enEntity.disDateLastAction =
                        Common.Utilities.ConvertDisplayableDateTime(
                            Common.Utilities.ConvertToDaTimeFromDatabase(enquiry.EnEdDateLastActioned));
                    enEntity.enECFiveStarRef = enquiry.EnEcFiveStarRef;
                    enEntity.enDuplicates = enquiry.EnDuplicates;
                    enEntity.enEDBudgetInGBP = enquiry.EnEdBudgetInGbp;
                    enEntity.enTRMiddleName = enquiry.EnTrMiddleName;
                    enEntity.enEDDesiredLocation = enquiry.EnEdDesiredLocation;
                    enEntity.enTRPostCode = enquiry.EnTrPostCode;
                    enEntity.enEDLeadPassengerName = enquiry.EnEdLeadPassengerName;
                    enEntity.enEDDateAdded = enquiry.EnEdDateAdded;
                    enEntity.EnEcDateAddedDateTime = enquiry.EnEcDateAddedDateTime.ToString();
                    // The added date-time is always stored as a string. The close date-time
                    // becomes null when it equals DateTime.MinValue, and the enECCloseTime column
                    // checks for exactly that.
                    enEntity.EnEcCloseDateTime = enquiry.EnEcCloseDateTime == DateTime.MinValue
                        ? null
                        : enquiry.EnEcCloseDateTime.ToString();
                    enEntity.enEDUTCDateAdded = enquiry.EnEdUtcDateAdded;
                    enEntity.enECCloseDate = enquiry.EnEcCloseDate == DateTime.MinValue ? null : enquiry.EnEcCloseDate;
                    enEntity.enECCloseDateUTC = enquiry.EnEcCloseDateUtc;
                    enEntity.enECOfferedCurrency =
                        Dal.Services.BudgetCategoryService.GetCurrencyName(enquiry.EnEcOfferedCurrency);
                    enEntity.enECLowestOfferedRate = enquiry.EnEcLowestOfferedRate;
                    enEntity.enECHighestOfferedRate = enquiry.EnEcHighestOfferedRate;
                    enEntity.enEDDateNextAction = enquiry.EnEdDateNextAction;
                    enEntity.enEDDateLastAction = enquiry.EnEdDateLastActioned;
                    enEntity.enEDUTCNextActioned = enquiry.EnEdUtcNextActioned;
                    enEntity.enEDUTCLastActioned = enquiry.EnEdUtcLastActioned;
                    enEntity.enEDState = enquiry.enEDState;
                    enEntity.enEDRMC = enquiry.enEDRMC;
                    enEntity.enEmployeeID = enquiry.enEdEmployeeId;
                    enquiryResultEntity.Add(enEntity);
                }

                // Each row becomes an ExpandoObject, used as a string-to-object dictionary so that
                // the later steps can read values by column name.
                var allEnquiryResults = new List<ExpandoObject>();

                foreach (var enquiry in enquiryResultEntity)
                {
                    dynamic expando = new ExpandoObject();

                    // disHighlight goes into every row dictionary but not into ColumnHeaders, so
                    // the HTML and CSV output, which walk the headers, never show it.
                    AddProperty(expando, "disHighlight", enquiry.disHighlight);
                    foreach (var columnSelected in selectedColumnList.Select(x => x.ColumnSelected).ToList())
                    {
                        // Each chosen column's value comes from GetValueOfColumn, which returns
                        // "not found" for a name it does not know.
                        AddProperty(expando, columnSelected, GetValueOfColumn(enquiry, columnSelected));

                        // Some chosen columns add display companions: disCheckedClass,
                        // disDateOfArrival, disProgressClass and disProgressWord. These reach the
                        // output only when they are chosen columns themselves, since the output
                        // follows ColumnHeaders. If a companion is also chosen, AddProperty
                        // overwrites it instead of failing.
                        if (columnSelected == "disChecked")
                        {
                            AddProperty(expando, "disCheckedClass", enquiry.disCheckedClass);
                        }

                        if (columnSelected == "enEDDateOfArrival")
                        {
                            AddProperty(expando, "disDateOfArrival", enquiry.disDateOfArrival);
                        }

                        if (columnSelected == "enProgress")
                        {
                            AddProperty(expando, "disProgressClass", enquiry.disProgressClass);
                            AddProperty(expando, "disProgressWord", enquiry.disProgressWord);
                        }
                    }

                    allEnquiryResults.Add(expando);
                }

                // The headers are the chosen column names in list order. GetMyTable and
                // CreateDataTable both walk this list to lay out their columns.
                userQueryResult.ColumnHeaders = new List<string>();
                foreach (var columnSelected in selectedColumnList)
                {
                    userQueryResult.ColumnHeaders.Add(columnSelected.ColumnSelected);
                }

                userQueryResult.EnquiryResults = allEnquiryResults;

                return userQueryResult;
            }
            catch (Exception e)
            {
                // The error is only logged, and the null result goes back to RunSchedule.
                LoggingManager.Error(e);
            }

            return null;
        }


        /// <summary>
        /// Looks up a source code by its description, ignoring letter case by upper-casing both
        /// sides. Blank or whitespace input returns null without a query, and a description with no
        /// match also returns null through the null-conditional access.
        /// </summary>
        private int? GetSourceId(string enEdSourceCode)
        {
            if (string.IsNullOrWhiteSpace(enEdSourceCode))
            {
                return null;
            }

            var velbeVoEntities = new velbeVoEntities();
            return velbeVoEntities.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == enEdSourceCode.ToUpper())
                ?.soCode;
        }

        /// <summary>
        /// Maps a report column name to the value shown for it. Most names return the property of
        /// the same name, but several return a resolved or display value instead. Code columns
        /// return names, date columns return formatted dates, and time columns join a formatted
        /// time with the stored UTC value. Unknown names return "not found", and an exception while
        /// formatting is logged and also gives "not found", so the cell shows that text and the run
        /// carries on.
        /// </summary>
        private object GetValueOfColumn(EnquiryResultEntity enquiry, string columnName)
        {
            try
            {
                LoggingManager.Info("GetValueOfColumn method");

                // This value is returned only when no case matches the column name.
                var returnValue = "not found";
                switch (columnName)
                {
                    case "enCode":
                        {
                            return enquiry.enCode;
                        }
                    case "usFullName":
                        {
                            return enquiry.usFullName;
                        }
                    case "enFullName":
                        {
                            return enquiry.enFullName;
                        }
                    // The company name column takes its value from the contact company field.
                    case "clCompanyName":
                        {
                            return enquiry.enCDCompanyName;
                        }
                    case "enClientName":
                        {
                            return enquiry.enClientName;
                        }
                    case "coName":
                        {
                            return enquiry.coName;
                        }
                    case "ciDescription":
                        {
                            return enquiry.ciDescription;
                        }
                    case "correctedCiDescription":
                        {
                            return enquiry.correctedCiDescription;
                        }
                    case "enEDSpecialInterest":
                        {
                            return enquiry.enEDSpecialInterest;
                        }
                    case "enEDCountryCode":
                        {
                            return enquiry.enCDCountryName;
                        }
                    // The city code column shows the looked-up city name rather than the code.
                    case "enEDCityCode":
                        {
                            return enquiry.ciDescription;
                        }
                    case "enCDClientCode":
                        {
                            return enquiry.enCDClientCode;
                        }
                    case "clClientGroup":
                        {
                            return enquiry.clClientGroup;
                        }
                    case "enEDBudgetCategoryCode":
                        {
                            return enquiry.bcDescription;
                        }
                    case "enEDSourceCode":
                        {
                            return enquiry.soDescription;
                        }
                    case "enECDeadReasonCode":
                        {
                            return enquiry.drReason;
                        }
                    case "disDateOfArrival":
                        {
                            return enquiry.disDateOfArrival;
                        }
                    // isoDateArrival shows the same display date as the disDateOfArrival and
                    // enEDDateOfArrival columns.
                    case "isoDateArrival":
                        {
                            return enquiry.disDateOfArrival;
                        }
                    case "enEDNights":
                        {
                            return enquiry.enEDNights;
                        }
                    case "enProgress":
                        {
                            return enquiry.enProgress;
                        }
                    case "disProgressClass":
                        {
                            return enquiry.disProgressClass;
                        }
                    case "disProgressWord":
                        {
                            return enquiry.disProgressWord;
                        }
                    case "disChecked":
                        {
                            return enquiry.disChecked;
                        }
                    case "disCheckedClass":
                        {
                            return enquiry.disCheckedClass;
                        }
                    case "enEDUserAssigned":
                        {
                            return enquiry.enEDUserAssigned;
                        }
                    case "enEDDateAdded":
                        {
                            return Common.Utilities.ConvertDateTime(enquiry.enEDDateAdded);
                        }
                    // The added time is parsed back from its stored string, formatted as a time,
                    // and followed by a space and the UTC value. A string that does not parse
                    // throws here, and the cell becomes "not found".
                    case "enEDAddedTime":
                        {
                            return Common.Utilities.ConvertDateTimeToTime(Convert.ToDateTime(enquiry.EnEcDateAddedDateTime)) + " " + enquiry.enEDUTCDateAdded;
                        }
                    case "enEDDateOfArrival":
                        {
                            return enquiry.disDateOfArrival;
                        }
                    case "enEDTimeNextAction":
                        {
                            return enquiry.enEDTimeNextAction;
                        }
                    case "disDepartureDate":
                        {
                            return enquiry.disDepartureDate;
                        }
                    case "enCDCompanyName":
                        {
                            return enquiry.enCDCompanyName;
                        }
                    case "soDescription":
                        {
                            return enquiry.soDescription;
                        }
                    case "enCDClientGroupName":
                        {
                            return enquiry.enCDClientGroupName;
                        }
                    case "bcDescription":
                        {
                            return enquiry.bcDescription;
                        }
                    case "drReason":
                        {
                            return enquiry.drReason;
                        }
                    case "enECCloseDate":
                        {
                            return Common.Utilities.ConvertDateTime(enquiry.enECCloseDate);
                        }
                    // Unlike the added time, an empty close date-time string gives null instead of
                    // going through the parse. Close dates equal to DateTime.MinValue were already
                    // turned into null in GetQueryResults, so an enquiry without a close date
                    // shows an empty cell.
                    case "enECCloseTime":
                        {
                            return !string.IsNullOrEmpty(enquiry.EnEcCloseDateTime) ? Common.Utilities.ConvertDateTimeToTime(Convert.ToDateTime(enquiry.EnEcCloseDateTime)) + " " + enquiry.enECCloseDateUTC : null;
                        }
                    case "enEDLeadPassengerName":
                        {
                            return enquiry.enEDLeadPassengerName;
                        }
                    case "disDateAdded":
                        {
                            return enquiry.disDateAdded;
                        }
                    case "disClosedDate":
                        {
                            return enquiry.disClosedDate;
                        }
                    case "disDateLastAction":
                        {
                            return enquiry.disDateLastAction;
                        }
                    case "disNextAction":
                        {
                            return enquiry.disNextAction;
                        }
                    case "enPrimaryContactName":
                        {
                            return enquiry.enPrimaryContactName;
                        }
                    case "enPrimarySalutation":
                        {
                            return enquiry.enPrimarySalutation;
                        }
                    case "enCDJobTitle":
                        {
                            return enquiry.enCDJobTitle;
                        }
                    case "enCDTelephone1":
                        {
                            return enquiry.enCDTelephone1;
                        }
                    case "enCDSkype":
                        {
                            return enquiry.enCDSkype;
                        }
                    case "enCDCountryName":
                        {
                            return enquiry.enCDCountryName;
                        }
                    case "enCDTimeZone":
                        {
                            return enquiry.enCDTimeZone;
                        }
                    case "enCDFaxNo":
                        {
                            return enquiry.enCDFaxNo;
                        }
                    case "enCDEmailAddress":
                        {
                            return enquiry.enCDEmailAddress;
                        }
                    case "enCDAddress1":
                        {
                            return enquiry.enCDAddress1;
                        }
                    case "enCDAddress2":
                        {
                            return enquiry.enCDAddress2;
                        }
                    case "enCDAddress3":
                        {
                            return enquiry.enCDAddress3;
                        }
                    case "enCDAddress4":
                        {
                            return enquiry.enCDAddress4;
                        }
                    case "enCDAddress5":
                        {
                            return enquiry.enCDAddress5;
                        }
                    case "enEDState":
                        {
                            return enquiry.enEDState;
                        }
                    case "enEDRMC":
                        {
                            return enquiry.enEDRMC;
                        }
                    case "enCDPostCode":
                        {
                            return enquiry.enCDPostCode;
                        }
                    case "enCDTASAccountOwner":
                        {
                            return enquiry.enCDTASAccountOwner;
                        }
                    case "enCDGroupContact":
                        {
                            return enquiry.enCDGroupContact;
                        }
                    case "enCDNotes":
                        {
                            return enquiry.enCDNotes;
                        }
                    case "enTRClientGroupName":
                        {
                            return enquiry.enTRClientGroupName;
                        }
                    case "enTRTitle":
                        {
                            return enquiry.enTRTitle;
                        }
                    case "enTRFirstName":
                        {
                            return enquiry.enTRFirstName;
                        }
                    case "enTRMiddleName":
                        {
                            return enquiry.enTRMiddleName;
                        }
                    case "enTRLastName":
                        {
                            return enquiry.enTRLastName;
                        }
                    case "enTRCompanyName":
                        {
                            return enquiry.enTRCompanyName;
                        }
                    case "enTRJobTitle":
                        {
                            return enquiry.enTRJobTitle;
                        }
                    case "enTRTelephone1":
                        {
                            return enquiry.enTRTelephone1;
                        }
                    case "enTRSkype":
                        {
                            return enquiry.enTRSkype;
                        }
                    case "enTRTimeZone":
                        {
                            return enquiry.enTRTimeZone;
                        }
                    case "enTRCountryName":
                        {
                            return enquiry.enTRCountryName;
                        }
                    case "enTRFaxNo":
                        {
                            return enquiry.enTRFaxNo;
                        }
                    case "enTREmailAddress":
                        {
                            return enquiry.enTREmailAddress;
                        }
                    case "enTRAddress1":
                        {
                            return enquiry.enTRAddress1;
                        }
                    case "enTRAddress2":
                        {
                            return enquiry.enTRAddress2;
                        }
                    case "enTRAddress3":
                        {
                            return enquiry.enTRAddress3;
                        }
                    case "enTRAddress4":
                        {
                            return enquiry.enTRAddress4;
                        }
                    case "enTRAddress5":
                        {
                            return enquiry.enTRAddress5;
                        }
                    case "enTRPostCode":
                        {
                            return enquiry.enTRPostCode;
                        }
                    case "enTRTASAccountOwner":
                        {
                            return enquiry.enTRTASAccountOwner;
                        }
                    case "enTRNotes":
                        {
                            return enquiry.enTRNotes;
                        }
                    case "enEDTimeAdded":
                        {
                            return enquiry.enEDTimeAdded;
                        }
                    case "enEDSpecificApartment":
                        {
                            return enquiry.enEDSpecificApartment;
                        }
                    case "enEDMaxDistance":
                        {
                            return enquiry.enEDMaxDistance;
                        }
                    case "enEDDesiredLocation":
                        {
                            return enquiry.enEDDesiredLocation;
                        }
                    case "enEDDesiredLocationInfo":
                        {
                            return enquiry.enEDDesiredLocationInfo;
                        }
                    case "enEDOrderRef":
                        {
                            return enquiry.enEDOrderRef;
                        }
                    case "enEDTripType":
                        {
                            return enquiry.enEDTripType;
                        }
                    case "atDescription":
                        {
                            return enquiry.atDescription;
                        }
                    case "enEDTimeOfArrival":
                        {
                            return enquiry.enEDTimeOfArrival;
                        }
                    case "enED1PrimaryContact":
                        {
                            return enquiry.enED1PrimaryContact;
                        }
                    case "enED1Title":
                        {
                            return enquiry.enED1Title;
                        }
                    case "enED1FirstName":
                        {
                            return enquiry.enED1FirstName;
                        }
                    case "enED1LastName":
                        {
                            return enquiry.enED1LastName;
                        }
                    case "enED1Age":
                        {
                            return enquiry.enED1Age;
                        }
                    case "enED1EmailAddress":
                        {
                            return enquiry.enED1EmailAddress;
                        }
                    case "enED1Relationship":
                        {
                            return enquiry.enED1Relationship;
                        }
                    case "enED2Title":
                        {
                            return enquiry.enED2Title;
                        }
                    case "enED2FirstName":
                        {
                            return enquiry.enED2FirstName;
                        }
                    case "enED2LastName":
                        {
                            return enquiry.enED2LastName;
                        }
                    case "enED2Age":
                        {
                            return enquiry.enED2Age;
                        }
                    case "enED2EmailAddress":
                        {
                            return enquiry.enED2EmailAddress;
                        }
                    case "enED2Relationship":
                        {
                            return enquiry.enED2Relationship;
                        }
                    case "enEDTotalPassengers":
                        {
                            return enquiry.enEDTotalPassengers;
                        }
                    case "enEDPreferredContact":
                        {
                            return enquiry.enEDPreferredContact;
                        }
                    case "enEDComments":
                        {
                            return enquiry.enEDComments;
                        }
                    case "enEDNoAdultPassengers":
                        {
                            return enquiry.enEDNoAdultPassengers;
                        }
                    case "enEDNoChildren":
                        {
                            return enquiry.enEDNoChildren;
                        }
                    case "enEDChildrensAges":
                        {
                            return enquiry.enEDChildrensAges;
                        }
                    case "enEDDoubleBedroom":
                        {
                            return enquiry.enEDDoubleBedroom;
                        }
                    case "enEDTwinBedroom":
                        {
                            return enquiry.enEDTwinBedroom;
                        }
                    case "enEDSingleBedroom":
                        {
                            return enquiry.enEDSingleBedroom;
                        }
                    case "enEDExtraBeds":
                        {
                            return enquiry.enEDExtraBeds;
                        }
                    case "enEDDateNextAction":
                        {
                            return Common.Utilities.ConvertDateTime(enquiry.enEDDateNextAction);
                        }
                    // The next-action and last-action times are built from the same date fields as
                    // their date columns, each followed by a space and its UTC value.
                    case "enEDNextActionTime":
                        {
                            return Common.Utilities.ConvertDateTimeToTime(enquiry.enEDDateNextAction) + " " + enquiry.enEDUTCNextActioned;
                        }
                    case "enEDDateLastAction":
                        {
                            return Common.Utilities.ConvertDateTime(enquiry.enEDDateLastAction);
                        }
                    case "enEDDateLastActionTime":
                        {
                            return Common.Utilities.ConvertDateTimeToTime(enquiry.enEDDateLastAction) + " " + enquiry.enEDUTCLastActioned;
                        }
                    case "enEDDepartureDate":
                        {
                            return enquiry.disDepartureDate;
                        }
                    case "enECFiveStarRef":
                        {
                            return enquiry.enECFiveStarRef;
                        }
                    case "enEDBudgetInGBP":
                        {
                            return enquiry.enEDBudgetInGBP;
                        }
                    case "enEmployeeID":
                        {
                            return enquiry.enEmployeeID;
                        }
                    case "enECOfferedCurrency":
                        {
                            return enquiry.enECOfferedCurrency;
                        }
                    case "enECLowestOfferedRate":
                        {
                            return enquiry.enECLowestOfferedRate;
                        }
                    case "enECHighestOfferedRate":
                        {
                            return enquiry.enECHighestOfferedRate;
                        }
                }
                return returnValue;
            }
            catch (Exception e)
            {
                LoggingManager.Error(e);
            }

            return "not found";
        }


        /// <summary>
        /// Sets a named value on an ExpandoObject through its IDictionary view. Adding a name that
        /// already exists would throw, so an existing name is overwritten instead and the last
        /// value written wins.
        /// </summary>
        private static void AddProperty(ExpandoObject expando, string propertyName, object propertyValue)
        {
            // ExpandoObject supports IDictionary so we can extend it like this    
            var expandoDict = expando as IDictionary<string, object>;
            if (expandoDict.ContainsKey(propertyName))
            {
                expandoDict[propertyName] = propertyValue;
            }
            else
            {
                expandoDict.Add(propertyName, propertyValue);
            }
        }


        /// <summary>
        /// Renders the rows as a bare HTML table: one header cell for each entry of ColumnHeaders,
        /// and one row per result with its cells in header order. Every header and value is
        /// HTML-encoded, so text such as &lt;b&gt; shows literally instead of acting as markup.
        /// </summary>
        private static string GetMyTable(UserQueryResult userQueryResult)
        {
            var sb = new StringBuilder();


            sb.Append("<TABLE>\n");
            sb.Append("<THead>\n");
            foreach (var columnHeader in userQueryResult.ColumnHeaders)
            {
                sb.Append("<TH>\n");
                sb.Append(WebUtility.HtmlEncode(columnHeader));
                sb.Append("</TH>\n");

            }
            sb.Append("</THead>\n");
            foreach (var enquiry in userQueryResult.EnquiryResults)
            {
                sb.Append("<TR>\n");
                foreach (var columnHeader in userQueryResult.ColumnHeaders)
                {
                    sb.Append("<TD>");
                    // Reads the value by exact key from the row's dictionary; a missing key or a
                    // null value gives null.
                    var value = enquiry.Where(x => x.Key == columnHeader).Select(x => x.Value).FirstOrDefault();
                    // HtmlEncode returns null for null input, and appending a null string adds
                    // nothing, so such a cell becomes an empty TD.
                    sb.Append(WebUtility.HtmlEncode(value?.ToString()));
                    sb.Append("</TD>");
                }
                sb.Append("</TR>\n");
            }
            sb.Append("</TABLE>");

            return sb.ToString();
        }
    }
}
