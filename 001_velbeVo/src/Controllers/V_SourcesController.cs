/*
 * Serves the V_Sources table over Web API with list, fetch by key, update, insert and delete
 * actions, plus a POST check that reports whether a named source is approved. Every action opens
 * its own short-lived velbeVoEntities context in a using block, so no tracked entities are shared
 * between requests. V_SourcesExists also gets its own context, because it runs after the failed
 * action's context is gone. Failures are logged through LoggingManager. The read and delete
 * actions then return null, while update and insert use V_SourcesExists to choose 404, 409 or 500.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The Web API Authorize filter covers every action here, including CheckForApprovedSource,
    /// which also runs its own header token test.
    /// </summary>
    [System.Web.Http.Authorize]
    public class V_SourcesController : ApiController
    {
        // GET: api/V_Sources
        public List<V_Sources> GetV_Sources()
        {

            try
            {
                LoggingManager.Info("Get V_Sources List");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The database does the sorting, and ToList runs the query while the context
                    // is still open, so the entities are already loaded when it is disposed.
                    var sources = (entities.V_Sources.OrderBy(x => x.soDescription)).ToList();
                    return sources;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged.
            return null;
        }

        // GET: api/V_Sources/5
        [ResponseType(typeof(V_Sources))]
        public IHttpActionResult GetV_Sources(int id)
        {

            try
            {
                LoggingManager.Info("Get Source of id :" + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Find searches by primary key, and a missing row gives 404 rather than an
                    // exception.
                    V_Sources v_Sources = entities.V_Sources.Find(id);
                    if (v_Sources == null)
                    {
                        return NotFound();
                    }
                    return Ok(v_Sources);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;

        }

        // PUT: api/V_Sources/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_Sources(int id, V_Sources v_Sources)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the body's soCode must agree. For example, PUT api/V_Sources/5 with
            // soCode 7 gets 400 before any database work.
            if (id != v_Sources.soCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save Source of id: " + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached body as Modified makes SaveChanges issue an UPDATE of
                    // all its columns by key without loading the row first. If no row has that
                    // key, the save throws and the catch turns it into 404.
                    entities.Entry(v_Sources).State = EntityState.Modified;
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // The existence check needs a fresh context, because the one that failed has
                // already been disposed.
                if (!V_SourcesExists(id))
                {
                    return NotFound();
                }
                LoggingManager.Error(ex);
                return InternalServerError();
            }

            // Reached only when the save succeeded.
            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/V_Sources
        [ResponseType(typeof(V_Sources))]
        public IHttpActionResult PostV_Sources(V_Sources v_Sources)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save Source");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    entities.V_Sources.Add(v_Sources);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // A failed insert whose key already exists is reported as 409; any other failure
                // is logged and reported as 500.
                if (V_SourcesExists(v_Sources.soCode))
                {
                    return Conflict();
                }
                LoggingManager.Error(ex);
                return InternalServerError();
            }

            // soCode here is whatever the save left in it.
            return CreatedAtRoute("DefaultApi", new { id = v_Sources.soCode }, v_Sources);
        }

        // DELETE: api/V_Sources/5
        [ResponseType(typeof(V_Sources))]
        public IHttpActionResult DeleteV_Sources(int id)
        {
            try
            {
                LoggingManager.Info("Delete Source of id: " + id);
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // The row is loaded first so that an unknown id gives 404 and the removed
                    // entity can be returned in the 200 body.
                    V_Sources v_Sources = entities.V_Sources.Find(id);
                    if (v_Sources == null)
                    {
                        return NotFound();
                    }

                    entities.V_Sources.Remove(v_Sources);
                    entities.SaveChanges();

                    return Ok(v_Sources);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the Token header is present, its first value is non-blank and
        /// equals the Token app setting, and a Sources row (not V_Sources) matches. A matching row
        /// has soDescription equal to source ignoring case and soIsApproved true. Any other
        /// outcome, including an exception, gives false.
        /// </summary>
        [HttpPost]
        public bool CheckForApprovedSource(string source)
        {
            try
            {
                LoggingManager.Info("Entered into Check For Approved Source method");
                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    var headers = Request.Headers;
                    var token = ConfigurationManager.AppSettings["Token"];
                    // The Contains test comes first because GetValues throws when the header is
                    // absent. Only the first Token value is compared, using exact string equality.
                    if (headers.Contains("Token") && !string.IsNullOrWhiteSpace(headers.GetValues("Token").First()) && headers.GetValues("Token").First() == token)
                    {
                        // Both sides are upper-cased in the query, so a source of "web" matches a
                        // stored "WEB".
                        if (entities.Sources.FirstOrDefault(x => x.soDescription.ToUpper() == source.ToUpper() && x.soIsApproved == true) != null)
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while checking for approved source: " + ex);
            }
            return false;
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
        /// Any count above zero means the key exists. It is called only from the PUT and POST catch
        /// blocks, to tell a missing or duplicate key from other failures.
        /// </summary>
        private bool V_SourcesExists(int id)
        {
            using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
            {
                return entities.V_Sources.Count(e => e.soCode == id) > 0;
            }
        }
    }
}
