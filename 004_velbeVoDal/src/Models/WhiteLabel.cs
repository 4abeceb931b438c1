/*
 * A white-label entity with code, name, language, URL and status, validated through
 * WhiteLabelMetaData. It links to email templates, two source collections, users and a language
 * code. The constructor starts all four collections as empty sets, so a new instance can take
 * children without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(WhiteLabelMetaData))]
    public partial class WhiteLabel
    {
        public WhiteLabel()
        {
            this.EmailTemplates = new HashSet<EmailTemplate>();
            this.Sources = new HashSet<Source>();
            this.Sources1 = new HashSet<Source>();
            this.Users = new HashSet<User>();
        }

        public int wlCode { get; set; }
        public string wlName { get; set; }
        public Nullable<int> wlLanguageCode { get; set; }
        public string wlURL { get; set; }
        public string wlStatus { get; set; }
    
        public virtual ICollection<EmailTemplate> EmailTemplates { get; set; }
        public virtual LanguageCode LanguageCode { get; set; }
        /// <summary>
        /// Sources and Sources1 are two separate collections of Source. Which foreign key each one
        /// follows is set by the model mapping, not by this class.
        /// </summary>
        public virtual ICollection<Source> Sources { get; set; }
        public virtual ICollection<Source> Sources1 { get; set; }
        public virtual ICollection<User> Users { get; set; }
    }
}
