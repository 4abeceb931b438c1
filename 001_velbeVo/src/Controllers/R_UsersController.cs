/*
 * Provides authorized Web API endpoints over the Users table: a filtered search limited to five
 * results and two actions that change users' usBuddy values. Each action opens its own
 * velbeVoLazyDisabledEntities context. The search and PostUsers log any exception and return null.
 * UpdatingSelectedBuddy returns Success or Failure, also writes a tracking record, stamps the
 * related enquiry's dates and passes that enquiry to the Solr service.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using velbeVo.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace velbeVo.Controllers
{
    [System.Web.Http.Authorize]
    public class R_UsersController : ApiController
    {
        /// <summary>
        /// Searches users with a URL-encoded filter parsed by SqlFilter.Parameterize.
        /// </summary>
        public List<User> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get Users List of paramValue:" + paramValue);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    string cri = HttpUtility.UrlDecode(paramValue);
                  
                    // Take(5) comes after AsQueryable on the raw query results, so every matching
                    // row is read from the database before the first five are kept; with no ORDER
                    // BY, which five are kept is not fixed.
                    var UsersList = db.Users.SqlQuery("SELECT DISTINCT * FROM Users  WHERE " + SqlFilter.Parameterize(cri, out var filterParameters, typeof(User)) + " ", filterParameters).AsQueryable().Take(5).ToList();

                    return UsersList;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        public User PostUsers(String buddyValue)
        {
            try
            {
                LoggingManager.Info("PostUsers");
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    string decodedBuddy = HttpUtility.UrlDecode(buddyValue);
                    // A null decoded value is bound as an empty string, so the parameter always
                    // has a value.
                    return db.Users.SqlQuery("UPDATE Users SET usBuddy = ''  WHERE usBuddy = @buddy ", new SqlParameter("@buddy", decodedBuddy ?? string.Empty)).AsQueryable().FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Sets usBuddy on the user whose usCode equals userCode, then writes a tracking record
        /// against enqRef and stamps that enquiry; an unknown userCode still gets the tracking
        /// record and the enquiry update.
        /// </summary>
        [System.Web.Http.HttpPost]
        public String UpdatingSelectedBuddy(String selectedBuddy,String userCode,String enqRef)
        {
            try
            {
                LoggingManager.Info("Entering into UpdatingSelectedBuddy method");
                LoggingManager.Info("selectedBuddy"+selectedBuddy+ "userCode" + userCode + "enqRef" + enqRef);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    var userDetails = db.Users.FirstOrDefault(x => x.usCode == userCode);
                    if (userDetails != null)
                    {
                        userDetails.usBuddy = selectedBuddy;
                       
                        // This save is committed at once, so the buddy change persists even if the
                        // later save fails.
                        db.SaveChanges();
                    }
                    // trenCode is taken from enqRef through Utilities.ConvertToInt, and the
                    // description is built from both codes.
                    TrackingRecord tr = new TrackingRecord()
                    {
                        trenCode = Utilities.ConvertToInt(enqRef),
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trUserCode = userCode,
                        trDescription =  selectedBuddy+ "selected his/her buddy as" + userCode,
                        trStatus = "L",                     
                    };
                    db.TrackingRecords.Add(tr);

                    // enCode is compared as text with enqRef. A match gets last-actioned set to
                    // now and next action two hours later; for example, a call at 09:15 sets the
                    // next action to 11:15.
                    var enquiry = db.Enquiries.FirstOrDefault(x => x.enCode.ToString() == enqRef);

                    if (enquiry != null)
                    {
                        enquiry.enEDDateLastActioned = DateTime.Now;
                        enquiry.enEDDateNextAction = DateTime.Now.AddHours(2);
                    }

                    db.SaveChanges();

                    // The Solr service is called only after the second save succeeds and only when
                    // an enquiry matched.
                    if (enquiry != null)
                    {
                        var service = new ContinuousService.Common.Entities.SolrService();
                        service.AddEnquiry(enquiry.enCode);
                    }
                    TrackingAPI.InsertTrackingRecord("Selected His/Her Buddy As", new Dictionary<string, string> { { "User", userCode }, { "SelectedBuddy", selectedBuddy } });
                    return "Success";
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Only entity validation errors are caught here: each failing property and its
                // message go to Trace and the log, then Failure is returned, and any other
                // exception reaches the caller.
                foreach (var entityValidationErrors in ex.EntityValidationErrors)
                {
                    foreach (var error in entityValidationErrors.ValidationErrors)
                    {
                        Trace.TraceInformation("Property: {0} Error: {1}", error.PropertyName, error.ErrorMessage);
                        LoggingManager.Info("validation Property Name:" + error.PropertyName);
                        LoggingManager.Info("validation Error Message:" + error.ErrorMessage);
                    }
                }
                return "Failure";
            }
        }
    }
}
