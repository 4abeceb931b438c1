/*
 * Supplies labels and checks for City's properties, matched by name: the description is required
 * and capped at 100 characters, and the status is required and one character long.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class CityMetaData
    {
        [ScaffoldColumn(true)]
        public int ciCode { get; set; }

        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(100, ErrorMessage = "Must not exceed 100 characters")]
        public string ciDescription { get; set; }

        public Nullable<int> ciCountryCode { get; set; }

        /// <summary>
        /// No pattern limits the status letter here, so any single non-blank character passes.
        /// </summary>
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        public string ciStatus { get; set; }

        [DisplayName("Country")]
        public virtual Country Country { get; set; }
    }
}
