/*
 * Carries one row of a client search: client fields, group number and organisation name, and
 * display values such as a CSS class for highlighting and a combined address.
 */
namespace velbeVo.Dal.Models
{
    public class ClientsSearch_Result
    {
        public int clCode { get; set; }
        public string clTitle { get; set; }
        public string clLastName { get; set; }
        public string clFirstName { get; set; }
        public string clCompanyName { get; set; }
        public string clPostCode { get; set; }
        public string clAddress1 { get; set; }
        public string clAddress2 { get; set; }
        public string clAddress3 { get; set; }
        public string clAddress4 { get; set; }
        public string clEmailAddress { get; set; }
        public string clFileImportCode { get; set; }
        public int? clClientGroup { get; set; }
        /// <summary>
        /// Nullable, unlike the From and To bounds below, which are plain ints that are 0 when not
        /// set.
        /// </summary>
        public int? clPreviousEnqs { get; set; }
        public string cgOrganisationName { get; set; }
        public string HighlightCss { get; set; }
        public string clClientGroupName { get; set; }
        public string clFiveStarCode { get; set; }
        public string clAddress { get; set; }
        public int clPreviousEnquiriesFrom { get; set; }
        public int clPreviousEnquiriesTo { get; set; }

    }
}
