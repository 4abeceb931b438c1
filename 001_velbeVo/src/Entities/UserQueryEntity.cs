/*
 * Describes a saved enquiry search: its owner, name, type and audit fields, plus criteria such as
 * date ranges, nights, budget, source, client and status flags. One constructor gives a fresh
 * query its defaults. The other copies values from a stored UserQuery row, leaving the email and
 * fax properties unset. The properties are plain values with no validation, so range bounds and
 * dates travel as text or nullable numbers.
 */
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Linq;

namespace velbeVo.Entities
{
    public class UserQueryEntity
    {
        /// <summary>
        /// Defaults for a new query: id 0 and type Personal, with UserId, CreatedBy and UpdatedBy
        /// left null.
        /// </summary>
        public UserQueryEntity()
        {
            UserQueryId = 0;
            QueryName = string.Empty;
            QueryType = "Personal";
            // The two DateTime.Now calls are separate, so CreatedDate and UpdatedDate can differ
            // by a few ticks.
            CreatedDate = DateTime.Now;
            UpdatedDate = DateTime.Now;
            // Criteria start as null or empty per field: dates, nights, codes and budget bounds
            // start null, while client, company, passenger, email, property and notes text start
            // as string.Empty.
            enCode = null;
            usFullName = null;
            enEDSpecialInterest = null;
            coName = null;
            enEDDateOfArrivalFrom = null;
            enEDDateOfArrivalTo = null;
            enEDDepartureDateFrom = null;
            enEDDepartureDateTo = null;
            enEDDateClosedFrom = null;
            enEDDateClosedTo = null;
            enEDNightsFrom = null;
            enEDNightsTo = null;
            enEDBudgetCategoryCode = null;
            enEDBudgetAmountFrom = null;
            enEDBudgetAmountTo = null;
            enECDeadReasonCode = null;
            enClientName = string.Empty;
            enCDCompanyName = string.Empty;
            enEDLeadPassengerName = string.Empty;
            enEDSourceCode = null;
            enEDSourceStatus = null;
            enCDClientGroup = null;
            // Five status flags start true and only enClosedStatus starts false.
            enNewStatus = true;
            enAssignedStatus = true;
            enActionedStatus = true;
            enClosedStatus = false;
            enPossibleDuplicatesStatus = true;
            enActionRequiredStatus = true;
            enEDDateAddedFrom = null;
            enEDDateAddedTo = null;
            ciDescription = string.Empty;
            correctedCiDescription = string.Empty;
            enCDEmailAddress = string.Empty;
            enManualStatus = string.Empty;
            propertyName = string.Empty;
            privateNotes = string.Empty;
            enECAvailabilityReason = string.Empty;
        }
        /// <summary>
        /// Copies from a stored UserQuery without running the default constructor, so
        /// enCDEmailAddress and enCDFaxNo, which are not assigned here, stay null. A null userQuery
        /// throws NullReferenceException on the first read.
        /// </summary>
        public UserQueryEntity(UserQuery userQuery)
        {
            this.UserQueryId = userQuery.UserQueryId;
            this.UserId = userQuery.UserId;
            this.QueryName = userQuery.QueryName;
            this.QueryType = userQuery.QueryType;
            this.CreatedDate = userQuery.CreatedDate;
            this.CreatedBy = userQuery.CreatedBy;
            this.UpdatedDate = userQuery.UpdatedDate;
            this.UpdatedBy = userQuery.UpdatedBy;
            this.enCode = userQuery.enCode;
            this.usFullName = userQuery.usFullName;
            this.enEDSpecialInterest = userQuery.enEDSpecialInterest;
            this.coName = userQuery.coName;
            this.enEDDateOfArrivalFrom = userQuery.enEDDateOfArrivalFrom;
            this.enEDDateOfArrivalTo = userQuery.enEDDateOfArrivalTo;
            this.enEDDepartureDateFrom = userQuery.enEDDepartureDateFrom;
            this.enEDDepartureDateTo = userQuery.enEDDepartureDateTo;
            this.enEDNightsFrom = userQuery.enEDNightsFrom;
            this.enEDNightsTo = userQuery.enEDNightsTo;
            this.enEDBudgetCategoryCode = userQuery.enEDBudgetCategoryCode;
            this.enECDeadReasonCode = userQuery.enECDeadReasonCode;
            this.enClientName = userQuery.enClientName;
            this.enCDCompanyName = userQuery.enCDCompanyName;
            this.enEDLeadPassengerName = userQuery.enEDLeadPassengerName;
            // enEDSourceCode receives the source description text from soDescription, not a
            // numeric code, and the property is typed as a string.
            this.enEDSourceCode = userQuery.soDescription;
            this.enCDClientGroup = userQuery.enCDClientGroup;
            this.enCDClientGroupDescription = userQuery.enCDClientGroupDescription;
            this.enNewStatus = userQuery.enNewStatus;
            this.enAssignedStatus = userQuery.enAssignedStatus;
            this.enActionedStatus = userQuery.enActionedStatus;
            this.enClosedStatus = userQuery.enClosedStatus;
            this.enPossibleDuplicatesStatus = userQuery.enPossibleDuplicatesStatus;
            this.enActionRequiredStatus = userQuery.enActionRequiredStatus;
            this.enEDDateAddedFrom = userQuery.enEDDateAddedFrom;
            this.enEDDateAddedTo = userQuery.enEDDateAddedTo;
            this.enEDDateClosedFrom = userQuery.enEDDateClosedFrom;
            this.enEDDateClosedTo = userQuery.enEDDateClosedTo;
            this.ciDescription = userQuery.ciDescription;
            this.correctedCiDescription = userQuery.correctedCiDescription;
            this.enManualStatus = userQuery.enManualStatus;
            this.enArrivalValue = userQuery.enArrivalValue;
            this.enArrivalDays = userQuery.enArrivalDays;
            this.enArrivalDate = userQuery.enArrivalDate;
            this.enDepartureValue = userQuery.enDepartureValue;
            this.enDepartureDays = userQuery.enDepartureDays;
            this.enDepartureDate = userQuery.enDepartureDate;
            this.enDateAddedvalue = userQuery.enDateAddedvalue;
            this.enDateAddedDays = userQuery.enDateAddedDays;
            this.enDateAddedDate = userQuery.enDateAddedDate;
            this.enClosedDateValue = userQuery.enClosedDateValue;
            this.enClosedDays = userQuery.enClosedDays;
            this.enClosedDate = userQuery.enClosedDate;
            this.enDateAddedvalue = userQuery.enDateAddedvalue;
            this.enDateAddedDays = userQuery.enDateAddedDays;
            this.enDateAddedDate = userQuery.enDateAddedDate;
            this.propertyName = userQuery.propertyName;
            this.privateNotes = userQuery.privateNotes;
            this.enEDBudgetAmountFrom = userQuery.enEDBudgetAmountFrom;
            this.enEDBudgetAmount = userQuery.enEDBudgetAmount;
            this.enEDBudgetAmountTo = userQuery.enEDBudgetAmountTo;
            this.enEDBudgetValue = userQuery.enEDBudgetValue;
            this.enEDSourceStatus = userQuery.enEDSourceStatus;
            this.enECAvailabilityReason = userQuery.enECAvailabilityReason;
            this.enEDRMC = userQuery.enEDRMC;
            this.enEmployeeID = userQuery.enEmployeeID;
            this.enECLowestOfferedRate = userQuery.enECLowestOfferedRate;
            this.enECHighestOfferedRate = userQuery.enECHighestOfferedRate;
            this.enECOfferedCurrency = userQuery.enECOfferedCurrency;
        }

        /// <summary>
        /// Looks up the description of the source whose soCode matches and returns null when no row
        /// matches. Each call opens a new velbeVoEntities context.
        /// </summary>
        private string GetSourceName(int? enEDSourceCode)
        {
            var context = new velbeVoEntities();
            var source = context.Sources.Where(x => x.soCode == enEDSourceCode).Select(x => x.soDescription).FirstOrDefault();
            return source;
        }
        /// <summary>
        /// Identity, owner and audit fields take the same names and types as on UserQuery.
        /// </summary>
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
        /// <summary>
        /// Date range bounds are strings rather than DateTime, so any parsing or comparison happens
        /// in the code that reads them.
        /// </summary>
        public string enEDDateOfArrivalFrom { get; set; }
        public string enEDDateOfArrivalTo { get; set; }
        public string enEDDepartureDateFrom { get; set; }
        public string enEDDepartureDateTo { get; set; }
        public string enEDDateClosedFrom { get; set; }
        public string enEDDateClosedTo { get; set; }
        /// <summary>
        /// Nights bounds are nullable ints, unlike the text date bounds.
        /// </summary>
        public int? enEDNightsFrom { get; set; }
        public int? enEDNightsTo { get; set; }
        /// <summary>
        /// Budget category and dead reason are nullable int codes here, while UserQueryClientEntity
        /// holds the same names as strings.
        /// </summary>
        public int? enEDBudgetCategoryCode { get; set; }
        /// <summary>
        /// Budget bounds are text as well, so a numeric range check needs parsing first.
        /// </summary>
        public string enEDBudgetAmountFrom { get; set; }
        public string enEDBudgetAmountTo { get; set; }
        public int? enECDeadReasonCode { get; set; }
        public string enClientName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enEDLeadPassengerName { get; set; }
        /// <summary>
        /// Holds source description text when built from a UserQuery.
        /// </summary>
        public string enEDSourceCode { get; set; }
        /// <summary>
        /// Numeric client group; its description travels separately in enCDClientGroupDescription.
        /// </summary>
        public int? enCDClientGroup { get; set; }
        /// <summary>
        /// Nullable so a stored query can leave a flag unset; the default constructor gives all six
        /// a value.
        /// </summary>
        public bool? enNewStatus { get; set; }
        public bool? enAssignedStatus { get; set; }
        public bool? enActionedStatus { get; set; }
        public bool? enClosedStatus { get; set; }
        public bool? enPossibleDuplicatesStatus { get; set; }
        public bool? enActionRequiredStatus { get; set; }
        public string enEDDateAddedFrom { get; set; }
        public string enEDDateAddedTo { get; set; }
        public string ciDescription { get; set; }
        public string correctedCiDescription { get; set; }
        public string enCDEmailAddress { get; set; }
        public string enCDFaxNo { get; set; }
        public string enManualStatus { get; set; }
        /// <summary>
        /// Arrival, departure, closed and date-added each have a Value, Days and Date trio of text,
        /// nullable int and text, copied as-is from UserQuery.
        /// </summary>
        public string enArrivalValue { get; set; }
        public int? enArrivalDays { get; set; }
        public string enArrivalDate { get; set; }
        public string enDepartureValue { get; set; }
        public int? enDepartureDays { get; set; }
        public string enDepartureDate { get; set; }
        public string enClosedDateValue { get; set; }
        public int? enClosedDays { get; set; }
        public string enClosedDate { get; set; }
        public string enDateAddedvalue { get; set; }
        public int? enDateAddedDays { get; set; }
        public string enDateAddedDate { get; set; }
        public string propertyName { get; set; }
        public string privateNotes { get; set; }
        public string enEDBudgetValue { get; set; }
        public string enEDBudgetAmount { get; set; }
        /// <summary>
        /// The default constructor sets this to null; the copy constructor takes it from UserQuery.
        /// </summary>
        public bool? enEDSourceStatus { get; set; }
        public string enECAvailabilityReason { get; set; }
        public string enCDClientGroupDescription { get; set; }
        public string enEDRMC { get; set; }
        public string enEmployeeID { get; set; }
        /// <summary>
        /// Offered rates are text while the offered currency is a nullable int.
        /// </summary>
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public int? enECOfferedCurrency { get; set; }
    }
}
