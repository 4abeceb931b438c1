/*
 * Carries a new enquiry in the form posted by EnquirySubmission.PostEnquiry. Its 28 members match
 * NewEnquiryJsonEntity by name and type and are copied across one by one. Dates, counts and budget
 * are strings and pass through unparsed.
 */
using System.Collections.Generic;

namespace velbeVo.Entities
{
    public class NewEnquiryDto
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
        public List<string> propertyIds { get; set; }
        /// <summary>
        /// fromtas is a plain bool and reads false when unset. IsAutomatedEnquiry is a bool?, so it
        /// keeps null distinct from false.
        /// </summary>
        public bool fromtas { get; set; }
        public bool? IsAutomatedEnquiry { get; set; }
    }
}
