/*
 * Sets labels and checks for CodedNote: the description is required and up to 25 characters, and
 * the status is required as one capital L, D or I.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class CodedNoteMetaData
    {
        [ScaffoldColumn(true)]
        public int cnCode { get; set; }

        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string cnDescription { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string cnStatus { get; set; }

        /// <summary>
        /// Despite the property name, this field is labelled Note Text; it is optional and up to
        /// 254 characters.
        /// </summary>
        [DisplayName("Note Text")]
        [StringLength(254, ErrorMessage = "Must not exceed 254 characters")]
        public string cnNoteFlag { get; set; }
    }
}
