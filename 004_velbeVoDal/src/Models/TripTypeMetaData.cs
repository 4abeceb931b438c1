/*
 * Supplies the labels and validation rules that TripType picks up by matching property names.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class TripTypeMetaData
    {
        [ScaffoldColumn(true)]
        public int tt_Id { get; set; }
        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string tt_Description { get; set; }
        /// <summary>
        /// RegularExpression must match the whole value, so "L" passes and "LL" fails. Empty and
        /// null skip the pattern check, and Required rejects them instead.
        /// </summary>
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string tt_Status { get; set; }
    }
}
