/*
 * A flat source row with description, status, affiliate, language and sort field.
 */
namespace velbeVo.Dal.Models
{
    public partial class V_Sources
    {
        public int soCode { get; set; }
        public string soDescription { get; set; }
        public string soStatus { get; set; }
        public string soAffiliate { get; set; }
        public int? lcID{get;set;}
        public string lcName { get; set; }
        public string sortfield { get; set; }
        /// <summary>
        /// These three flags are strings, not bools, so any check on them compares text.
        /// </summary>
        public string IsPrioritySource { get; set; }
        public string IsReadOnly { get; set; }
        public string IsApproved { get; set; }
    }
}
