/*
 * Holds one value for a ClientVariable. The enquiry id is nullable, while cvdRefId always holds an
 * int, which is 0 when not set.
 */
using velbeVo.Dal.Models;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public partial class ClientVariableDetail
    {
        public int cvdId { get; set; }
        public int? cvdEnquiryId { get; set; }
        public string cvdFieldValue { get; set; }
        public int cvdRefId { get; set; }

        public virtual ClientVariable ClientVariable { get; set; }
    }
}
