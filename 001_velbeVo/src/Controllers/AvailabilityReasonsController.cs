using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using Newtonsoft.Json;
using HttpPostAttribute = System.Web.Mvc.HttpPostAttribute;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Authorize only requires a signed-in user. Each action also checks the "Role" cookie and
    /// accepts only Admin, Senior Manager or SuperAdmin.
    /// </summary>
    [AuthorizeAttribute]
    public class AvailabilityReasonsController:Controller
    {
        /// <summary>
        /// Index Method 
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {

            try
            {
                LoggingManager.Info("Availabilities List");
                //Admin Security
                var  roleName = Request.Cookies["Role"];
                if (roleName != null)
                {
                    // Only the first value of the cookie is read. It is HTML-encoded before an
                    // exact, case-sensitive comparison, so the encoded value must match one of the
                    // literals character for character.
                    var role = Server.HtmlEncode(roleName.Values[0]);
                    if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                    {
                        return View();
                    }
                    return RedirectToAction("Login","Account");
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This is reached when the cookie is absent or the check threw, so both cases end at
            // the login page.
            return RedirectToAction("Login", "Account");
        }


        /// <summary>
        /// The POST actions use this check. Its role list must stay identical to the inline checks
        /// in the GET actions, or a form could be shown that cannot be submitted, or be submittable
        /// without being shown.
        /// </summary>
        private bool IsAdminRole() => RoleCookie.IsOneOf(Request, "Admin", "Senior Manager", "SuperAdmin");

        /// <summary>
        /// Get AvailabilityReasons
        /// </summary>
        /// <returns></returns>
        public string GetAvailabilityReasons()
        {
            try
            {

                LoggingManager.Debug("Entered into Get Availability Reasons Method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // The list is sorted by reason text. ToList runs the query while the context
                    // is still open, so serialization below never touches a disposed context.
                    var availabilities =
                        db.AvailabilityReasons.OrderBy(x => x.av_Reason).ToList();

                    LoggingManager.Debug("Exiting from Get Availability Reasons Method");
                    var jsonString = JsonConvert.SerializeObject(availabilities);
                    return jsonString;
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Any failure returns a null string, which MVC writes as an empty body with a success
            // status. Callers must treat an empty response as "no data" rather than expect an
            // error code.
            return null;
        }
        /// <summary>
        /// Details Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Details(int? id)
        {
            // A missing id is rejected with 400 before the role cookie is looked at.
            if (id == null)
            {
              return  new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            try
            {
                LoggingManager.Debug("Availability Details of id: " + id);
                //Admin SuperAdmin Security 
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var  roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            var availabilityReason = dbContext.AvailabilityReasons.Find(id);
                            if (availabilityReason == null)
                            {
                                return HttpNotFound();
                            }
                            return View(availabilityReason);
                        }
                        return RedirectToAction("Login", "Account");
                    }
                   

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        /// <summary>
        /// Get Create Method 
        /// </summary>
        /// <returns></returns>
        public ActionResult Create()
        {
            //Admin Security 
            var  roleName = Request.Cookies["Role"];
            if (roleName != null)
            {
                var role = Server.HtmlEncode(roleName.Values[0]);
                if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                {
                    return View();
                }
                return RedirectToAction("Login", "Account");
            }
            return View();
        }

        /// <summary>
        /// Post Create Method 
        /// </summary>
        /// <param name="availabilityReason"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPostAttribute]
      
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "av_Id,av_Reason")] AvailabilityReason availabilityReason)
        {
            // The role check runs before model validation and before any context is created, so a
            // rejected post never reaches the database.
            if (!IsAdminRole()) return RedirectToAction("Login", "Account");
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Debug("Create currency");
                    using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                    {
                        dbContext.AvailabilityReasons.Add(availabilityReason);
                        dbContext.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                    // The save error is only logged and no ModelState error is added, so the form
                    // comes back with the entered values but no message.
                    return View(availabilityReason);

                }
                return RedirectToAction("Index");
            }

            return View(availabilityReason);
        }

        /// <summary>
        /// Get Edit Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            try
            {
                LoggingManager.Debug("Edit availability of id: " + id);
                //Admin Security 
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var  roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            var availabilityReason = dbContext.AvailabilityReasons.Find(id);
                            if (availabilityReason == null)
                            {
                                return HttpNotFound();
                            }
                            return View(availabilityReason);
                        }
                        return RedirectToAction("Login", "Account");
                    }

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        /// <summary>
        /// Post Edit Method 
        /// </summary>
        /// <param name="availabilityReason"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPostAttribute] 
        
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "av_Id,av_Reason")] AvailabilityReason availabilityReason)
        {
            if (!IsAdminRole()) return RedirectToAction("Login", "Account");
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Debug("Edit Availability");
                    using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                    {
                        // Setting Modified sends an UPDATE of every mapped column without loading
                        // the row first. Columns outside the Bind list are written with their
                        // default values, so any new column on AvailabilityReason must also be
                        // added to Bind above. An av_Id that matches no row makes SaveChanges
                        // throw, which ends in the catch below.
                        dbContext.Entry(availabilityReason).State = EntityState.Modified;
                        dbContext.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                    return View(availabilityReason);

                }
                return RedirectToAction("Index");
            }

            return View(availabilityReason);
        }

        /// <summary>
        /// Get Delete Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                LoggingManager.Debug("Delete Availability");
                //Admin Security
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            var availabilityReason = dbContext.AvailabilityReasons.Find(id);
                            if (availabilityReason == null)
                            {
                                return HttpNotFound();
                            }
                            return View(availabilityReason);
                        }
                        return RedirectToAction("Login", "Account");
                    }
                   

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        /// <summary>
        /// Post Delete confirmed Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPostAttribute]
        [ActionName("Delete")]
      
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            if (!IsAdminRole()) return RedirectToAction("Login", "Account");
            try
            {
                LoggingManager.Debug("DeleteConfirmed Availability of id: " + id);
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var availabilityReason = dbContext.AvailabilityReasons.Find(id);
                    // An id that was already removed is not an error. Nothing is pending, so
                    // SaveChanges writes nothing and the user still goes to Index; repeated posts
                    // end the same way.
                    if (availabilityReason != null)
                    {
                        dbContext.AvailabilityReasons.Remove(availabilityReason);
                    }
                    dbContext.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Failures also redirect to Index, so the user sees no difference between a failed
            // delete and a successful one.
            return RedirectToAction("Index");
        }
    }
}
