/*
 * A flat email-template row: code, language, subject, body, description and status. It also
 * carries the source and language names and two select-key strings as plain text. It has no
 * navigation properties, so nothing here loads related objects.
 */
using System;

namespace velbeVo.Dal.Models
{

    public partial class V_EmailTemplates
    {
        public int ID { get; set; }
        public string etCode { get; set; }
        public string etLanguage { get; set; }
        public string etSubject { get; set; }
        public string etTemplate { get; set; }
        public string etDescription { get; set; }
        public string etStatus { get; set; }
        public Nullable<int> etLanguageCode { get; set; }
        public string etTemplateType { get; set; }
        /// <summary>
        /// etIsMaster is a nullable bool, so null is stored separately from false.
        /// </summary>
        public Nullable<bool> etIsMaster { get; set; }
        public Nullable<int> etSoCode { get; set; }
        public string soDescription { get; set; }
        public string lcName { get; set; }
        public string SelectKey { get; set; }
        public string SelectSourceKey { get; set; }
    }
}
