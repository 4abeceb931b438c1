/*
 * Declares validation and display rules for a budget category's code, description and status. The
 * attributes act on any class that names this type through MetadataType, matched by property name,
 * so these properties hold no data themselves.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class BudgetCategoryMetaData
    {
        [ScaffoldColumn(true)]
        public int bcCode { get; set; }

        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string bcDescription { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string bcStatus { get; set; }
    }
}
