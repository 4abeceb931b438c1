/*
 * A flat white-label row with name, nullable language code, URL, status and lcName text.
 */
using System;

namespace velbeVo.Dal.Models
{
    public partial class V_WhiteLabels
    {
        public int wlCode { get; set; }
        public string wlName { get; set; }
        public Nullable<int> wlLanguageCode { get; set; }
        public string wlURL { get; set; }
        public string wlStatus { get; set; }
        public string lcName { get; set; }
    }
}
