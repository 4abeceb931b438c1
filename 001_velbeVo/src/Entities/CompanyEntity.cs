/*
 * Pairs a company name with an optional client group code.
 */
namespace velbeVo.Entities
{
    public class CompanyEntity
    {
        public string ClCompanyName { get; set; }
        public int? ClClientGroup { get; set; }
    }
}
