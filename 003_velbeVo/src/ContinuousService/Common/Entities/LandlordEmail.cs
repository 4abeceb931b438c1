using velbeVo.Dal.Models;

namespace velbeVo.ContinuousService.Common.Entities
{
    /// <summary>
    /// Groups a stored email template with its recipient address and page name.
    /// </summary>
    public class LandlordEmail
    {
        public EmailTemplate EmailTemplate { get; set; }
        public string EmailAddress { get; set; }
        public string PageName { get; set; }
    }
}
