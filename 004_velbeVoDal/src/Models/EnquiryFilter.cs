/*
 * Holds one set of search criteria: dates and nights, party size, budget, apartment type, country,
 * city, amenity flags and free-text keywords, plus a reference back to an Enquiry. Budget
 * category, apartment type, country and city each appear as both a name string and a numeric code,
 * and nothing here keeps each pair in agreement.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class EnquiryFilter
    {
        public int ID { get; set; }
        public int? efEnCode { get; set; }
        public string efFilterName { get; set; }
        public string efFilterSummary { get; set; }
        public string efHtmlUrl { get; set; }
        public DateTime? efDateOfArrival { get; set; }
        public DateTime? efDepartureDate { get; set; }
        public int? efNights { get; set; }
        public int? efTotalPassengers { get; set; }
        public string efBudgetCategory { get; set; }
        public int? efBudgetCategoryCode { get; set; }
        public string efApartmentType { get; set; }
        public int? efApartmentTypeCode { get; set; }
        /// <summary>
        /// The amenity flags are int? rather than bool, so null (not specified) stays distinct from
        /// 0.
        /// </summary>
        public int? efPetFriendly { get; set; }
        public int? efMaidService { get; set; }
        public int? efWheelchairAccess { get; set; }
        public int? efWasherDryer { get; set; }
        public int? efParking { get; set; }
        public int? efSecurity { get; set; }
        public int? efNoAdultPassengers { get; set; }
        public int? efNoChildren { get; set; }
        public string efCountry { get; set; }
        public int? efCountryCode { get; set; }
        public string efCity { get; set; }
        public int? efCityCode { get; set; }
        public string efSpecificApartment { get; set; }
        public string efChainName { get; set; }
        public string efKeyWords { get; set; }

        /// <summary>
        /// Navigation back to the owning enquiry. It is null until assigned and is not set from
        /// efEnCode within this class.
        /// </summary>
        public virtual Enquiry Enquiry { get; set; }
    }
}
