/*
 * A flat country row with a nullable time-zone code and its tzDescription as plain text.
 */
using System;

namespace velbeVo.Dal.Models
{
    public partial class V_Countries
    {
        public int coCode { get; set; }
        public string coName { get; set; }
        public string coStatus { get; set; }
        public Nullable<int> coTimeZoneCode { get; set; }
        public string tzDescription { get; set; }
    }
}
