using System.Linq;
using System.Web;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The Role cookie that sign-in sets and the screens check. Global.asax removes it unless it
    /// names one of the signed-in user's roles.
    /// </summary>
    internal static class RoleCookie
    {
        /// <summary>True when the request's Role cookie names one of these roles.</summary>
        public static bool IsOneOf(HttpRequestBase request, params string[] roles)
        {
            var cookie = request.Cookies["Role"];
            return cookie != null && roles.Contains(HttpUtility.HtmlEncode(cookie.Values[0]));
        }
    }
}
