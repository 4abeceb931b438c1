using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// Validation attributes come from ApartmentTypeMetaData and apply by matching property names,
    /// so renames must be made in both classes.
    /// </summary>
    [MetadataType(typeof(ApartmentTypeMetaData))]
    public class ApartmentType
    {
        public ApartmentType()
        {
            // Starts with an empty set, so Enquiries is never null on a new instance.
            this.Enquiries = new HashSet<Enquiry>();
        }
    
        public int atCode { get; set; }
        public string atDescription { get; set; }
        public string atStatus { get; set; }
    
        public virtual ICollection<Enquiry> Enquiries { get; set; }
    }

    public class ApartmentTypeMetaData
    {
        [ScaffoldColumn(true)]
        public int atCode { get; set; }
    
        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string atDescription { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage="Invalid Entry must be L D or I")]
        public string atStatus { get; set; }
    }
}
