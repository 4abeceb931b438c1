// Stands in for the sign-in service, which is not part of the shipment: signs a user from the Users
// table in with forms authentication and sets the Role and UserName cookies that the screens read.
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using velbeVo.Dal.Services;

namespace velbeVo.Controllers
{
    public class AccountController : Controller
    {
        /// <summary>The most privileged role wins where a user holds several.</summary>
        private static readonly string[] RoleOrder = { "SuperAdmin", "Admin", "Senior Manager" };

        [HttpGet]
        public ActionResult Login(string returnUrl)
        {
            return Form(returnUrl, null);
        }

        [HttpPost]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
            var roles = string.IsNullOrWhiteSpace(userName) ? new string[0] : UserService.Login(userName, password).ToArray();
            if (roles.Length == 0)
            {
                return Form(returnUrl, "Unknown user name or wrong password.");
            }

            var role = RoleOrder.FirstOrDefault(roles.Contains) ?? roles.OrderBy(x => x).First();
            FormsAuthentication.SetAuthCookie(userName, false);
            Response.Cookies.Add(new HttpCookie("Role", role));
            Response.Cookies.Add(new HttpCookie("UserName", userName));
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : Url.Content("~/"));
        }

        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            Response.Cookies.Add(new HttpCookie("Role") { Expires = DateTime.Now.AddDays(-1) });
            Response.Cookies.Add(new HttpCookie("UserName") { Expires = DateTime.Now.AddDays(-1) });
            return RedirectToAction("Login");
        }

        private ContentResult Form(string returnUrl, string error)
        {
            var html = "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>velbeVo sign in</h1>"
                       + (error == null ? "" : "<p class=\"error\">" + HttpUtility.HtmlEncode(error) + "</p>")
                       + "<form method=\"post\" action=\"" + Url.Action("Login") + "\">"
                       + "<input type=\"hidden\" name=\"returnUrl\" value=\"" + HttpUtility.HtmlAttributeEncode(returnUrl) + "\" />"
                       + "<label>User name <input name=\"userName\" /></label> "
                       + "<label>Password <input name=\"password\" type=\"password\" /></label> "
                       + "<button type=\"submit\">Sign in</button></form></body></html>";
            return Content(html, "text/html");
        }
    }
}
