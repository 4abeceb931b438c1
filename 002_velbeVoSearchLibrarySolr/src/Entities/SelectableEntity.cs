/*
 * Pairs a DisplayText string with an integer Value, both freely settable.
 */
namespace velbeVo.SearchLibrary.Solr.Entities
{
    public class SelectableEntity
    {
        public string DisplayText { get; set; }
        public int Value { get; set; }
    }
}
