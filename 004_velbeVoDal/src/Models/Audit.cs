using System;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// Plain record with no validation attributes; both dates are nullable and readers must handle
    /// missing values.
    /// </summary>
    public class Audit
    {

        public int auCode { get; set; }
        public string auUserCode { get; set; }
        public Nullable<System.DateTime> auTimeStamp { get; set; }
        public Nullable<System.DateTime> auDate { get; set; }
        public string auRecordType { get; set; }
        public string auFieldChanged_n { get; set; }
        public string auFieldChanged_t { get; set; }
        public string auOldValue { get; set; }
        public string auNewValue { get; set; }
        public string auComments { get; set; }
        
    }
}
