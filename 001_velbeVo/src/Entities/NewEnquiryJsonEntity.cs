/*
 * Holds a new enquiry as passed to EnquirySubmission.PostEnquiry, which copies every member into a
 * NewEnquiryDto with identical names and types. A member added here reaches the posted DTO only if
 * it is also added to NewEnquiryDto and to that copy.
 */
using System.Collections.Generic;

namespace velbeVo.Entities
{
    public class NewEnquiryJsonEntity
    {
        
        public string source { get; set; }
        public string realname { get; set; }
        public string author { get; set; }
        public string titl { get; set; }
        public string fname { get; set; }
        public string lname { get; set; }
        public string emad { get; set; }
        public string tel1 { get; set; }
        public string town { get; set; }
        public string country { get; set; }
        public string arrd { get; set; }
        public string depd { get; set; }
        public string nights { get; set; }
        public string adult { get; set; }
        public string pax { get; set; }
        public string comments { get; set; }
        public string apartment { get; set; }
        public string apdetail { get; set; }
        public string propref { get; set; }
        public string propname { get; set; }
        public string PreferredMethodOfContact { get; set; }
        public string reason { get; set; }
        public string company { get; set; }
        public string budget { get; set; }
        public string child { get; set; }
        /// <summary>
        /// propertyIds is handed to the DTO as the same list reference. A null value stays null and
        /// is not replaced by an empty list.
        /// </summary>
        public List<string> propertyIds { get; set; }
        public bool fromtas { get; set; }
        public bool? IsAutomatedEnquiry { get; set; }
    }
}
