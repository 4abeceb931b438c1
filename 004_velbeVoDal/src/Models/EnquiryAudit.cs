/*
 * Describes one audited field change: the kind of change, the schema, table and key it applies to,
 * the field with its old and new values as text, and when, by whom and from which application it
 * was made.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class EnquiryAudit
    {
        public int ID { get; set; }
        public string Type { get; set; }
        public string TableSchema { get; set; }
        public string TableName { get; set; }
        public string PK { get; set; }
        /// <summary>
        /// A string here, whereas Enquiry.enCode is an int.
        /// </summary>
        public string enCode { get; set; }
        public string enEDUserAssigned { get; set; }
        public string FieldName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string UserName { get; set; }
        public string Application { get; set; }
    }
}
