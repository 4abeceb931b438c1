/*
 * Supplies fixed search settings through IItemLuceneConstants: three searchable fields plus the
 * searcher, indexer and data item names, each a read-only property.
 */
namespace velbeVo.SearchLibrary.Solr.Services
{
    #region

    using System.Collections.Generic;

    #endregion

    public class EnquiryLuceneConstants : IItemLuceneConstants
    {
        public List<string> SearchFields { get; } = new List<string> { "ProductName", "Description", "Details" };

        public string Searcher { get; } = "ProductsSearcher";

        public string Indexer { get; } = "ProductsIndexer";

        public string DataItemName { get; } = "Products";
    }
}
