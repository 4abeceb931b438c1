/*
 * Sets checks for DeadReason: the reason is required and capped at 255 characters, and the status
 * must be exactly one capital L, D or I. The code carries only a scaffold flag.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class DeadReasonMetaData
    {
        [ScaffoldColumn(true)]
        public int drCode { get; set; }

        [DisplayName("Reason")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(255, ErrorMessage = "Must not exceed 255 characters")]
        public string drReason { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string drStatus { get; set; }
    }
}
