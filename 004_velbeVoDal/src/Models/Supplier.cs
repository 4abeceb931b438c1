/*
 * Holds a supplier's name, status and contact details, with validation and display rules in
 * SupplierMetaData.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// The buddy class gives its attributes to the members of the same name here, so a rule that is
    /// renamed on one side but not the other no longer applies.
    /// </summary>
    [MetadataType(typeof(SupplierMetaData))]
    public class Supplier
    {
        public int suCode { get; set; }
        public string suDescripton { get; set; }
        public string suStatus { get; set; }
        public string suEmailAddress { get; set; }
        public string suFaxNo { get; set; }
        public string suCountry { get; set; }
        public string suCity { get; set; }
    }

    /// <summary>
    /// Holds attributes only; member names must match Supplier exactly, including the suDescripton
    /// spelling.
    /// </summary>
    public class SupplierMetaData
    {
        /// <summary>
        /// Has no attributes, so the code field is neither labelled nor checked.
        /// </summary>
        public int suCode { get; set; }

        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string suDescripton { get; set; }

        /// <summary>
        /// Required, one character long and matched as a whole against D, L or I, so for example X
        /// or LL is rejected.
        /// </summary>
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string suStatus { get; set; }

        /// <summary>
        /// Only a length limit of 25 applies here: no format check and no Required, so an empty or
        /// malformed value passes.
        /// </summary>
        [DisplayName("eMail Address")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string suEmailAddress { get; set; }

        [DisplayName("Fax No")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string suFaxNo { get; set; }

        [DisplayName("Country")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string suCountry { get; set; }

        [DisplayName("City")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string suCity { get; set; }
    }
}
