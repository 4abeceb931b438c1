/*
 * A language row with an id, code, name, culture code and ISO639 text.
 */
namespace velbeVo.Dal.Models
{
    public partial class V_LanguageCodes
    {
        public int lcID { get; set; }
        public string lcCode { get; set; }
        public string lcName { get; set; }
        public string lcCultureCode { get; set; }
        public string lcISO639 { get; set; }
    }
}
