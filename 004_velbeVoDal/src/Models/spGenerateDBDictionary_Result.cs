/*
 * Row shape for the results of spGenerateDBDictionary: each row names a table, an attribute, its
 * data type, nulls, keys and a referenced table.
 */
namespace velbeVo.Dal.Models
{
    public class spGenerateDBDictionary_Result
    {
        public string Table { get; set; }
        public string Attribute { get; set; }
        public string DataType { get; set; }
        /// <summary>
        /// Allow_Nulls_ is a nullable int, while PKey_ and FKey_ are plain ints that read as 0 when
        /// unset.
        /// </summary>
        public int? Allow_Nulls_ { get; set; }
        public int PKey_ { get; set; }
        public int FKey_ { get; set; }
        public string Ref_Table { get; set; }
    }
}
