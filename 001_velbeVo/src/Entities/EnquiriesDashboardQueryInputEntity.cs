/*
 * Flat data holder for the enquiries dashboard. It mixes filter criteria, saved-query details and
 * per-enquiry display values, and has no logic of its own. Dates and amounts are strings, usually
 * in From and To pairs, so any parsing or range check happens wherever they are used.
 */
using velbeVo.Common;
using System;

namespace velbeVo.Entities
{
    public class EnquiriesDashboardQueryInputEntity
    {
        public string enEDSourceCode { get; set; }
        /// <summary>
        /// Nullable, so null can mean "don't filter on source status", which differs from false.
        /// </summary>
        public bool? enEDSourceStatus { get; set; }
        public int enCode { get; set; }
        public string usFullName { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string coName { get; set; }
        public string ciDescription { get; set; }
        public string correctedCiDescription { get; set; }
        public int? enEDNights { get; set; }
        /// <summary>
        /// These status flags are plain bools, so an unset flag reads false and cannot be told
        /// apart from an explicit false.
        /// </summary>
        public bool enNewStatus { get; set; }
        public bool enAssignedStatus { get; set; }
        public bool enActionedStatus { get; set; }
        public bool enClosedStatus { get; set; }
        public bool enPossibleDuplicatesStatus { get; set; }
        public bool enActionRequiredStatus { get; set; }
        /// <summary>
        /// Pairs with enEDNightsFrom further down to form a night range. Null on either end leaves
        /// that end open.
        /// </summary>
        public int? enEDNightsTo { get; set; }
        /// <summary>
        /// Each date bound is a string, so the format is whatever the caller sends, and an empty or
        /// null value is passed on as is.
        /// </summary>
        public string enEDDateOfArrivalFrom { get; set; }
        public string enEDDateOfArrivalTo { get; set; }
        public string enEDDepartureDateFrom { get; set; }
        public string enEDDepartureDateTo { get; set; }
        public string enEDDateClosedFrom { get; set; }
        public string enEDDateClosedTo { get; set; }
        public string user { get; set; }

        /// <summary>
        /// Saved-query details. Nullable&lt;int&gt; and Nullable&lt;bool&gt; are the same types as
        /// int? and bool?.
        /// </summary>
        public int UserQueryId { get; set; }
        public Nullable<int> UserId { get; set; }
        public string QueryName { get; set; }
        public Nullable<bool> IsPrivateQuery { get; set; }
        public Nullable<DateTime> CreatedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<DateTime> UpdatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public int? enEDNightsFrom { get; set; }
        public string enEDDateAddedFrom { get; set; }
        public string enEDDateAddedTo { get; set; }
        public string enEDBudgetCategoryCode { get; set; }
        /// <summary>
        /// Budget bounds are strings and are not checked as numbers here.
        /// </summary>
        public string enEDBudgetAmountFrom { get; set; }
        public string enEDBudgetAmountTo { get; set; }
        public string enECDeadReasonCode { get; set; }

        public string enClientName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enFullName { get; set; }
        public string enCDClientGroup { get; set; }
        public string enCDFaxNo { get; set; }
        public string enCDEmailAddress { get; set; }
        public string enManualStatus { get; set; }
        public string enBuddy { get; set; }
        /// <summary>
        /// Arrival, departure, date added and closed each come as a set of a string value, an int
        /// day count and a string date. The int counts default to 0 when not set.
        /// </summary>
        public string enArrivalDate { get; set; }
        public int enArrivalDays { get; set; }
        public string enArrivalValue { get; set; }
        public string enDepartureValue { get; set; }
        public int enDepartureDays { get; set; }
        public string enDepartureDate { get; set; }
        public string enDateAddedvalue { get; set; }
        public int enDateAddedDays { get; set; }
        public string enDateAddedDate { get; set; }
        public string enClosedDateValue { get; set; }
        public int enClosedDays { get; set; }
        public string enClosedDate { get; set; }
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        /// <summary>
        /// The only nullable int among the offer fields, while the offered rates themselves are
        /// strings.
        /// </summary>
        public int? enECOfferedCurrency { get; set; }
        public string propertyName { get; set; }
        public string privateNotes { get; set; }
        public string enEDBudgetValue { get; set; }
        public string enEDBudgetAmount { get; set; }
        /// <summary>
        /// A plain bool, separate from enActionRequiredStatus above, so both can be set on one
        /// instance.
        /// </summary>
        public bool isActionRequiredQuery { get; set; }
        public string enECAvailabilityReason { get; set; }
        public string enEDRMC { get; set; }
        /// <summary>
        /// The fields from here to the end are all free-text strings with no format enforced by
        /// this class.
        /// </summary>
        public string enEmployeeID { get; set; }
        public string enSfBudgetAmount { get; set; }
        public string enSfAssigneeOfficeAddress { get; set; }
        public string enSfInvoiceAddress { get; set; }
        public string enSfInvoiceEmail { get; set; }
        public string enSfOfficeAddress { get; set; }
    }
}
