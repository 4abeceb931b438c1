using velbeVo.Common;
using System.Data.Entity;
using System.Diagnostics;
using System.Data.Entity.Infrastructure;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace velbeVo.ActionFilters
{
    /// <summary>
    /// Wraps only the action method, so the logged time covers the action and excludes result
    /// (view) execution, which runs after OnActionExecuted.
    /// </summary>
    public class PerformanceTestFilter : ActionFilterAttribute
    {
        readonly Stopwatch _stopWatch = new Stopwatch();

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            _stopWatch.Stop();
            var executionTime = _stopWatch.ElapsedMilliseconds;
            Log(filterContext.RouteData, executionTime);
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Reset before Start so each request measures from zero rather than adding to the
            // previous request's elapsed time.
            _stopWatch.Reset();
            _stopWatch.Start();
        }

        private void Log(RouteData routeData, long executionTime)
        {
            // Entries show blank names when the route has no controller or action values.
            var controller = routeData.Values["controller"];
            var action = routeData.Values["action"];
            LoggingManager.Debug(string.Format("{0} - controller:{1} action:{2}", executionTime, controller, action));
        }

    }
}
