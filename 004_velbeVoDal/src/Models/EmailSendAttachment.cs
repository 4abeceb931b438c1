/*
 * Entity for one file attached to an EmailSend row, holding full path, relative path and file
 * name, linked through the nullable seID.
 */
namespace velbeVo.Dal.Models
{
    public class EmailSendAttachment
    {
        public int ID { get; set; }
        public int? seID { get; set; }
        public string seAttachmentsFullPath { get; set; }
        public string seAttachmentsRelativePath { get; set; }
        public string seAttachmentsFileName { get; set; }

        public virtual EmailSend EmailSend { get; set; }
    }
}
