/*
 * Entity for an email template, holding its code, language, subject, body, status, and language
 * and white-label links. A separate metadata class carries its display names and validation rules.
 * The MetadataType attribute ties the two together by property name, so frameworks that read it
 * apply those rules to EmailTemplate without attributes on the entity itself.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(EmailTemplatesMetaData))]
    public class EmailTemplate
    {
        public int ID { get; set; }
        public string etCode { get; set; }
        public string etLanguage { get; set; }
        public string etSubject { get; set; }
        public string etTemplate { get; set; }
        public string etStatus { get; set; }
        public int? etLanguageCode { get; set; }
        public int? etWhiteLabelCode { get; set; }
        public int? etSoCode { get; set; }
        public string etTemplateType { get; set; }
        public bool? etIsMaster { get; set; }
        public string etDescription { get; set; }

        public virtual LanguageCode LanguageCode { get; set; }
        public virtual WhiteLabel WhiteLabel { get; set; }

        /// <summary>
        /// Has no counterpart in the metadata class, so it gets no display name or validation.
        /// </summary>
        public string soDescription { get; set; }
    }


    public class EmailTemplatesMetaData
    {
        [ScaffoldColumn(true)]
        public int ID { get; set; }
        [DisplayName("Name or Code")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(300, ErrorMessage = "Must not exceed 300 characters")]
        public string etCode { get; set; }
        /// <summary>
        /// Attributes attach by name, so this int does not change the entity's int?, and Required
        /// rejects a null etSoCode.
        /// </summary>
        [DisplayName("etSoCode")]
        [Required(ErrorMessage = "This property is mandatory")]
        public int etSoCode { get; set; }
        [DisplayName("Language Text")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string etLanguage { get; set; }
        [DisplayName("Subject")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string etSubject { get; set; }
        [DisplayName("Template")]
        [UIHint("tinymce_full_compressed"), DataType(DataType.MultilineText)]
        [Required(ErrorMessage = "This property is mandatory")]
        public string etTemplate { get; set; }
        [DisplayName("Language used")]
        public int? etLanguageCode { get; set; }
        [DisplayName("White Label / Portal")]
        public int? etWhiteLabelCode { get; set; }
        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string etStatus { get; set; }
    }
}
