/*
 * Drives the MVC pages for WhiteLabel records: a list, a details page, create and edit forms with
 * their POST handlers, and a delete confirmation with its POST handler. Each action opens and
 * disposes its own velbeVoEntities context, so an entity shown on a GET page is not tracked when
 * the form posts back, and the POST Edit reattaches it as Modified. The create and edit pages fill
 * ViewBag.wlLanguageCode with a SelectList of LanguageCodes sorted by lcName. That list is rebuilt
 * whenever a posted model fails validation, so the redisplayed form still has its dropdown.
 * Exceptions are logged, and most actions then render their view with no model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Common;
namespace velbeVo.Controllers
{
    /// <summary>
    /// The MVC Authorize filter covers every page in this controller.
    /// </summary>
    [System.Web.Mvc.Authorize]
    public class WhiteLabelsController : Controller
    {

        // GET: WhiteLabels
        public ActionResult Index()
        {
            try
            {
                LoggingManager.Info("White Labels List");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Include loads each label's LanguageCode in the same query, so it is
                    // available after the context is disposed.
                    List<WhiteLabel> whiteLabels = entities.WhiteLabels.Include(w => w.LanguageCode).ToList();
                    if (whiteLabels == null)
                    {
                        return HttpNotFound();
                    }
                    return View(whiteLabels);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached after a logged exception, and the view then gets a null model.
            return View();
        }

        // GET: WhiteLabels/Details/5
        public ActionResult Details(int? id)
        {
            try
            {
                LoggingManager.Info("White Labels Details of id: " + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The null check sits after the log line, so a missing id is logged as "id: "
                    // with nothing after it before the 400 is returned.
                    if (id == null)
                        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                    WhiteLabel whiteLabel = entities.WhiteLabels.Find(id);
                    // The language list goes into ViewBag.whiteLabel and is built before the null
                    // check, so this query runs even when the label is not found.
                    ViewBag.whiteLabel = new SelectList(entities.LanguageCodes.OrderBy(e => e.lcName).ToList(), "lcID", "lcName");
                    if (whiteLabel == null)
                        return HttpNotFound();
                    return View(whiteLabel);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        // GET: WhiteLabels/Create
        public ActionResult Create()
        {
            try
            {
                LoggingManager.Info(" Create White Labels");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Options use lcID as the value and lcName as the text, with nothing
                    // preselected on a blank form.
                    ViewBag.wlLanguageCode = new SelectList(entities.LanguageCodes.OrderBy(e => e.lcName).ToList(), "lcID", "lcName");
                    return View();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        // POST: WhiteLabels/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create([Bind(Include = "wlCode,wlName,wlLanguageCode,wlURL,wlStatus")] WhiteLabel whiteLabel)
        {
            // Only the five fields named in Bind are taken from the form, and the post must carry
            // a valid anti-forgery token issued with the page.
            try
            {
                LoggingManager.Info("Create White Label");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // On success, the redirect sends the browser back to the list
                    // (Post-Redirect-Get). An invalid post stays in the same context so the
                    // dropdown can be rebuilt.
                    if (ModelState.IsValid)
                    {
                        entities.WhiteLabels.Add(whiteLabel);
                        entities.SaveChanges();
                        return RedirectToAction("Index");
                    }
                    // The fourth argument preselects the language the user picked, so the
                    // redisplayed form keeps that choice.
                    ViewBag.wlLanguageCode = new SelectList(entities.LanguageCodes.OrderBy(e => e.lcName).ToList(), "lcID", "lcName", whiteLabel.wlLanguageCode);
                    return View(whiteLabel);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        // GET: WhiteLabels/Edit/5
        public ActionResult Edit(int? id)
        {
            // Here a null id is rejected before anything is logged or a context is opened.
            if (id == null)
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            try
            {
                LoggingManager.Info("Edit White Label of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    WhiteLabel whiteLabel = entities.WhiteLabels.Find(id);
                    if (whiteLabel == null)
                        return HttpNotFound();
                    // The label's current wlLanguageCode is preselected in the dropdown.
                    ViewBag.wlLanguageCode = new SelectList(entities.LanguageCodes.OrderBy(e => e.lcName).ToList(), "lcID", "lcName", whiteLabel.wlLanguageCode);
                    return View(whiteLabel);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        // POST: WhiteLabels/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit([Bind(Include = "wlCode,wlName,wlLanguageCode,wlURL,wlStatus")] WhiteLabel whiteLabel)
        {
            try
            {
                LoggingManager.Info("Edit White Label");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    if (ModelState.IsValid)
                    {
                        // The posted label was never loaded in this context, so setting Modified
                        // makes SaveChanges update every column, matched by wlCode.
                        entities.Entry(whiteLabel).State = EntityState.Modified;
                        entities.SaveChanges();
                        return RedirectToAction("Index");
                    }
                    ViewBag.wlLanguageCode = new SelectList(entities.LanguageCodes.OrderBy(e => e.lcName).ToList(), "lcID", "lcName", whiteLabel.wlLanguageCode);
                    return View(whiteLabel);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return View();
        }

        // GET: WhiteLabels/Delete/5
        public ActionResult Delete(int? id)
        {
            try
            {
                LoggingManager.Info("Delete WhiteLabel of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    if (id == null)
                        return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
                    // This GET only shows the confirmation page, and nothing is removed until the
                    // form posts to DeleteConfirmed.
                    WhiteLabel whiteLabel = entities.WhiteLabels.Find(id);
                    if (whiteLabel == null)
                        return HttpNotFound();
                    return View(whiteLabel);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // POST: WhiteLabels/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            // ActionName makes this method the POST handler of the Delete route, so the
            // confirmation form posts back to Delete.
            try
            {
                LoggingManager.Info("Delete White Label of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The row is looked up again because the confirmation page's entity was not
                    // kept, and a missing id gives 404.
                    WhiteLabel whiteLabel = entities.WhiteLabels.Find(id);
                    if (whiteLabel == null)
                        return HttpNotFound();
                    entities.WhiteLabels.Remove(whiteLabel);
                    entities.SaveChanges();
                    return RedirectToAction("Index");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // After a logged failure, the user is still sent back to the list.
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    entities.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
