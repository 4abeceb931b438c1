using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{

    /// <summary>
    /// Rules come from BlackEmailTypeMetaData and apply only where its property names match these.
    /// </summary>
    [MetadataType(typeof(BlackEmailTypeMetaData))]
    public class EmailsBlackList
    {
        public int blId { get; set; }
        public string blEmail { get; set; }

        public string blStatus { get; set; }
    }

    public class BlackEmailTypeMetaData
    {
        [ScaffoldColumn(true)]
        public int blId{ get; set; }

        /// <summary>
        /// Required and capped at 255 characters; the email format itself is not checked here.
        /// </summary>
        [DisplayName("Email")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(255, ErrorMessage = "Must not exceed 255 characters")]
        public string blEmail { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string blStatus { get; set; }
    }
}
