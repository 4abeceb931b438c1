// Stands in for SolrNet and the Solr server: paging, sorting, filtering and facet options of a query.
using System.Collections.Generic;

namespace SolrNet
{
    public enum Order
    {
        ASC,
        DESC
    }

    public class SortOrder
    {
        public SortOrder(string fieldName, Order order)
        {
            FieldName = fieldName;
            Order = order;
        }

        public string FieldName { get; }

        public Order Order { get; }
    }

    /// <summary>Where a page starts: a row offset.</summary>
    public abstract class StartOrCursor
    {
        public class Start : StartOrCursor
        {
            public Start(int row)
            {
                Row = row;
            }

            public int Row { get; }
        }
    }

    /// <summary>Counts per value of a field over the matched documents, the largest counts first.</summary>
    public class SolrFacetFieldQuery
    {
        public SolrFacetFieldQuery(string field)
        {
            Field = field;
        }

        public string Field { get; }

        /// <summary>How many values to return; Solr's default is 100, a negative number means all.</summary>
        public int? Limit { get; set; }
    }
}

namespace SolrNet.Commands.Parameters
{
    public class QueryOptions
    {
        /// <summary>Rows per page; Solr returns 10 when it is not set.</summary>
        public int? Rows { get; set; }

        public StartOrCursor StartOrCursor { get; set; }

        public int? Start
        {
            get => (StartOrCursor as StartOrCursor.Start)?.Row;
            set => StartOrCursor = value == null ? null : new StartOrCursor.Start(value.Value);
        }

        public ICollection<SortOrder> OrderBy { get; set; }

        /// <summary>Further queries every returned document must match as well.</summary>
        public ICollection<AbstractSolrQuery> FilterQueries { get; set; }

        /// <summary>The fields to fill in the returned documents; all when empty or "*".</summary>
        public ICollection<string> Fields { get; set; }

        public FacetParameters Facet { get; set; }

        /// <summary>Request parameters such as the response format; they do not change the result here.</summary>
        public IEnumerable<KeyValuePair<string, string>> ExtraParams { get; set; }
    }

    public class FacetParameters
    {
        public ICollection<SolrFacetFieldQuery> Queries { get; set; }
    }
}
