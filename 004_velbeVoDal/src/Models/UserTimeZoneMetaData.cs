/*
 * Labels and rules that UserTimeZone picks up through matching property names.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class UserTimeZoneMetaData
    {
        [ScaffoldColumn(true)]
        public int tzCode { get; set; }

        /// <summary>
        /// The description is optional, capped at 25 characters.
        /// </summary>
        [DisplayName("Time Zone")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string tzDescription { get; set; }

        /// <summary>
        /// No attributes beyond the label, so null is accepted.
        /// </summary>
        [DisplayName("Adjustment Time")]
        public int? tzAdjustmentTime { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string tzStatus { get; set; }
    }
}
