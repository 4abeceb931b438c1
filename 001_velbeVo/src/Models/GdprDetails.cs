using System;
using velbeVo.Dal.Models;

namespace velbeVo.Models
{
    /// <summary>
    /// Data-protection summary of one enquiry and its traveller.
    /// </summary>
    public class GdprDetails
    {
        public string TravellerEmail { get; set; }
        public string Source { get; set; }
        public string EnquiryStatus { get; set; }
        public DateTime? DepartureDate { get; set; }
        public string FivestarRef { get; set; }
        public string EnquiryRef { get; set; }
        /// <summary>
        /// May hold the full enquiry beside the flattened fields above.
        /// </summary>
        public Enquiry Enquiry { get; set; }
        public string FiveStarStatus { get; set; }
        /// <summary>The traveller's latest GDPR data file (MatchFormApi/GetGDPRData), attached when a copy is sent.</summary>
        public string FileName { get; set; }

    }
}
