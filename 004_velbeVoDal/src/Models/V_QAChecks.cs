/*
 * A QA check row: the codes, creator and a nullable creation date, two nullable numeric results
 * and three explanations. These are followed by dis-prefixed strings held as plain text.
 */
using System;

namespace velbeVo.Dal.Models
{
    public partial class V_QAChecks
    {
        public int qaCode { get; set; }
        public string qaenCode { get; set; }
        public Nullable<System.DateTime> qaCreatedDate { get; set; }
        public string qaUserCode { get; set; }
        public string usDescription { get; set; }
        /// <summary>
        /// These are nullable ints. The dis-prefixed class and word strings below are separate
        /// values, and nothing in this type derives them from these numbers.
        /// </summary>
        public Nullable<int> qaSLAMet { get; set; }
        public Nullable<int> qaRequirementsMet { get; set; }
        public string qaSLAMetExplanation { get; set; }
        public string qaComplianceExplanation { get; set; }
        public string qaRequirementsMetExplanation { get; set; }
        public string disCreatedDate { get; set; }
        public string disSLAMetClass { get; set; }
        public string disSLAMetWord { get; set; }
        public string disComplianceClass { get; set; }
        public string disComplianceWord { get; set; }
        public string disRequirementsMetClass { get; set; }
        public string disRequirementsMetWord { get; set; }
    }
}
