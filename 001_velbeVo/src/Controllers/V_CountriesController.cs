using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Dal.Models;
using velbeVo.Common;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Applies to all actions below: each one needs an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_CountriesController : System.Web.Http.ApiController
    {
        // GET: api/V_Countries
        public List<V_Countries> GetV_Countries()
        {
            try
            {
                LoggingManager.Info("Get V_Countries list");
                // Each action creates and disposes its own context, so no entity stays tracked
                // from one request to the next.
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    return dbcontext.V_Countries.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
            
        }

        // GET: api/V_Countries/5
        [ResponseType(typeof(V_Countries))]
        public IHttpActionResult GetV_Countries(int id)
        {
            try
            {
                LoggingManager.Info("Get V_Countries of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Find looks the row up by primary key. The id must therefore match the key's
                    // type and column.
                    V_Countries v_Countries = dbcontext.V_Countries.Find(id);
                    if (v_Countries == null)
                    {
                        return NotFound();
                    }

                    return Ok(v_Countries);
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
            
        }

        // PUT: api/V_Countries/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_Countries(int id, V_Countries v_Countries)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Rejects a body whose coCode disagrees with the route id. Without this check the
            // body's key would decide which row is updated.
            if (id != v_Countries.coCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_Countries of id:  " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Marking the whole entity Modified produces an UPDATE of every mapped column.
                    // Fields the client omitted are overwritten, not left unchanged.
                    dbcontext.Entry(v_Countries).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Uses a fresh lookup to tell a row that has vanished (404) from any other save
                // error (rethrown).
                if (!V_CountriesExists(id))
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

        // POST: api/V_Countries
        [ResponseType(typeof(V_Countries))]
        public IHttpActionResult PostV_Countries(V_Countries v_Countries)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_Countries");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    dbcontext.V_Countries.Add(v_Countries);
                    dbcontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Only a duplicate coCode turns a failed insert into 409 Conflict.
                if (V_CountriesExists(v_Countries.coCode))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }

            }
            // The Location header is built from the route named DefaultApi, using the key as it
            // stands after the insert.
            return CreatedAtRoute("DefaultApi", new { id = v_Countries.coCode }, v_Countries);
        }

        // DELETE: api/V_Countries/5
        [ResponseType(typeof(V_Countries))]
        public IHttpActionResult DeleteV_Countries(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_Countries of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    V_Countries v_Countries = dbcontext.V_Countries.Find(id);
                    if (v_Countries == null)
                    {
                        return NotFound();
                    }

                    dbcontext.V_Countries.Remove(v_Countries);
                    dbcontext.SaveChanges();

                    // The deleted entity's values stay in memory after SaveChanges and are
                    // returned to the caller.
                    return Ok(v_Countries);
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
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    dbcontext.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private bool V_CountriesExists(int id)
        {
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                // Count > 0 runs a single COUNT query against a context of its own.
                return dbcontext.V_Countries.Count(e => e.coCode == id) > 0;
            }
        }
    }
}
