using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

using velbeVo.Common;

using velbeVo.Dal.Models;
using Newtonsoft.Json;

namespace velbeVo.Controllers
{
    /// <summary>
    /// This is the MVC attribute from System.Web.Mvc; the role checks below come on top of
    /// authentication.
    /// </summary>
    [Authorize]
    public class SelrovanCitiesController : Controller
    {
        public ActionResult Index()
        {
            try
            {
                LoggingManager.Info("Selrovan Cities List");
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The role comes from the Role cookie's first value; only Admin, Senior
                    // Manager and SuperAdmin see the list, and any other value is sent to the
                    // login page.
                    HttpCookie userRoleCookie = HttpContext.Request.Cookies["Role"];
                    if (userRoleCookie != null)
                    {
                        // HtmlEncode leaves letters and spaces unchanged, so the three role names
                        // compare exactly as written.
                        string userRole = System.Web.HttpContext.Current.Server.HtmlEncode(userRoleCookie.Values[0]);
                        if (userRole == "Admin" || userRole == "Senior Manager" || userRole == "SuperAdmin")
                        {
                            var selrovanCities = velbeVoEntities.SelrovanCities.OrderBy(x => x.rciDescription).ToList();
                            return View(selrovanCities);
                        }
                        else
                        {
                            return RedirectToAction("Login", "Account");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached when the Role cookie is absent or an exception was logged; the view then
            // gets no model.
            return View();
        }
        /// <summary>
        /// Returns the cities as a JSON string in the same description order as Index, or null
        /// after a logged exception.
        /// </summary>
        public string GetSelrovanCities()
        {
            try
            {
                LoggingManager.Debug("Entered into Get Selrovan Cities Method");
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    var cities = velbeVoEntities.SelrovanCities.OrderBy(x => x.rciDescription).ToList<SelrovanCity>();
                    LoggingManager.Debug("Exiting from Get Selrovan Cities Method");
                    return JsonConvert.SerializeObject(cities);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                // A missing id is answered with 400 before any database work.
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                LoggingManager.Info("Selrovan Cities Details of id: " + id);
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    HttpCookie userRoleCookie = HttpContext.Request.Cookies["Role"];
                    if (userRoleCookie != null)
                    {
                        string userRole = System.Web.HttpContext.Current.Server.HtmlEncode(userRoleCookie.Values[0]);
                        if (userRole == "Admin" || userRole == "Senior Manager" || userRole == "SuperAdmin")
                        {
                            SelrovanCity selrovanCity = velbeVoEntities.SelrovanCities.Find(id);
                            if (selrovanCity == null)
                            {
                                return HttpNotFound();
                            }
                            return View(selrovanCity);
                        }
                        else
                        {
                            return RedirectToAction("Login", "Account");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // As in Index, no cookie or a logged exception leads to the view with no model.
            return View();
        }
        public ActionResult Create()
        {
            HttpCookie userRoleCookie = HttpContext.Request.Cookies["Role"];
            if (userRoleCookie != null)
            {
                string userRole = System.Web.HttpContext.Current.Server.HtmlEncode(userRoleCookie.Values[0]);
                if (userRole == "Admin" || userRole == "Senior Manager" || userRole == "SuperAdmin")
                {
                    return View();
                }
                else
                {
                    return RedirectToAction("Login", "Account");
                }
            }
            // With no Role cookie the empty form is still shown; the POST action repeats the role
            // check.
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "rciCode,rciDescription,rciStatus")] SelrovanCity selrovanCity)
        {
            // The POST checks the same three role names as the GET actions before touching the
            // database.
            if (!HasManagingRole())
            {
                return RedirectToAction("Login", "Account");
            }
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Info("Create Selrovan City");
                    using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                    {
                        velbeVoEntities.SelrovanCities.Add(selrovanCity);
                        velbeVoEntities.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from the save is shown under the DuplicateError key with
                    // this message, whatever caused it.
                    ModelState.AddModelError("DuplicateError", "Cannot save, you are entering a duplicate description");
                    LoggingManager.Error(ex);
                    return View(selrovanCity);
                }
                // Redirecting after a successful save keeps a browser refresh from posting the
                // form again.
                return RedirectToAction("Index");
            }
            return View(selrovanCity);
        }
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                LoggingManager.Info("Edit Selrovan City of id: " + id);
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    HttpCookie userRoleCookie = HttpContext.Request.Cookies["Role"];
                    if (userRoleCookie != null)
                    {
                        string userRole = System.Web.HttpContext.Current.Server.HtmlEncode(userRoleCookie.Values[0]);
                        if (userRole == "Admin" || userRole == "Senior Manager" || userRole == "SuperAdmin")
                        {
                            SelrovanCity selrovanCity = velbeVoEntities.SelrovanCities.Find(id);
                            if (selrovanCity == null)
                            {
                                return HttpNotFound();
                            }
                            return View(selrovanCity);
                        }
                        else
                        {
                            return RedirectToAction("Login", "Account");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "rciCode,rciDescription,rciStatus")] SelrovanCity selrovanCity)
        {
            if (!HasManagingRole())
            {
                return RedirectToAction("Login", "Account");
            }
            if (ModelState.IsValid)
            {
                try
                {
                    LoggingManager.Info("Edit Selrovan City");
                    using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                    {
                        // Marking the posted object Modified makes SaveChanges write every mapped
                        // column from it, using only the three fields the form bound.
                        velbeVoEntities.Entry(selrovanCity).State = System.Data.Entity.EntityState.Modified;
                        velbeVoEntities.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    ModelState.AddModelError("DuplicateError", "Cannot save, you are entering a duplicate description");
                    LoggingManager.Error(ex);
                    return View(selrovanCity);
                }
                return RedirectToAction("Index");
            }
            return View(selrovanCity);
        }
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                LoggingManager.Info("Delete Selrovan City");
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    HttpCookie userRoleCookie = HttpContext.Request.Cookies["Role"];
                    if (userRoleCookie != null)
                    {
                        string userRole = System.Web.HttpContext.Current.Server.HtmlEncode(userRoleCookie.Values[0]);
                        if (userRole == "Admin" || userRole == "Senior Manager" || userRole == "SuperAdmin")
                        {
                            SelrovanCity selrovanCity = velbeVoEntities.SelrovanCities.Find(id);
                            if (selrovanCity == null)
                            {
                                return HttpNotFound();
                            }
                            return View(selrovanCity);
                        }
                        else
                        {
                            return RedirectToAction("Login", "Account");
                        }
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
        /// ActionName lets this POST share the Delete URL with the GET action even though its C#
        /// signature differs.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            if (!HasManagingRole())
            {
                return RedirectToAction("Login", "Account");
            }
            try
            {
                LoggingManager.Info("DeleteConfirmed Selrovan City of id: " + id);
                using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
                {
                    // If no city has this id, Find returns null and Remove throws; the exception
                    // is logged and the user still lands on Index.
                    SelrovanCity selrovanCity = velbeVoEntities.SelrovanCities.Find(id);
                    velbeVoEntities.SelrovanCities.Remove(selrovanCity);
                    velbeVoEntities.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return RedirectToAction("Index");
        }
        private bool HasManagingRole() => RoleCookie.IsOneOf(Request, "Admin", "Senior Manager", "SuperAdmin");
        protected override void Dispose(bool disposing)
        {
            using (var velbeVoEntities = new Dal.velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    velbeVoEntities.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
