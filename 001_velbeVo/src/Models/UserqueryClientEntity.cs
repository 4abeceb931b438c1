/*
 * Flat shapes for saved enquiry queries and their chosen columns. UserQueryClientEntity repeats
 * most UserQueryEntity criteria, adds user, enFullName and enEDNights, and carries the selected
 * columns. SelectedColumns holds one column name per row, linked to a UserQuery.
 */
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Web;

namespace velbeVo.Models
{
    /// <summary>
    /// Unlike UserQueryEntity, the budget category, dead reason and client group codes are strings
    /// here, and there is no client group description.
    /// </summary>
    public class UserQueryClientEntity
    {
        public string enEDRMC { get; set; }
        /// <summary>
        /// user and enFullName are text fields with no counterpart in UserQueryEntity.
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// A single nullable nights value kept alongside the enEDNightsFrom and enEDNightsTo
        /// bounds.
        /// </summary>
        public Nullable<int> enEDNights { get; set; }
        public string enFullName { get; set; }
        public int UserQueryId { get; set; }
        public int? UserId { get; set; }
        public string QueryName { get; set; }
        public string QueryType { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        public int? enCode { get; set; }
        public string usFullName { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string coName { get; set; }
        public string ciDescription { get; set; }
        public string correctedCiDescription { get; set; }
        public string enEDDateOfArrivalFrom { get; set; }
        public string enEDDateOfArrivalTo { get; set; }
        public string enEDDepartureDateFrom { get; set; }
        public string enEDDepartureDateTo { get; set; }
        public string enEDDateClosedFrom { get; set; }
        public string enEDDateClosedTo { get; set; }
        public int? enEDNightsFrom { get; set; }
        public int? enEDNightsTo { get; set; }
        public string enEDBudgetCategoryCode { get; set; }
        public string enEDBudgetAmountFrom { get; set; }
        public string enEDBudgetAmountTo { get; set; }
        public string enECDeadReasonCode { get; set; }
        public string enClientName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string enEDSourceCode { get; set; }
        public bool? enEDSourceStatus { get; set; }
        public string enCDClientGroup { get; set; }
        public bool? enNewStatus { get; set; }
        public bool? enAssignedStatus { get; set; }
        public bool? enActionedStatus { get; set; }
        public bool? enClosedStatus { get; set; }
        public bool? enPossibleDuplicatesStatus { get; set; }
        public bool? enActionRequiredStatus { get; set; }
        public string enEDDateAddedFrom { get; set; }
        public string enEDDateAddedTo { get; set; }
        public string enCDFaxNo { get; set; }
        public string enManualStatus { get; set; }
        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign the email address.
        /// </summary>
        public string enCDEmailAddress { get; internal set; }
        public string enArrivalValue { get; set; }
        public int? enArrivalDays { get; set; }
        public string enArrivalDate { get; set; }
        public string enDepartureValue { get; set; }
        public int? enDepartureDays { get; set; }
        public string enDepartureDate { get; set; }
        public string enClosedDateValue { get; set; }
        public int? enClosedDays { get; set; }
        public string enClosedDate { get; set; }
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public int? enECOfferedCurrency { get; set; }
        public string enDateAddedvalue { get; set; }
        public int? enDateAddedDays { get; set; }
        public string enDateAddedDate { get; set; }
        public string propertyName { get; set; }
        public string privateNotes { get; set; }
        public string enEDBudgetValue { get; set; }
        public string enEDBudgetAmount { get; set; }
        public string enECAvailabilityReason { get; set; }
        public string enEmployeeID { get; set; }
        /// <summary>
        /// Columns chosen for this query, one SelectedColumns entry per column; it stays null
        /// unless something fills it.
        /// </summary>
        public List<SelectedColumns> SelectedColumnList { get; set; }
    }
    /// <summary>
    /// One chosen column with its audit fields, tied to a query through UserQueryId.
    /// </summary>
    public class SelectedColumns
    {
        public int Id { get; set; }
        public int? UserQueryId { get; set; }
        public string ColumnSelected { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedBy { get; set; }
        /// <summary>
        /// Declared virtual, so Entity Framework can override it with a lazy-loading proxy when
        /// lazy loading is enabled on the context.
        /// </summary>
        public virtual UserQuery UserQuery { get; set; }
    }
}
