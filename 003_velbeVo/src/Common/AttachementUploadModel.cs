using System.IO;

namespace velbeVo.Common
{
    /// <summary>
    /// One file to be stored as a blob: its name (also the blob's name) and its content.
    /// ContentId is the inline id a received mail gave the attachment, if any.
    /// </summary>
    public class AttachementUploadModel
    {
        public string ContentId { get; set; }
        public string FileName { get; set; }
        public MemoryStream MemoryBytes { get; set; }
    }
}
