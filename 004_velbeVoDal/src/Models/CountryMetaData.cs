/*
 * Gives Country's properties their labels and checks: the name is required and at most 25
 * characters, and the status is required as a single capital L, D or I.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class CountryMetaData
    {
        [ScaffoldColumn(true)]
        public int coCode { get; set; }

        [DisplayName("Description")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string coName { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string coStatus { get; set; }

        /// <summary>
        /// Only labelled; null passes, so a country may have no time zone.
        /// </summary>
        [DisplayName("Country Time Zone")]
        public Nullable<int> coTimeZoneCode { get; set; }
    }
}
