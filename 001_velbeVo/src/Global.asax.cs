using System.Configuration;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using SolrNet;
using velbeVo.ActionFilters;
using velbeVo.Common;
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
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { action = "Index", id = UrlParameter.Optional });
        }
    }
}
