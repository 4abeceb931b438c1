/*
 * Exposes the V_QAChecks rows through an authenticated Web API controller: a filtered list, a full
 * list, lookup by key, update, insert and delete. Each action opens its own
 * velbeVoLazyDisabledEntities context in a using block, so no context is shared between actions or
 * requests. When a save fails, the update and insert actions call V_QAChecksExists with a fresh
 * context to choose between a not-found, conflict or server-error response. The read and delete
 * actions log any exception and return null.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The attribute covers the whole class, so every action below needs an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_QAChecksController : ApiController
    {
        // GET: api/V_QAChecks
        public List<V_QAChecks> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("White Labels List");
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // The decoded filter goes to SqlFilter.Parameterize, whose returned text is
                    // placed after WHERE and whose out parameters are passed to SqlQuery with it.
                    var filterValue = HttpUtility.UrlDecode(paramValue);
                    // The rows are ordered by qaCreatedDate newest first, so Take(100) keeps the
                    // 100 most recent matches.
                    return velbeVoEntities.V_QAChecks.SqlQuery("SELECT distinct *  " +
                        "FROM [velbevo].[dbo].[V_QAChecks] " +
                        "WHERE " + SqlFilter.Parameterize(filterValue, out var filterParameters, typeof(V_QAChecks)) + " " +
                        "ORDER BY qaCreatedDate DESC", filterParameters).AsQueryable().Take(100).ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This line is reached only after an exception has been logged, so the caller receives
            // null.
            return null;
        }
        
        public List<V_QAChecks> GetV_QAChecks()
        {
            try
            {
                LoggingManager.Info("Get V_QAChecks");
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // This returns every row in the set, with no filter or row limit.
                    return velbeVoEntities.V_QAChecks.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/V_QAChecks/5
        [ResponseType(typeof(V_QAChecks))]
        public IHttpActionResult GetV_QAChecks(int id)
        {
            try
            {
                LoggingManager.Info("Get V_QAChecks of id: " + id);
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Find returns null when no row has key id, and that becomes a 404 response.
                    V_QAChecks v_QAChecks = velbeVoEntities.V_QAChecks.Find(id);
                    if (v_QAChecks == null)
                    {
                        return NotFound();
                    }
                    return Ok(v_QAChecks);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // This line is reached only after an exception has been logged.
            return null;
        }

        // PUT: api/V_QAChecks/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_QAChecks(int id, V_QAChecks v_QAChecks)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The id from the route must equal the body's qaCode; otherwise the request fails with
            // 400 before the database is touched.
            if (id != v_QAChecks.qaCode)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save V_QACheck of id:" + id);
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached entity as Modified makes SaveChanges write it as an
                    // UPDATE without loading the row first.
                    velbeVoEntities.Entry(v_QAChecks).State = EntityState.Modified;
                    velbeVoEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // After a failed save, a separate query checks whether the row exists. A missing
                // row is reported as 404; any other failure is logged and returns 500.
                if (!V_QAChecksExists(id))
                {
                    return NotFound();
                }
                else
                {
                    LoggingManager.Error(ex);
                    return InternalServerError();
                }
            }
            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/V_QAChecks
        [ResponseType(typeof(V_QAChecks))]
        public IHttpActionResult PostV_QAChecks(V_QAChecks v_QAChecks)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_QAChecks");
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    velbeVoEntities.V_QAChecks.Add(v_QAChecks);
                    velbeVoEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // If a row with this qaCode already exists, the failed insert returns 409 Conflict
                // without logging. Any other failure is logged and returns 500.
                if (V_QAChecksExists(v_QAChecks.qaCode))
                {
                    return Conflict();
                }
                else
                {
                    LoggingManager.Error(ex);
                    return InternalServerError();
                }
            }
            // The response is 201, with a location built from the DefaultApi route using qaCode as
            // the id.
            return CreatedAtRoute("DefaultApi", new { id = v_QAChecks.qaCode }, v_QAChecks);
        }

        // DELETE: api/V_QAChecks/5
        [ResponseType(typeof(V_QAChecks))]
        public IHttpActionResult DeleteV_QAChecks(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_QACheck of id: " + id);
                using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    V_QAChecks v_QAChecks = velbeVoEntities.V_QAChecks.Find(id);
                    if (v_QAChecks == null)
                    {
                        return NotFound();
                    }

                    // Remove and SaveChanges delete the row, and the response body is the entity
                    // loaded before deletion.
                    velbeVoEntities.V_QAChecks.Remove(v_QAChecks);
                    velbeVoEntities.SaveChanges();

                    return Ok(v_QAChecks);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        
        protected override void Dispose(bool disposing)
        {
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    velbeVoEntities.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private bool V_QAChecksExists(int id)
        {
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                // The result is true when at least one row has a qaCode equal to id.
                return velbeVoEntities.V_QAChecks.Count(e => e.qaCode == id) > 0;
            }
        }

    }
}
