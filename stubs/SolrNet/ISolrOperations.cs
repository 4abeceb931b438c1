// Stands in for SolrNet and the Solr server: the operations on an index of T documents.
using System.Collections.Generic;
using SolrNet.Commands.Parameters;

namespace SolrNet
{
    public interface ISolrOperations<T>
    {
        /// <summary>Adds the document, replacing any document with the same unique key.</summary>
        void Add(T doc);

        void AddRange(IEnumerable<T> docs);

        /// <summary>Deletes the documents with these unique keys.</summary>
        void Delete(IEnumerable<string> ids);

        /// <summary>Deletes every document that the query matches.</summary>
        void Delete(AbstractSolrQuery query);

        void Commit();

        /// <summary>The first 10 matched documents.</summary>
        SolrQueryResults<T> Query(AbstractSolrQuery query);

        SolrQueryResults<T> Query(AbstractSolrQuery query, QueryOptions options);
    }
}
