using System;

namespace velbeVo.Entities
{
    /// <summary>
    /// A query schedule as the scheduler and the schedule screens read it: the QueriesSchedule
    /// columns, plus the user name and the split start and end date parts the screens post.
    /// </summary>
    public class QueryScheduleEntity
    {
        public int qs_ID { get; set; }
        public string qs_ScheduleName { get; set; }
        public DateTime? qs_createdDateTime { get; set; }
        public string qs_QueryId { get; set; }
        public string qs_QueryName { get; set; }
        public string qs_Email { get; set; }
        public string qs_TemplateId { get; set; }
        public string qs_Template { get; set; }
        public string qs_StartTime { get; set; }
        public DateTime? qs_StartDate { get; set; }
        public DateTime? qs_EndDate { get; set; }
        public string qs_EndAfterOccurences { get; set; }
        /// <summary>
        /// These flags are nullable, so a null column reads as null rather than false. Test them
        /// with == true rather than a cast, which throws on null.
        /// </summary>
        public bool? qs_NoEndDate { get; set; }
        public bool? qs_Daily { get; set; }
        public bool? qs_Weekly { get; set; }
        public bool? qs_Monthly { get; set; }
        public bool? qs_Yearly { get; set; }
        public string qs_rangeOfRecurrenceText { get; set; }
        public string qs_dailyText { get; set; }
        /// <summary>
        /// Repeat counts and the month, week and date choices are kept as strings, so they must be
        /// parsed before any arithmetic.
        /// </summary>
        public string qs_da_RecurNoOfDays { get; set; }
        public bool? qs_da_EveryWeekDay { get; set; }
        public string qs_weeklyText { get; set; }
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
        /// The user's usCode; qs_UserCode holds that user's usID. The split date parts are 0 when
        /// not posted.
        /// </summary>
        public string qs_User { get; set; }
        public int qs_StartMonth { get; set; }
        public int qs_StartDay { get; set; }
        public int qs_StartYear { get; set; }
        public int qs_EndMonth { get; set; }
        public int qs_EndDay { get; set; }
        public int qs_EndYear { get; set; }

        public override string ToString()
        {
            // For qs_ID 7, schedule name Nightly and query name Sales, this gives "Schedule 7
            // 'Nightly' of query 'Sales'". A null name prints as an empty pair of quotes.
            return "Schedule " + qs_ID + " '" + qs_ScheduleName + "' of query '" + qs_QueryName + "'";
        }
    }
}
