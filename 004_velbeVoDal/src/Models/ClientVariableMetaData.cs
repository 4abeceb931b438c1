/*
 * Lists the checks for ClientVariable's properties, which reach that class through its
 * MetadataType attribute by matching names. The class also derives from ClientVariable and
 * declares its same-named properties afresh.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace velbeVo.Dal.Models
{
    public class ClientVariableMetaData : ClientVariable
    {
        [ScaffoldColumn(true)]
        public int cvId { get; set; }

        [DisplayName("API Feild Name")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(250, ErrorMessage = "Must not exceed 250 characters")]
        public string cvFieldName { get; set; }

        [DisplayName("Tag Name")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(150, ErrorMessage = "Must not exceed 150 characters")]
        public string cvTag { get; set; }

        /// <summary>
        /// Required but uncapped, so a description of any length passes here.
        /// </summary>
        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        public string cvDescription { get; set; }

        /// <summary>
        /// Accepts exactly one capital L, D or I.
        /// </summary>
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string cvStatus { get; set; }
    }
}
