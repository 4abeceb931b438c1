/*
 * Labels and validation that WhiteLabel picks up through matching property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class WhiteLabelMetaData
    {
        [ScaffoldColumn(true)]
        public int wlCode { get; set; }
        /// <summary>
        /// Required, with at most 50 characters.
        /// </summary>
        [DisplayName("Name")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(50, ErrorMessage = "Must not exceed 25 characters")]
        public string wlName { get; set; }
        [DisplayName("Language")]
        public Nullable<int> wlLanguageCode { get; set; }
        /// <summary>
        /// Required, with at most 50 characters; there is no URL format check.
        /// </summary>
        [DisplayName("URL")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(50, ErrorMessage = "Must not exceed 25 characters")]
        public string wlURL { get; set; }
        /// <summary>
        /// Required, one character, and the whole value must be D, L or I.
        /// </summary>
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string wlStatus { get; set; }

        /// <summary>
        /// Only a label is set for the navigation collection; no validation applies to it.
        /// </summary>
        [DisplayName("Email Template")]
        public virtual ICollection<EmailTemplate> EmailTemplates { get; set; }
    }
}
