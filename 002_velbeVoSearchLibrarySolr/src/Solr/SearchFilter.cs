namespace velbeVo.SearchLibrary.Solr.Solr
{
    /// <summary>
    /// The search filter type that screens import under the SearchFilter alias. No screen reads a
    /// member of it, so it declares none.
    /// </summary>
    public class SearchFilter
    {
    }
}
