/*
 * A flat city row that carries coName as plain text beside the nullable country code.
 */
namespace velbeVo.Dal.Models
{
    public partial class V_Cities
    {
        public int ciCode { get; set; }
        public string ciDescription { get; set; }
        public int? ciCountryCode { get; set; }
        public string ciStatus { get; set; }
        public string coName { get; set; }
    }
}
