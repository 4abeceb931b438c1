/*
 * A saved query record: one row per named query, with its owner UserId, a type, and created and
 * updated audit fields. These are followed by a wide set of en-prefixed criteria fields, many of
 * them in From/To pairs. SelectedColumns holds the columns linked to the query and starts as an
 * empty set. Date bounds are strings, while counts and codes are nullable ints or bools, so an
 * unset criterion is null rather than zero or false. The class has ClientGroup and Enquiry
 * navigation properties.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public partial class UserQuery
    {
        /// <summary>
        /// The collection is created here so that a fresh query can take columns before it is
        /// saved.
        /// </summary>
        public UserQuery()
        {
            this.SelectedColumns = new HashSet<SelectedColumn>();
        }

        public int UserQueryId { get; set; }
        public Nullable<int> UserId { get; set; }
        public string QueryName { get; set; }
        public string QueryType { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<int> CreatedBy { get; set; }
        public Nullable<System.DateTime> UpdatedDate { get; set; }
        public Nullable<int> UpdatedBy { get; set; }
        public Nullable<int> enCode { get; set; }
        public string usFullName { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string coName { get; set; }
        public string ciDescription { get; set; }
        /// <summary>
        /// These date bounds are plain strings, so nothing in this type parses or checks them; any
        /// format rules sit with whatever reads them.
        /// </summary>
        public string enEDDateOfArrivalFrom { get; set; }
        public string enEDDateOfArrivalTo { get; set; }
        public string enEDDepartureDateFrom { get; set; }
        public string enEDDepartureDateTo { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the range can be left open.
        /// </summary>
        public Nullable<int> enEDNightsFrom { get; set; }
        public Nullable<int> enEDNightsTo { get; set; }
        public Nullable<int> enEDBudgetCategoryCode { get; set; }
        public Nullable<int> enECDeadReasonCode { get; set; }
        public string enClientName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string soDescription { get; set; }
        public Nullable<int> enCDClientGroup { get; set; }
        /// <summary>
        /// The four status flags are separate nullable bools, so any combination, including all
        /// null, can be stored.
        /// </summary>
        public Nullable<bool> enNewStatus { get; set; }
        public Nullable<bool> enAssignedStatus { get; set; }
        public Nullable<bool> enActionedStatus { get; set; }
        public Nullable<bool> enClosedStatus { get; set; }
        public string enEDDateAddedFrom { get; set; }
        public string enEDDateAddedTo { get; set; }
        public string enManualStatus { get; set; }
        public Nullable<bool> enActionRequiredStatus { get; set; }
        /// <summary>
        /// Arrival, departure, date added and closed each have a value string, a nullable day count
        /// and a date string, which are three independent fields with no link enforced here.
        /// </summary>
        public string enArrivalValue { get; set; }
        public Nullable<int> enArrivalDays { get; set; }
        public string enArrivalDate { get; set; }
        public string enDepartureValue { get; set; }
        public Nullable<int> enDepartureDays { get; set; }
        public string enDepartureDate { get; set; }
        public string enDateAddedvalue { get; set; }
        public Nullable<int> enDateAddedDays { get; set; }
        public string enDateAddedDate { get; set; }
        public string enEDDateClosedFrom { get; set; }
        public string enEDDateClosedTo { get; set; }
        public string enClosedDateValue { get; set; }
        public string enClosedDate { get; set; }
        public Nullable<int> enClosedDays { get; set; }
        public string correctedCiDescription { get; set; }
        public string propertyName { get; set; }
        public string privateNotes { get; set; }
        public Nullable<bool> enPossibleDuplicatesStatus { get; set; }
        public string enEDBudgetValue { get; set; }
        public string enEDBudgetAmount { get; set; }
        public string enEDBudgetAmountFrom { get; set; }
        public string enEDBudgetAmountTo { get; set; }
        public Nullable<bool> enEDSourceStatus { get; set; }
        public string enECAvailabilityReason { get; set; }
        public string enCDClientGroupDescription { get; set; }
        public string enEDRMC { get; set; }
        public string enEmployeeID { get; set; }
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public Nullable<int> enECOfferedCurrency { get; set; }

        /// <summary>
        /// Navigation properties are virtual, so Entity Framework can lazily load them through
        /// proxies.
        /// </summary>
        public virtual ClientGroup ClientGroup { get; set; }
        public virtual ICollection<SelectedColumn> SelectedColumns { get; set; }
        public virtual Enquiry Enquiry { get; set; }
    }
}
