/*
 * Groups a search input, a result count, display filters and a list of enquiries. The constructor
 * creates the filters object and an empty list, so only the input starts null, and nothing keeps
 * the count equal to the list's length.
 */
using System.Collections.Generic;

namespace velbeVo.SearchLibrary.Solr.Entities
{
    public class EnquirySearchResultsEntity
    {
        public EnquirySearchResultsEntity()
        {
            EnquirySearchPageDisplayFiltersEntity = new EnquirySearchPageDisplayFiltersEntity();
            EnquirySearchResults = new List<EnquirySolrEntity>();
        }
        public EnquirySearchInputEntity EnquirySearchInputEntity { get; set; }

        public int SearchResultsEnquiriesCount { get; set; }

        public EnquirySearchPageDisplayFiltersEntity EnquirySearchPageDisplayFiltersEntity { get; set; }

        public IList<EnquirySolrEntity> EnquirySearchResults { get; set; }
    }
}
