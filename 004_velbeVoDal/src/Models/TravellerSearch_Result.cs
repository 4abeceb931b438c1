/*
 * A partial row type for a traveller search: name, company, postcode, four address lines plus a
 * combined trAddress, email, import code, client-group fields and a HighlightCss string, all as
 * plain settable properties.
 */
using System;

namespace velbeVo.Dal.Models
{
    public partial class TravellerSearch_Result
    {
        public int trCode { get; set; }
        public string trTitle { get; set; }
        public string trLastName { get; set; }
        public string trFirstName { get; set; }
        public string trCompanyName { get; set; }
        public string trPostCode { get; set; }
        public string trAddress1 { get; set; }
        public string trAddress2 { get; set; }
        public string trAddress3 { get; set; }
        public string trAddress4 { get; set; }
        public string trEmailAddress { get; set; }
        public string trFileImportCode { get; set; }
        public Nullable<int> trClientGroup { get; set; }
        public Nullable<int> trPreviousEnqs { get; set; }
        public string cgOrganisationName { get; set; }
        public string HighlightCss { get; set; }
        public string trAddress { get; set; }
        /// <summary>
        /// These three are non-nullable ints, so they read 0 when unset, unlike the nullable
        /// trClientGroup and trPreviousEnqs above.
        /// </summary>
        public int trClientGroupCode { get; set; }
        public int trPreviousEnquiriesFrom { get; set; }
        public int trPreviousEnquiriesTo { get; set; }
        public string trFiveStarCode { get; set; }


    }
}
