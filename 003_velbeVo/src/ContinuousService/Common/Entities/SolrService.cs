using velbeVo.Common;
using velbeVo.SearchLibrary.Solr.Services;
using System;

namespace velbeVo.ContinuousService.Common.Entities
{
    public class SolrService
    {
        /// <summary>
        /// Add/update an enquiry to Solr's index
        /// </summary>
        public void AddEnquiry(int enCode)
        {
            // Any indexing failure is logged and swallowed, so the caller cannot tell whether the
            // enquiry reached the index.
            try
            {
                var solrService = new EnquirySolrService();
                solrService.IndexSingleEnquiry(enCode);
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Unexpected error occured loading enquiry to Solr");
                LoggingManager.Error(ex);
            }
        }
    }
}
