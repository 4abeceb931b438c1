/*
 * Entity for one outgoing email record. It holds addresses, subject, body, an enquiry reference,
 * draft and action flags stored as ints, the send date and a failure count, with its attachments
 * held as EmailSendAttachment rows.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class EmailSend
    {
        public EmailSend()
        {
            // Starts as an empty set so attachments can be added to a new entity without a null
            // check.
            EmailSendAttachments = new HashSet<EmailSendAttachment>();
        }

        public int ID { get; set; }
        public string seFrom { get; set; }
        public string seDisplayTo { get; set; }
        public string seTo { get; set; }
        public string seCC { get; set; }
        public string seBCC { get; set; }
        public string seSubject { get; set; }
        public string seBody { get; set; }
        public string seAttachments { get; set; }
        public int? seEnquiryRef { get; set; }
        public int seDraft { get; set; }
        public int seActionRequired { get; set; }
        public string seUserAssigned { get; set; }
        public DateTime? seDateSent { get; set; }
        public int? seFailureCount { get; set; }

        public virtual ICollection<EmailSendAttachment> EmailSendAttachments { get; set; }
    }
}
