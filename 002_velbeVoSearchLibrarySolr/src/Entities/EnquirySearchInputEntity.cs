using System;
using System.Linq;

namespace velbeVo.SearchLibrary.Solr.Entities
{
    /// <summary>
    /// Carries everything one enquiry search needs: the quick-search text, the advanced criteria,
    /// and the paging and sorting settings. Nullable values and null strings mean that criterion is
    /// not set, while the plain bool status flags default to false and so cannot tell "not chosen"
    /// apart from "unchecked".
    /// </summary>
    public class EnquirySearchInputEntity
    {
        /// <summary>
        /// Initializes a new instance of the EnquirySearchInputEntity class.
        /// </summary>
        public EnquirySearchInputEntity()
        {
            // Pagination initialization
            this.RequestingPageNumber = 1;
            // Defaults keep paging usable when the caller sets nothing: page numbering starts at
            // 1, so the first request returns results 1 to 50, and page 3 would cover results 101
            // to 150.
            this.EnquiriesPerPage = 50;
        }

        #region Quick Search text        

        /// <summary>
        /// Quick Search text
        /// </summary>
        public string SearchText { get; set; }
        #endregion

        #region Advanced Search Properties

        /// <summary>
        /// property to hold Source code
        /// </summary>
        public string enEDSourceCode { get; set; }

        /// <summary>
        /// property to hold checked status of Source code values
        /// </summary>
        public bool? enEDSourceStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry Id
        /// </summary>
        public int? enCode { get; set; }

        /// <summary>
        /// property to hold User full name
        /// </summary>
        public string usFullName { get; set; }

        /// <summary>
        /// property to hold Enquiry special interest
        /// </summary>
        public string enEDSpecialInterest { get; set; }

        /// <summary>
        /// Enquiry Country code
        /// </summary>
        public int? enEDCountryCode { get; set; }

        /// <summary>
        /// Enquiry city code
        /// </summary>
        public int? enEDCityCode { get; set; }

        /// <summary>
        /// property to hold Enquiry corrected city description
        /// </summary>
        public string correctedCiDescription { get; set; }

        /// <summary>
        /// Number of nights for the Enquiry
        /// </summary>
        public int? enEDNights { get; set; }

        /// <summary>
        /// property to hold Enquiry status New
        /// </summary>
        public bool enNewStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry status Assigned
        /// </summary>
        public bool enAssignedStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry status Actioned
        /// </summary>
        public bool enActionedStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry status Closed
        /// </summary>
        public bool enClosedStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry status Possibleduplicates
        /// </summary>
        public bool enPossibleDuplicatesStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry status Actionrequired
        /// </summary>
        public bool enActionRequiredStatus { get; set; }

        /// <summary>
        /// property to hold Enquiry nights to value
        /// </summary>
        public int? enEDNightsTo { get; set; }

        /// <summary>
        /// property to hold Enquiry Arrival date from value
        /// </summary>
        public string enEDDateOfArrivalFrom { get; set; }

        /// <summary>
        /// property to hold Enquiry Arrival date to value
        /// </summary>
        public string enEDDateOfArrivalTo { get; set; }

        /// <summary>
        /// property to hold Enquiry Departure date from value
        /// </summary>
        public string enEDDepartureDateFrom { get; set; }

        /// <summary>
        /// property to hold Enquiry Departure date to value
        /// </summary>
        public string enEDDepartureDateTo { get; set; }

        /// <summary>
        /// property to hold Enquiry Date Closed from value
        /// </summary>
        public string enEDDateClosedFrom { get; set; }

        /// <summary>
        /// property to hold Enquiry Date Closed to value
        /// </summary>
        public string enEDDateClosedTo { get; set; }

        /// <summary>
        /// property to hold user info
        /// </summary>
        public string user { get; set; }

        /// <summary>
        /// Property to hold user query Id
        /// </summary>
        public int UserQueryId { get; set; }

        /// <summary>
        /// Property to hold user Id
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Property to hold user query name
        /// </summary>
        public string QueryName { get; set; }

        /// <summary>
        /// Property to hold to whether it is private query or public
        /// </summary>
        public bool? IsPrivateQuery { get; set; }

        /// <summary>
        /// Property to hold created date
        /// </summary>
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Property to hold created By
        /// </summary>
        public int? CreatedBy { get; set; }

        /// <summary>
        /// Property to hold Updated Date
        /// </summary>
        public DateTime? UpdatedDate { get; set; }

        /// <summary>
        /// Property to hold Updated By
        /// </summary>
        public int? UpdatedBy { get; set; }

        /// <summary>
        /// Property to hold Date Added from
        /// </summary>
        public string enEDDateAddedFrom { get; set; }

        /// <summary>
        /// Property to hold date added to
        /// </summary>
        public string enEDDateAddedTo { get; set; }

        /// <summary>
        /// Enquiry Budget category Code
        /// </summary>
        public int? enEDBudgetCategoryCode { get; set; }

        /// <summary>
        /// Property to hold Budget amount from
        /// </summary>
        public string enEDBudgetAmountFrom { get; set; }

        /// <summary>
        /// Property to hold Budget amount to
        /// </summary>
        public string enEDBudgetAmountTo { get; set; }

        /// <summary>
        /// Property to hold enEC Dead Reason code
        /// </summary>
        public int? enECDeadReasonCode { get; set; }

        /// <summary>
        /// Property to hold enClientName
        /// </summary>
        public string enClientName { get; set; }

        /// <summary>
        /// Property to hold enCDCompanyName
        /// </summary>
        public string enCDCompanyName { get; set; }

        /// <summary>
        /// Property to hold enFullName
        /// </summary>
        public string enFullName { get; set; }

        /// <summary>
        /// Property to hold enCDClientGroup
        /// </summary>
        public int? enCDClientGroup { get; set; }

        /// <summary>
        /// Property to hold enCDClientGroupDescription
        /// </summary>
        public string enCDClientGroupDescription { get; set; }

        /// <summary>
        /// Property to hold enFax
        /// </summary>
        public string enCDFaxNo { get; set; }

        /// <summary>
        /// Property to enCDEmailAddress
        /// </summary>
        public string enCDEmailAddress { get; set; }

        /// <summary>
        /// Property to hold enManualStatus
        /// </summary>
        public string enManualStatus { get; set; }

        /// <summary>
        /// Property to hold enBuddy
        /// </summary>
        public string enBuddy { get; set; }

        /// <summary>
        /// Property to hold enArrivalDate
        /// </summary>
        public string enArrivalDate { get; set; }

        /// <summary>
        /// Property to hold enArrivalDays
        /// </summary>
        public int? enArrivalDays { get; set; }

        /// <summary>
        /// Property to hold enArrivalValue
        /// </summary>
        public string enArrivalValue { get; set; }

        /// <summary>
        /// Property to hold enDepartureValue
        /// </summary>
        public string enDepartureValue { get; set; }

        /// <summary>
        /// Property to hold enDepartureDays
        /// </summary>
        public int? enDepartureDays { get; set; }

        /// <summary>
        /// Property to hold enDepartureDate
        /// </summary>
        public string enDepartureDate { get; set; }

        /// <summary>
        /// Property to hold enDateAddedvalue
        /// </summary>
        public string enDateAddedvalue { get; set; }

        /// <summary>
        /// Property to hold enDateAddedDays
        /// </summary>
        public int? enDateAddedDays { get; set; }

        /// <summary>
        /// Property to hold enDateAddedDate
        /// </summary>
        public string enDateAddedDate { get; set; }

        /// <summary>
        /// Property to hold enClosedDateValue
        /// </summary>
        public string enClosedDateValue { get; set; }

        /// <summary>
        /// Property to hold enClosedDays
        /// </summary>
        public int? enClosedDays { get; set; }

        /// <summary>
        /// Property to hold enClosedDate
        /// </summary>
        public string enClosedDate { get; set; }

        /// <summary>
        /// Property to hold enECLowestOfferedRate
        /// </summary>
        public string enECLowestOfferedRate { get; set; }

        /// <summary>
        /// Property to hold enECHighestOfferedRate
        /// </summary>
        public string enECHighestOfferedRate { get; set; }

        /// <summary>
        /// Property to hold enECOfferedCurrency Id
        /// </summary>
        public int? enECOfferedCurrency { get; set; }

        /// <summary>
        /// Property to hold propertyName
        /// </summary>
        public string propertyName { get; set; }

        /// <summary>
        /// Property to hold privateNotes
        /// </summary>
        public string privateNotes { get; set; }

        /// <summary>
        /// Enquiry Budget amount value
        /// </summary>
        public string enEDBudgetValue { get; set; }

        /// <summary>
        /// Property to hold Budget amount
        /// </summary>
        public string enEDBudgetAmount { get; set; }

        /// <summary>
        /// Property to hold enECAvailabilityReason
        /// </summary>
        public string enECAvailabilityReason { get; set; }
        #endregion

        #region Pagination

        /// <summary>
        /// Property for which page the search results to be fetched
        /// </summary>
        public int RequestingPageNumber { get; set; }

        /// <summary>
        /// Property to display the number of enquiries per page
        /// </summary>
        public int EnquiriesPerPage { get; set; }
        #endregion

        #region Sorting Options

        /// <summary>
        /// Property to set sortby column
        /// </summary>
        public string SortByField { get; set; }

        /// <summary>
        /// Property to specify whether it is ascending or descending
        /// </summary>
        public bool IsSortByAscending { get; set; }

        /// <summary>
        /// Sits in the sorting region but holds a search criterion rather than a sort option; like
        /// the other string criteria, it is left null when it is not part of the search.
        /// </summary>
        public string enEDCityName { get; set; }

        /// <summary>
        /// Property to hold Room Master code
        /// </summary>
        public string enEDRMC { get; set; }

        /// <summary>
        /// Property to hold Employee id searching values
        /// </summary>
        public string enEmployeeID { get; set; }

        /// <summary>
        /// Property to hold OPF Budget amount
        /// </summary>
        public string enSfBudgetAmount { get; set; }

        /// <summary>
        /// Property to hold Assignee Office Address
        /// </summary>
        public string enSfAssigneeOfficeAddress { get; set; }

        /// <summary>
        /// Property to hold Office Invoice Address Address
        /// </summary>
        public string enSfInvoiceAddress { get; set; }

        /// <summary>
        /// Property to hold Office Invoice Address Email
        /// </summary>
        public string enSfInvoiceEmail { get; set; }

        /// <summary>
        /// Property to hold Office Address
        /// </summary>
        public string enSfOfficeAddress { get; set; }
        #endregion
    }
}
