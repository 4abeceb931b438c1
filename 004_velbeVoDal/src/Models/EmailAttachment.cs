/*
 * Entity for one email attachment file, holding its full path, relative path and file name, linked
 * to its Email by the nullable emailID.
 */
namespace velbeVo.Dal.Models
{
    public class EmailAttachment
    {
        public int ID { get; set; }
        public int? emailID { get; set; }
        public string AttachmentsFullPath { get; set; }
        public string AttachmentsRelativePath { get; set; }
        public string AttachmentsFileName { get; set; }

        public virtual Email Email { get; set; }
    }
}
