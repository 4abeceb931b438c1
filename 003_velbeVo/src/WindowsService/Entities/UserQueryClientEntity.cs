/*
 * Flat carrier of a user query's identity and filter criteria. Almost every member is nullable, so
 * an unset criterion is distinguishable from a zero or false one. Date bounds are held as strings
 * and are not parsed here. The status flags are nullable booleans, giving three states: unset,
 * true or false. SelectedColumnList attaches the chosen columns to the query.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.WindowsService.Entities
{
	public class UserQueryClientEntity
	{
		public string? user { get; set; }
		
		/// <summary>
		/// enEDNights is a non-nullable int and reads 0 when unset, unlike the nullable
		/// enEDNightsFrom and enEDNightsTo range bounds.
		/// </summary>
		public int enEDNights { get; set; }
		
		public string? enFullName { get; set; }
		public int UserQueryId { get; set; }
		public int? UserId { get; set; }
		public string? QueryName { get; set; }
		public bool? IsPrivateQuery { get; set; }
		public DateTime? CreatedDate { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? UpdatedDate { get; set; }
		public int? UpdatedBy { get; set; }

		public int? enCode { get; set; }
		public string? usFullName { get; set; }
		public string? enEDSpecialInterest { get; set; }
		public string? coName { get; set; }
		public string? ciDescription { get; set; }

		public string? correctedCiDescription { get; set; }
		/// <summary>
		/// Arrival, departure, closed and added bounds are text, so comparing them as strings
		/// orders by characters rather than by date.
		/// </summary>
		public string? enEDDateOfArrivalFrom { get; set; }
		public string? enEDDateOfArrivalTo { get; set; }
		public string? enEDDepartureDateFrom { get; set; }
		public string? enEDDepartureDateTo { get; set; }
		public string? enEDDateClosedFrom { get; set; }
		public string? enEDDateClosedTo { get; set; }
		public int? enEDNightsFrom { get; set; }
		public int? enEDNightsTo { get; set; }
		public string? enEDBudgetCategoryCode { get; set; }
		public string? enECDeadReasonCode { get; set; }
		public string? enClientName { get; set; }
		public string? enCDCompanyName { get; set; }
		public string? enEDLeadPassengerName { get; set; }
		public string? enEDSourceCode { get; set; }
		public string? enCDClientGroup { get; set; }
		/// <summary>
		/// Each status flag is bool?; a null means that status was not chosen, which differs from
		/// an explicit false.
		/// </summary>
		public bool? enNewStatus { get; set; }
		public bool? enAssignedStatus { get; set; }
		public bool? enActionedStatus { get; set; }
		public bool? enClosedStatus { get; set; }
		public bool? enPossibleDuplicatesStatus { get; set; }
		public bool? enActionRequiredStatus { get; set; }

		public string? enEDDateAddedFrom { get; set; }
		public string? enEDDateAddedTo { get; set; }
		public string? enCDFaxNo { get; set; }
		public string? enManualStatus { get; set; }
		/// <summary>
		/// Arrival, departure, closed and date-added criteria each come as a value string, a
		/// nullable day count and a date string, and each part is set independently.
		/// </summary>
		public string? enArrivalValue { get; set; }
		public int? enArrivalDays { get; set; }
		public string? enArrivalDate { get; set; }
		public string? enDepartureValue { get; set; }
		public int? enDepartureDays { get; set; }
		public string? enDepartureDate { get; set; }
		public string? enClosedDateValue { get; set; }
		public int? enClosedDays { get; set; }
		public string? enClosedDate { get; set; }
		public string? enDateAddedvalue { get; set; }
		public int? enDateAddedDays { get; set; }
		public string? enDateAddedDate { get; set; }
		public string? propertyName { get; set; }
		public string? privateNotes { get; set; }

		/// <summary>
		/// Budget bounds and amounts are strings and need parsing before any numeric comparison.
		/// </summary>
		public string? enEDBudgetAmountFrom { get; set; }
		public string? enEDBudgetAmountTo { get; set; }
		public string? enEDBudgetValue { get; set; }
		public string? enEDBudgetAmount { get; set; }
		public bool? enEDSourceStatus { get; set; }
		/// <summary>
		/// The setter is internal, so only code in this assembly can assign enCDEmailAddress, while
		/// any caller can read it.
		/// </summary>
		public string? enCDEmailAddress { get; internal set; }
		public string? enECAvailabilityReason { get; set; }
		/// <summary>
		/// Null and an empty list are both possible here and should be told apart by callers.
		/// </summary>
		public List<SelectedColumns>? SelectedColumnList { get; set; }
		
		public string? enEDRMC { get; set; }
	}
}
