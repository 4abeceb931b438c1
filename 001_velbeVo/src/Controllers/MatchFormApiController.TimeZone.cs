/*
 * Saves a time zone description as a new UserTimeZone row with status "L" and returns its code, or
 * null on failure.
 */
using velbeVo.Common;
using velbeVo.Dal.Models;
using velbeVo.Models;
using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolrNet;
using System;
using System.Data.Entity;
using System.Net.Http;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;


namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {
        #region Functions
        private int? AddTimeZone(string timeZone)
        {
            LoggingManager.Info("entered into AddTimeZone");
            try
            {
                using (velbeVoEntities db = new velbeVoEntities())
                {
                    // No lookup comes before the insert, so repeated calls with the same text add
                    // separate rows.
                    UserTimeZone _timeZone = new UserTimeZone() { tzDescription = timeZone, tzStatus = "L" };
                    db.UserTimeZones.Add(_timeZone);
                    db.SaveChanges();
                    // Read after SaveChanges so the returned code matches the saved entity.
                    return _timeZone.tzCode;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in AddTimeZone with exception" + ex);
            }
            // Reached only after an exception has been logged, so callers must treat null as
            // failure.
            return default(int?);
        }
        #endregion
    }
}
