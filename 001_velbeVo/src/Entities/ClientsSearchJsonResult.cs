/*
 * Flat result row for a client search. It holds client identity and address strings, group links
 * and display helpers such as HighlightCss.
 */
namespace velbeVo.Entities
{
    public class ClientsSearchJsonResult
    {
        public int ClCode { get; set; }

        public string ClTitle { get; set; }

        public string ClLastName { get; set; }

        public string ClFirstName { get; set; }

        public string ClCompanyName { get; set; }

        public string ClPostCode { get; set; }

        public string ClAddress1 { get; set; }

        public string ClAddress2 { get; set; }

        public string ClAddress3 { get; set; }

        public string ClAddress4 { get; set; }

        public string ClEmailAddress { get; set; }

        public string ClFileImportCode { get; set; }

        /// <summary>
        /// Nullable, so a client with no group gives null and not 0.
        /// </summary>
        public int? ClClientGroup { get; set; }

        public int? ClPreviousEnqs { get; set; }

        public string CgOrganisationName { get; set; }

        public string HighlightCss { get; set; }

        public string ClClientGroupName { get; set; }

        public string ClFiveStarCode { get; set; }

        public string ClAddress { get; set; }

        /// <summary>
        /// The From and To counts are non-nullable ints, so both read 0 when nothing has been set.
        /// </summary>
        public int ClPreviousEnquiriesFrom { get; set; }

        public int ClPreviousEnquiriesTo { get; set; }
    }
}
