/*
 * A dead-reason row with code, text, status, and two StatusStart/StatusEnd strings.
 */
namespace velbeVo.Dal.Models
{
    public partial class V_DeadReasons
    {
        public int drCode { get; set; }
        public string drReason { get; set; }
        public string drStatus { get; set; }
        public string StatusStart { get; set; }
        public string StatusEnd { get; set; }
    }

}
