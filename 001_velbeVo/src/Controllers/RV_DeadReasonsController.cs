using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Common;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action in this controller is limited to users in the Admin or SuperAdmin role.
    /// </summary>
    [Authorize(Roles ="Admin,SuperAdmin")]
    public class RV_DeadReasonsController : ApiController
    {

        // GET: api/RV_DeadReasons
        public List<V_DeadReasons> GetV_DeadReasons()
        {
            try
            {
                LoggingManager.Info("Get V_DeadReasons List");
                // ToList runs the query while the context is still open, so the list is fully
                // loaded before the context is disposed.
                using (velbeVoEntities entity = new velbeVoLazyDisabledEntities())
                {
                    return entity.V_DeadReasons.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                throw;
            }
            return null;
        }

        // GET: api/RV_DeadReasons/5
        [ResponseType(typeof(velbeVo.Dal.Models.V_DeadReasons))]
        public IHttpActionResult GetV_DeadReasons(int id)
        {
            try
            {
                LoggingManager.Info("Get V_DeadReasons of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key and checks entities this context already tracks
                    // before it queries.
                    V_DeadReasons v_DeadReasons = db.V_DeadReasons.Find(id);
                    if (v_DeadReasons == null)
                    {
                        return NotFound();
                    }

                    return Ok(v_DeadReasons);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the action returns null instead of an
                // action result.
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/RV_DeadReasons/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_DeadReasons(int id, velbeVo.Dal.Models.V_DeadReasons v_DeadReasons)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's drCode, or the request is rejected with 400
            // before the database is touched.
            if (id != v_DeadReasons.drCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_DeadReasons of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached entity Modified attaches it and updates every mapped
                    // column from the request body. Fields left out of the body are written with
                    // their default values.
                    db.Entry(v_DeadReasons).State = EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure becomes 404 only when the row no longer exists, and is
                // otherwise rethrown. Other exceptions from SaveChanges are not caught here.
                if (!V_DeadReasonsExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/RV_DeadReasons
        [ResponseType(typeof(velbeVo.Dal.Models.V_DeadReasons))]
        public IHttpActionResult PostV_DeadReasons(velbeVo.Dal.Models.V_DeadReasons v_DeadReasons)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                LoggingManager.Info("Save V_DeadReasons");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.V_DeadReasons.Add(v_DeadReasons);
                    db.SaveChanges();
                    // drCode is read after SaveChanges, so a key generated by the store has
                    // already been copied back onto the entity.
                    return CreatedAtRoute("DefaultApi", new { id = v_DeadReasons.drCode }, v_DeadReasons);
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/RV_DeadReasons/5
        [ResponseType(typeof(velbeVo.Dal.Models.V_DeadReasons))]
        public IHttpActionResult DeleteV_DeadReasons(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_DeadReasons of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    V_DeadReasons v_DeadReasons = db.V_DeadReasons.Find(id);
                    if (v_DeadReasons == null)
                    {
                        return NotFound();
                    }

                    db.V_DeadReasons.Remove(v_DeadReasons);
                    db.SaveChanges();

                    // The deleted entity is returned in the 200 body.
                    return Ok(v_DeadReasons);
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
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    db.Dispose();
                }
                base.Dispose(disposing);
            }
        }


        /// <summary>
        /// Runs in its own context, separate from the one used for the failed save.
        /// </summary>
        private bool V_DeadReasonsExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                return db.V_DeadReasons.Count(e => e.drCode == id) > 0;
            }
        }
    }
}
