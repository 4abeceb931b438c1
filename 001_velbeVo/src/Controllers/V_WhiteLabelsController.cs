/*
 * Exposes the V_WhiteLabels table through Web API with list, fetch by wlCode, update, insert and
 * delete actions. Each action builds and disposes its own velbeVoEntities context. After a failed
 * save, V_WhiteLabelsExists queries the table again in another fresh context to choose between
 * 404, 409 and 500. The single-item read and the delete return null after logging an error, but
 * the list action turns a failure into an HttpResponseException with status 500.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The Web API Authorize filter covers every action in this controller.
    /// </summary>
    [System.Web.Http.Authorize]
    public class V_WhiteLabelsController : ApiController
    {
        // GET: api/V_WhiteLabels
        public List<V_WhiteLabels> GetV_WhiteLabels()
        {
            try
            {
                LoggingManager.Info("Get White Labels List");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // No ordering is applied, so rows come back in database order. ToList loads
                    // them before the context is disposed.
                    return entities.V_WhiteLabels.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after a logged exception; the caller then gets an error status.
            throw new HttpResponseException(HttpStatusCode.InternalServerError);
        }

        // GET: api/V_WhiteLabels/5
        [ResponseType(typeof(V_WhiteLabels))]
        public IHttpActionResult GetV_WhiteLabels(int id)
        {
            try
            {
                LoggingManager.Info("Get V_WhiteLabel of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Find searches by primary key, and an unknown id gives 404.
                    V_WhiteLabels v_WhiteLabels = entities.V_WhiteLabels.Find(id);
                    if (v_WhiteLabels == null)
                    {
                        return NotFound();
                    }
                    return Ok(v_WhiteLabels);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged.
            return null;
        }

        // PUT: api/V_WhiteLabels/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_WhiteLabels(int id, V_WhiteLabels v_WhiteLabels)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // A route id that differs from the body's wlCode, such as 3 against 4, gives 400 with
            // no database call.
            if (id != v_WhiteLabels.wlCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_WhiteLabel of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Setting Modified on the detached body makes SaveChanges update every column
                    // keyed on wlCode without reading the row. If no row has that key, the save
                    // throws.
                    entities.Entry(v_WhiteLabels).State = EntityState.Modified;
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // A missing row gives 404 with nothing logged; other failures are logged and end
                // in 500.
                if (!V_WhiteLabelsExists(id))
                {
                    return NotFound();
                }
                LoggingManager.Error(ex);
                return InternalServerError();
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/V_WhiteLabels
        [ResponseType(typeof(V_WhiteLabels))]
        public IHttpActionResult PostV_WhiteLabels(V_WhiteLabels v_WhiteLabels)
        {
            // Binding or validation errors go back as 400 with the ModelState messages.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_WhiteLabel");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // If the store generates wlCode, SaveChanges copies it into v_WhiteLabels
                    // before the Created response below is built.
                    entities.V_WhiteLabels.Add(v_WhiteLabels);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // A failure on a key that already exists gives 409; any other failure is logged
                // and ends in 500.
                if (V_WhiteLabelsExists(v_WhiteLabels.wlCode))
                {
                    return Conflict();
                }
                LoggingManager.Error(ex);
                return InternalServerError();
            }

            // The location uses the wlCode left after the save.
            return CreatedAtRoute("DefaultApi", new { id = v_WhiteLabels.wlCode }, v_WhiteLabels);
        }

        // DELETE: api/V_WhiteLabels/5
        [ResponseType(typeof(V_WhiteLabels))]
        public IHttpActionResult DeleteV_WhiteLabels(int id)
        {
            try
            {
                LoggingManager.Info("Delete WhiteLabel of id:" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Loading first gives 404 for an unknown id and keeps the entity to return in
                    // the 200 body after removal.
                    V_WhiteLabels v_WhiteLabels = entities.V_WhiteLabels.Find(id);
                    if (v_WhiteLabels == null)
                    {
                        return NotFound();
                    }

                    entities.V_WhiteLabels.Remove(v_WhiteLabels);
                    entities.SaveChanges();

                    return Ok(v_WhiteLabels);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged.
            return null;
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

        /// <summary>
        /// Runs in its own context, so it still works after the calling action's context has been
        /// disposed. Any count above zero means a row with that wlCode exists.
        /// </summary>
        private bool V_WhiteLabelsExists(int id)
        {
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                return entities.V_WhiteLabels.Count(e => e.wlCode == id) > 0;
            }
        }
    }
}
