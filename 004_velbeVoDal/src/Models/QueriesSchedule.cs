/*
 * Holds a scheduled query run: which query and template, who receives it, the file type, the start
 * and end range and the recurrence pattern. Each recurrence mode has its own nullable flag and
 * fields, and nearly all counts are stored as strings. Past runs are kept in QueryAudits, and each
 * QueryAudit points back to its schedule through its QueriesSchedule member.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class QueriesSchedule
    {

        /// <summary>
        /// Creates the audit collection up front, so code can add to QueryAudits on a new schedule
        /// without a null check.
        /// </summary>
        public QueriesSchedule()
        {
            QueryAudits = new HashSet<QueryAudit>();
        }
        public int qs_ID { get; set; }
        public string qs_ScheduleName { get; set; }
        public DateTime? qs_createdDateTime { get; set; }
        public string qs_QueryId { get; set; }
        public string qs_QueryName { get; set; }
        public string qs_Email { get; set; }
        public string qs_TemplateId { get; set; }
        public string qs_Template { get; set; }
        /// <summary>
        /// The start time is a string, apart from qs_StartDate, so any code that works out the next
        /// run must parse it and join the two.
        /// </summary>
        public string qs_StartTime { get; set; }
        public DateTime? qs_StartDate { get; set; }
        public DateTime? qs_EndDate { get; set; }
        /// <summary>
        /// A string, not an int, so a count such as 10 must be parsed before use; it stands next to
        /// qs_EndDate and qs_NoEndDate as another way to end the range.
        /// </summary>
        public string qs_EndAfterOccurences { get; set; }
        public bool? qs_NoEndDate { get; set; }
        /// <summary>
        /// The four mode flags are separate nullable bools, and nothing here stops more than one
        /// from being true, or all from being null.
        /// </summary>
        public bool? qs_Daily { get; set; }
        public bool? qs_Weekly { get; set; }
        public bool? qs_Monthly { get; set; }
        public bool? qs_Yearly { get; set; }
        public string qs_rangeOfRecurrenceText { get; set; }
        public string qs_dailyText { get; set; }
        public string qs_da_RecurNoOfDays { get; set; }
        public bool? qs_da_EveryWeekDay { get; set; }
        public string qs_weeklyText { get; set; }
        /// <summary>
        /// One nullable flag for each weekday; a weekly rule on Monday and Friday sets qs_wk_Mon
        /// and qs_wk_Fri to true and leaves the others false or null.
        /// </summary>
        public bool? qs_wk_Mon { get; set; }
        public bool? qs_wk_Tue { get; set; }
        public bool? qs_wk_Wed { get; set; }
        public bool? qs_wk_Thu { get; set; }
        public bool? qs_wk_Fri { get; set; }
        public bool? qs_wk_Sat { get; set; }
        public bool? qs_wk_Sun { get; set; }
        public string qs_wk_RecurNoOfWeeks { get; set; }
        public string qs_monthlyText { get; set; }
        public string qs_mt_Date { get; set; }
        public string qs_mt_RecurNoOfMonths { get; set; }
        public string qs_mt_RecurWeeks { get; set; }
        public string qs_mt_RecurWeekdays { get; set; }
        public string qs_mt_RecurMonths { get; set; }
        public string qs_YearlyText { get; set; }
        public string qs_yr_RecurNoOfYears { get; set; }
        public string qs_yr_RecurMonth { get; set; }
        public string qs_yr_RecurDate { get; set; }
        public string qs_yr_RecurWeeks { get; set; }
        public string qs_yr_RecurWeekDays { get; set; }
        public string qs_yr_RecurNoOfMonths { get; set; }
        public string qs_FileType { get; set; }
        public int? qs_UserCode { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can load it lazily through a proxy; it is never null after
        /// the constructor runs.
        /// </summary>
        public virtual ICollection<QueryAudit> QueryAudits { get; set; }

        public string qs_User { get; set; }
        /// <summary>
        /// These six ints cannot be null, so they read as 0 when unset; they are kept apart from
        /// qs_StartDate and qs_EndDate.
        /// </summary>
        public int qs_StartMonth { get; set; }
        public int qs_StartDay { get; set; }
        public int qs_StartYear { get; set; }
        public int qs_EndMonth { get; set; }
        public int qs_EndDay { get; set; }
        public int qs_EndYear { get; set; }

    }
}
