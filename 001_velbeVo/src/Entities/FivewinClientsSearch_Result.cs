/*
 * Carries one client search result as nine strings. Codes such as clFiveStarCode keep their exact
 * text, and unset fields read null.
 */
namespace velbeVo.Entities
{
	public class FivewinClientsSearch_Result
    {
        public string clLastName { get; set; }
        public string clFirstName { get; set; }
        public string clCompanyName { get; set; }
        public string clPostCode { get; set; }
        public string clAddress { get; set; }
        public string clEmailAddress { get; set; }
        public string clFileImportCode { get; set; }
        public string clClientGroupName { get; set; }
        public string clFiveStarCode { get; set; }
    }
}
