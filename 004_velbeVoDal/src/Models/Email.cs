/*
 * Holds one email record: sender, recipients, subject, body, received and viewed times, the linked
 * enquiry id and attachment data.
 */
using velbeVo.Helpers;
using System;
using System.Collections.Generic;
using velbeVo.Models;

namespace velbeVo.Dal.Models
{
    public partial class Email
    {
        /// <summary>
        /// Only EmailAttachments is created here; the two List properties stay null until they are
        /// assigned.
        /// </summary>
        public Email()
        {
            this.EmailAttachments = new HashSet<EmailAttachment>();
        }

        public int ID { get; set; }
        public string EmailID { get; set; }
        public string Action { get; set; }
        public string CameFrom { get; set; }
        public string DisplayFrom { get; set; }
        public string SentTo { get; set; }
        public string DisplayTo { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string Subject { get; set; }
        public Nullable<System.DateTime> DateTimeReceived { get; set; }
        public string Body { get; set; }
        public Nullable<int> velbeVoEnquiryID { get; set; }
        /// <summary>
        /// A plain string, kept apart from the attachment collections below.
        /// </summary>
        public string Attachments { get; set; }
        public Nullable<System.DateTime> DateTimeViewed { get; set; }
        public string ViewedUsers { get; set; }
        /// <summary>
        /// Null, false or true; nothing in this class folds null into false.
        /// </summary>
        public Nullable<bool> IsAutoResponded { get; set; }
        public virtual ICollection<EmailAttachment> EmailAttachments { get; set; }

        public List<EmailAttachmentEntity> EmailAttachmentEntities { get; set; }
        public List<velbeVo.Models.EmailAttachments> EmailAttachment { get; set; }
    }
}
