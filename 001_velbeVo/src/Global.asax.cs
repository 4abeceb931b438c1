using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using SolrNet;
using velbeVo.ActionFilters;
using velbeVo.Common;
using velbeVo.Dal.Services;
using velbeVo.SearchLibrary.Solr.Entities;

namespace velbeVo
{
    /// <summary>
    /// Starts the web application: logging, the search index, the MVC filter and routes, and the
    /// Web API routes.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            LoggingManager.Info("velbeVo web application starting");
            Startup.Init<EnquirySolrEntity>(ConfigurationManager.AppSettings["SolrUrl"]);
            GlobalFilters.Filters.Add(new PerformanceTestFilter());
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>The signed-in user's roles, read from the Users and UserRoles tables on every request.</summary>
        protected void Application_PostAuthenticateRequest()
        {
            if (User != null && User.Identity.IsAuthenticated)
            {
                Context.User = new GenericPrincipal(User.Identity, UserService.GetAllRolesOfUser(User.Identity.Name).ToArray());
            }

            // The Role cookie that the screens check counts only when it names one of the signed-in user's roles.
            var roleCookie = Request.Cookies["Role"];
            if (roleCookie != null && !(User != null && User.Identity.IsAuthenticated && User.IsInRole(roleCookie.Value)))
            {
                Request.Cookies.Remove("Role");
            }
        }
    }

    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            // Entities come back with their related rows attached (an email send and its attachments).
            config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
        }
    }

    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Dashboard", "", new { controller = "Partials", action = "Page1AdvancedSearchEnquiriesDashboard" });
            // The property note links mailed to landlords and clients (PropertiesController).
            routes.MapRoute("PropertyNotes", "Properties/{action}/{enqref}/{propertyId}/{token}", new { controller = "Properties" });
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });
        }
    }
}
