/*
 * Flat holder for an email template row: code, nullable source code, status, language, subject,
 * template text, selection key and two source description fields.
 */
using System.Web;

namespace velbeVo.Models
{
    public class EmailTemplatesEntity
    {
        public int ID { get; set; }
        public string etCode { get; set; }
        public int? etSoCode { get; set; }
        public string etStatus { get; set; }
        public string etSoDescription { get; set; }
        public string SelectKey { get; set; }
        public string etTemplate { get; set; }
        public string etLanguage { get; set; }
        public string etSubject { get; set; }
        public string soDescription { get; set; }
    }
}
