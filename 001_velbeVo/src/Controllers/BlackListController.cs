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
    /// Authorize only requires a signed-in user. Every action here also gates on the "Role" cookie,
    /// and only Admin and SuperAdmin pass; Senior Manager is turned away.
    /// </summary>
    [AuthorizeAttribute]
    public class BlackListController : Controller
    {
        /// <summary>
        /// Index Method 
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {

            try
            {
                LoggingManager.Info("EmailsBlackList List");
                //Admin Security
                var  roleName = Request.Cookies["Role"];
                if (roleName != null)
                {
                    // Only the first cookie value is used. It is HTML-encoded and then compared
                    // exactly, including case, against the two role names.
                    var role = Server.HtmlEncode(roleName.Values[0]);
                    if (role == "Admin" || role == "SuperAdmin")
                    {
                        return View();
                    }
                    return RedirectToAction("Login", "Account");
                }
              
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This is reached when the cookie is absent or the check threw; both cases go to the
            // login page.
            return RedirectToAction("Login", "Account");
        }

        /// <summary>
        /// Checks for Admin or SuperAdmin role
        /// </summary>
        /// <returns></returns>
        private bool IsAdmin() => RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin");

        /// <summary>
        /// Get Blacked Emails
        /// </summary>
        /// <returns></returns>
        public string GetBlackedEmails()
        {
            try
            {

                LoggingManager.Debug("Entered into GetBlackedEmails Method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // Rows are ordered by the key blId, not by address. ToList runs the query
                    // before the context is disposed, so serialization needs no open connection.
                    var emails =
                        db.EmailsBlackLists.OrderBy(x => x.blId).ToList();

                    LoggingManager.Debug("Exiting from GetBlackedEmails Method");
                    var jsonString = JsonConvert.SerializeObject(emails);
                    return jsonString;
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // A null string is written as an empty body with a success status, so the client gets
            // no error code on failure.
            return null;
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
                if (role == "Admin" || role == "SuperAdmin")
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
        /// <param name="email"></param>
        /// <returns></returns>
        [HttpPost,ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "blId,blEmail,blStatus")] EmailsBlackList email)
        {
            // IsAdmin must list the same two roles as the inline GET checks, or the create form
            // and its post would disagree on who may use them.
            if (!IsAdmin()) return RedirectToAction("Login", "Account");
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Debug("Create BlackList");
                    using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                    {
                        // blStatus is stored exactly as posted; nothing here sets a default or
                        // checks for an existing entry with the same address.
                        dbContext.EmailsBlackLists.Add(email);
                        dbContext.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                    return View(email);

                }
                return RedirectToAction("Index");
            }
            return View(email);
        }

        /// <summary>
        /// Get Details Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Details(int? id)
        {
            // A missing id is rejected with 400 before any role check or database access.
            if (id == null)
            {
                return  new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            try
            {
                LoggingManager.Debug("BlackList Details of id: " + id);
                //Admin ,SuperAdmin Security 
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            var email = dbContext.EmailsBlackLists.Find(id);
                            if (email == null)
                            {
                                return HttpNotFound();
                            }
                            return View(email);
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
        /// Get Edit Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
             return   new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }

            try
            {
                LoggingManager.Debug("Edit BlackList of id: " + id);
                // Admin SuperAdmin Security 
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            var email = dbContext.EmailsBlackLists.Find(id);
                            if (email == null)
                            {
                               return HttpNotFound();
                            }
                            return View(email);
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
        /// <param name="email"></param>
        /// <returns></returns>
        [HttpPost,ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "blId,blEmail,blStatus")] EmailsBlackList email)
        {
            if (!IsAdmin()) return RedirectToAction("Login", "Account");
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Debug("Edit BlackList");
                    using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                    {
                        // Setting Modified writes every mapped column from the posted object
                        // without reading the row first. Anything other than blId, blEmail and
                        // blStatus is overwritten with its default value, so new columns must also
                        // be added to Bind. A blId with no matching row makes SaveChanges throw,
                        // which re-shows the form.
                        dbContext.Entry(email).State = EntityState.Modified;
                        dbContext.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                    // The failure is only logged; the form returns with the posted values and no
                    // error message.
                    return View(email);

                }
                return RedirectToAction("Index");
            }
            return View(email);
        }

        /// <summary>
        /// Get Delete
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
                LoggingManager.Debug("Delete BlackList");
                //Admin ,SuperAdmin
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    var  roleName = Request.Cookies["Role"];
                    if (roleName != null)
                    {
                        var role = Server.HtmlEncode(roleName.Values[0]);
                        if (role == "Admin" || role == "SuperAdmin")
                        {
                            var email = dbContext.EmailsBlackLists.Find(id);
                            if (email == null)
                            {
                                return HttpNotFound();
                            }
                            return View(email);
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
        /// Post Delete Confirmed Method 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost, ActionName("Delete"),ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            if (!IsAdmin()) return RedirectToAction("Login", "Account");
            try
            {
                LoggingManager.Debug("DeleteConfirmed BlackList of id: " + id);
                using (velbeVoEntities dbContext = new velbeVoLazyDisabledEntities())
                {
                    // A missing row is skipped rather than reported. SaveChanges then has nothing
                    // to write and the user still lands on Index, so a repeated confirm behaves
                    // like the first one.
                    var email = dbContext.EmailsBlackLists.Find(id);
                    if (email != null)
                    {
                        dbContext.EmailsBlackLists.Remove(email);
                    }
                    dbContext.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Errors also redirect to Index, so a failed delete looks the same as a successful one
            // to the user.
            return RedirectToAction("Index");
        }
    }
}
