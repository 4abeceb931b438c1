/*
 * Declares four get-only members: a SearchFields string list and three strings, Searcher, Indexer
 * and DataItemName.
 */
using System.Collections.Generic;

namespace velbeVo.SearchLibrary.Solr.Services
{
    public interface IItemLuceneConstants
    {
        List<string> SearchFields { get; }

        string Searcher { get; }

        string Indexer { get; }

        string DataItemName { get; }
    }

}
