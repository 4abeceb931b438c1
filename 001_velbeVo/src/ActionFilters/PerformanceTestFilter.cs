/*
 * Times each MVC action and logs the elapsed milliseconds with its controller and action at debug
 * level. OnActionExecuting starts a stopwatch and stores it in the request's HttpContext.Items,
 * and OnActionExecuted reads it back, stops it and passes the time to Log.
 */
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
    public class PerformanceTestFilter : ActionFilterAttribute
    {
        private const string StopWatchKey = "PerformanceTestFilter.StopWatch";

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // Relies on OnActionExecuting having stored the stopwatch first, because the cast has
            // no null check.
            var stopWatch = (Stopwatch)filterContext.HttpContext.Items[StopWatchKey];
            stopWatch.Stop();
            // Stopping here covers only the action body, not the rendering of its result.
            var executionTime = stopWatch.ElapsedMilliseconds;
            Log(filterContext.RouteData, executionTime);
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Each request gets its own stopwatch so it measures from zero and is not shared
            // with other requests.
            var stopWatch = new Stopwatch();
            filterContext.HttpContext.Items[StopWatchKey] = stopWatch;
            stopWatch.Start();
        }

        private void Log(RouteData routeData, long executionTime)
        {
            var controller = routeData.Values["controller"];
            var action = routeData.Values["action"];
            // A 120 ms Home/Index call logs "120 - controller:Home action:Index".
            LoggingManager.Debug(string.Format("{0} - controller:{1} action:{2}", executionTime, controller, action));
        }

    }
}
