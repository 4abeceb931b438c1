/*
 * Flat data shape for one email: sender and recipient fields, subject and body, viewing details,
 * an optional enquiry id, and a list of attachment entities from the data-layer models namespace.
 */
using System;
using System.Collections.Generic;
using velbeVo.Dal.Models;

namespace velbeVo.Models
{
    public class EmailAttachments
    {

        public int ID { get; set; }

        public string EmailID { get; set; }

        public string Action { get; set; }

        public string CameFrom { get; set; }

        public string DisplayFrom { get; set; }

        public string SentTo { get; set; }

        public string Body { get; set; }

        public string DisplayTo { get; set; }

        public string CC { get; set; }

        public string BCC { get; set; }

        public string Subject { get; set; }

        public string ViewedUsers { get; set; }

        /// <summary>
        /// Both timestamps are nullable, so an email can lack a received or viewed time.
        /// </summary>
        public DateTime? DateTimeReceived { get; set; }

        public DateTime? DateTimeViewed { get; set; }

        public int? velbeVoEnquiryID { get; set; }

        public List<EmailAttachmentEntity> EmailAttachmentEntities{ get; set; }

        public string trDescription { get; set; }
    }
}
