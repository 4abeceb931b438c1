/*
 * Pairs a stored outgoing email record with a list of attachment blob path strings.
 */
using velbeVo.Dal.Models;
using System.Collections.Generic;
using System.Web;

namespace velbeVo.Models
{
    public class EmailViewModel
    {
        public EmailSend emailRecord { get; set; }
        public List<string> parentMailAttachmentBlobPaths { get; set; }
    }
}
