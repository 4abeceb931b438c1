using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(BudgetCategoryMetaData))]
    public partial class BudgetCategory
    {
        /// <summary>
        /// Starts with an empty set, so Enquiries is never null on a newly built instance.
        /// </summary>
        public BudgetCategory()
        {
            this.Enquiries = new HashSet<Enquiry>();
        }

        public int bcCode { get; set; }
        public string bcDescription { get; set; }
        public string bcStatus { get; set; }

        public virtual ICollection<Enquiry> Enquiries { get; set; }
    }
}
