// Stands in for SolrNet and the Solr server: one page of query results.
using System.Collections.Generic;

namespace SolrNet
{
    public class SolrQueryResults<T> : List<T>
    {
        /// <summary>All documents matched, not only those on this page.</summary>
        public int NumFound { get; set; }

        /// <summary>Per faceted field, each value with the number of matched documents holding it.</summary>
        public IDictionary<string, ICollection<KeyValuePair<string, int>>> FacetFields { get; set; } =
            new Dictionary<string, ICollection<KeyValuePair<string, int>>>();
    }
}
