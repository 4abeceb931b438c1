using System;
using System.Collections.Generic;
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
    /// No action in this controller is reachable without an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_LiveClientsController : System.Web.Http.ApiController
    {
        // GET: api/V_LiveClients
        public List<V_LiveClients> GetV_LiveClients()
        {
            try
            {
                LoggingManager.Info("Get V_LiveClients List");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Materialising here, inside the using block, matters. A deferred query would
                    // be enumerated after the context is disposed.
                    return dbcontext.V_LiveClients.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // The exception is logged and then rethrown with its stack preserved.
                throw;
            }
            return null;
            
        }

        // GET: api/V_LiveClients/5
        [ResponseType(typeof(V_LiveClients))]
        public IHttpActionResult GetV_LiveClients(int id)
        {
            try
            {
                LoggingManager.Info("Get V_LiveClients of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Find queries by primary key because the new context has nothing cached.
                    V_LiveClients v_LiveClients = dbcontext.V_LiveClients.Find(id);
                    if (v_LiveClients == null)
                    {
                        return NotFound();
                    }

                    return Ok(v_LiveClients);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
            
        }

        // PUT: api/V_LiveClients/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_LiveClients(int id, V_LiveClients v_LiveClients)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // clCode in the body must equal the route id, otherwise 400 is returned and nothing is
            // saved.
            if (id != v_LiveClients.clCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_LiveClients of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The client's object replaces the stored row column for column, because every
                    // property is marked modified.
                    dbcontext.Entry(v_LiveClients).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Whatever the failure, a row that no longer exists is answered with 404.
                if (!V_LiveClientsExists(id))
                {
                    return NotFound();
                }
                else
                {
                    LoggingManager.Error(ex);
                    throw;
                }
            }
            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/V_LiveClients
        [ResponseType(typeof(V_LiveClients))]
        public IHttpActionResult PostV_LiveClients(V_LiveClients v_LiveClients)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_LiveClients " );
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    dbcontext.V_LiveClients.Add(v_LiveClients);
                    dbcontext.SaveChanges();
                    // The 201 result is built inside the using block, after SaveChanges has filled
                    // in any database-generated clCode.
                    return CreatedAtRoute("DefaultApi", new { id = v_LiveClients.clCode }, v_LiveClients);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;


        }

        // DELETE: api/V_LiveClients/5
        [ResponseType(typeof(V_LiveClients))]
        public IHttpActionResult DeleteV_LiveClients(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_LiveClients of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    V_LiveClients v_LiveClients = dbcontext.V_LiveClients.Find(id);
                    if (v_LiveClients == null)
                    {
                        return NotFound();
                    }

                    // Remove then SaveChanges issues the DELETE. The entity object stays usable
                    // afterwards and is returned.
                    dbcontext.V_LiveClients.Remove(v_LiveClients);
                    dbcontext.SaveChanges();

                    return Ok(v_LiveClients);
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

        private bool V_LiveClientsExists(int id)
        {
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                // The check opens a context of its own rather than reusing the one that failed.
                return dbcontext.V_LiveClients.Count(e => e.clCode == id) > 0;
            }
        }
    }
}
