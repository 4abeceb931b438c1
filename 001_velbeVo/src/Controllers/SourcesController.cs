using velbeVo.Dal;
using velbeVo.Dal.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Net;
using System.Data.Entity;

namespace velbeVo.Controllers
{
    /// <summary>
    /// This attribute only requires a signed-in user. Each action also checks the Role cookie for
    /// one of three roles.
    /// </summary>
    [Authorize]
    public class SourcesController : Controller
    {
        /// <summary>
        /// Index View Sources
        /// </summary>
        /// <returns></returns>

        public ActionResult Index()
        {
            try
            {
                Common.LoggingManager.Info("Source List ");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    var cookieRole = Request.Cookies["Role"];
                    // With no Role cookie the role branch is skipped. Execution leaves the using
                    // block and returns a plain View() with no model.
                    if (cookieRole != null)
                    {
                        // The cookie value is HTML-encoded before it is compared. A role holding
                        // characters that encoding changes will never match the names below.
                        var role = Server.HtmlEncode(cookieRole.Values[0]);
                        // These three role names must stay the same as the list in HasSourceRole,
                        // which the POST actions use.
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            // WhiteLabel is loaded eagerly so the list view can show it within
                            // this query.
                            List<Source> sources = db.Sources.Include(s => s.WhiteLabel).ToList();

                            return View(sources);
                        }
                        else
                        {
                            // A signed-in user with any other role is sent to the login page
                            // rather than given a 403.
                            return RedirectToAction("Login", "Account");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Control falls through to a plain View()
                // with no model.
                Common.LoggingManager.Error(ex);
            }

            return View();
        }

        /// <summary>
        /// Details View of Source
        /// </summary>
        /// <param name="id">Source Id</param>
        /// <returns></returns>
        public ActionResult Details(int? id)
        {
            if (id == null)
            {
                // A missing id is rejected before logging, database access or the role check.
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                Common.LoggingManager.Info("Source Details of id:" + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    var cookieRole = Request.Cookies["Role"];
                    if (cookieRole != null)
                    {
                        var role = Server.HtmlEncode(cookieRole.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            Source source = db.Sources.Find(id);
                            // The dropdowns are filled before the not-found check. When the source
                            // is missing they are thrown away.
                            ViewBag.soWhiteLabelCode = new SelectList(db.WhiteLabels.ToList(), "wlCode", "wlName");
                            ViewBag.soLanguageCode =
                                new SelectList(db.LanguageCodes.OrderBy(e => e.lcCode).ToList(), "lcID", "lcCode");
                            
                                if (source == null)
                                {
                                    return HttpNotFound();
                                }

                            return View(source);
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
                Common.LoggingManager.Error(ex);
            }

            return View();
        }

        /// <summary>
        /// Create View of Source
        /// </summary>
        /// <returns></returns>
        public ActionResult Create()
        {
            try
            {
                Common.LoggingManager.Info("Create Source");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    var cookieRole = Request.Cookies["Role"];
                    if (cookieRole != null)
                    {
                        var role = Server.HtmlEncode(cookieRole.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            ViewBag.soWhiteLabelCode = new SelectList(db.WhiteLabels.ToList(), "wlCode", "wlName");
                            ViewBag.soLanguageCode =
                                new SelectList(db.LanguageCodes.OrderBy(e => e.lcCode).ToList(), "lcID", "lcCode");
                            return View();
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
                Common.LoggingManager.Error(ex);
            }

            return View();
        }

        /// <summary>
        /// Create Source
        /// </summary>
        /// <param name="source">Source Object</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "soCode,soDescription,soStatus,soAffiliate,soWhiteLabelCode,soLanguageCode,PrioritySource,ReadOnly,IsApproved")] Source source)
        {
            if (!HasSourceRole())
            {
                return RedirectToAction("Login", "Account");
            }
            try
            {
                Common.LoggingManager.Info("Create Source");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    if (ModelState.IsValid)
                    {
                        if (source.soLanguageCode == null)
                        {
                            // When no language is chosen, a fixed default language id is stored
                            // before the insert.
                            source.soLanguageCode = 49;
                        }
                        db.Sources.Add(source);
                        db.SaveChanges();
                        return RedirectToAction("Index");
                    }

                    // On failed validation the dropdowns are rebuilt with the posted selections
                    // pre-selected, so the form redisplays as submitted.
                    ViewBag.soWhiteLabelCode = new SelectList(db.WhiteLabels.ToList(), "wlCode", "wlName",source.soWhiteLabelCode);
                    ViewBag.soLanguageCode =
                        new SelectList(db.LanguageCodes.OrderBy(e => e.lcCode).ToList(), "lcID", "lcCode",source.soLanguageCode);
                    return View(source);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            // After an exception the form is shown again with the posted data but without the
            // dropdown lists in ViewBag.
            return View(source);
        }

        /// <summary>
        /// Edit View of Source
        /// </summary>
        /// <param name="id">Source Id</param>
        /// <returns></returns>
        public ActionResult Edit(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                Common.LoggingManager.Info("Edit Source of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    var cookieRole = Request.Cookies["Role"];
                    if (cookieRole != null)
                    {
                        var role = Server.HtmlEncode(cookieRole.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            Source source = db.Sources.Find(id);
                            // An unknown id returns 404 before any dropdowns are built.
                            if (source == null)
                            {
                                return HttpNotFound();
                            }
                            ViewBag.soWhiteLabelCode = new SelectList(db.WhiteLabels.ToList(), "wlCode","wlName", source.soWhiteLabelCode);
                            ViewBag.soLanguageCode =
                                new SelectList(db.LanguageCodes.OrderBy(e => e.lcCode).ToList(), "lcID", "lcCode", source.soLanguageCode);
                            return View(source);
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
                Common.LoggingManager.Error(ex);
            }

            return View();
        }

        /// <summary>
        /// Edit Source
        /// </summary>
        /// <param name="source">Source Object</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "soCode,soDescription,soStatus,soAffiliate,soWhiteLabelCode,soLanguageCode,PrioritySource,ReadOnly,IsApproved")] Source source)
        {
            if (!HasSourceRole())
            {
                return RedirectToAction("Login", "Account");
            }
            try
            {
                Common.LoggingManager.Info("Edit Source");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    if (ModelState.IsValid)
                    {
                        // Marking the entity Modified makes SaveChanges write every mapped column
                        // from the posted object. Properties outside the Bind list are written
                        // with whatever the binder left in them.
                        db.Entry(source).State = EntityState.Modified;
                        db.SaveChanges();
                        return RedirectToAction("Index");
                    }
                    
                    // As in Create, the dropdowns are rebuilt with the posted selections when
                    // validation fails.
                    ViewBag.soWhiteLabelCode = new SelectList(db.WhiteLabels.ToList(), "wlCode", "wlName", source.soWhiteLabelCode);
                    ViewBag.soLanguageCode =
                        new SelectList(db.LanguageCodes.OrderBy(e => e.lcCode).ToList(), "lcID", "lcCode", source.soLanguageCode);
                    return View(source);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            return View(source);
        }

        /// <summary>
        /// Delete GET
        /// </summary>
        /// <param name="id">Source Id</param>
        /// <returns></returns>
        public ActionResult Delete(int? id)
        {
            if (id == null)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            try
            {
                Common.LoggingManager.Info("Delete Source of id:" + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    var cookieRole = Request.Cookies["Role"];
                    if (cookieRole != null)
                    {
                        var role = Server.HtmlEncode(cookieRole.Values[0]);
                        if (role == "Admin" || role == "Senior Manager" || role == "SuperAdmin")
                        {
                            Source source = db.Sources.Find(id);
                            if (source == null)
                            {
                                return HttpNotFound();
                            }
                            return View(source);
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
                Common.LoggingManager.Error(ex);
            }

            return View();
        }

        /// <summary>
        /// Delete POST
        /// </summary>
        /// <param name="id">Source Id</param>
        /// <returns></returns>
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // POST actions use the shared role helper instead of reading the cookie inline.
            if (!HasSourceRole())
            {
                return RedirectToAction("Login", "Account");
            }
            try
            {
                Common.LoggingManager.Info("Delete Source of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    Source source = db.Sources.Find(id);
                    // An id that no longer exists is not an error. SaveChanges then has nothing to
                    // write, and the user is still sent to Index.
                    if (source != null)
                        db.Sources.Remove(source);
                    db.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            // A failed delete is logged and the user is still redirected to Index, so nothing
            // shows the failure.
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Get Enquiry Sources
        /// </summary>
        /// <returns>Json</returns>
        public string GetEnquirySources()
        {
            try
            {
                Common.LoggingManager.Info("GetEnquirySources List");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // The whole Sources table is returned as a JSON string, ordered by
                    // description. This action has no role check beyond the class-level sign-in
                    // requirement.
                    return JsonConvert.SerializeObject(db.Sources.OrderBy(x => x.soDescription).ToList());
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
                // On failure the caller receives null instead of JSON.
                return null;
            }
        }

        /// <summary>
        /// True only when the Role cookie holds one of the three roles accepted by the GET actions.
        /// </summary>
        private bool HasSourceRole() => RoleCookie.IsOneOf(Request, "Admin", "Senior Manager", "SuperAdmin");

        protected override void Dispose(bool disposing)
        { 
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    db.Dispose();
                }
                // The base Controller's Dispose is still called for both disposing values.
                base.Dispose(disposing);
            }
        }
    }
}
