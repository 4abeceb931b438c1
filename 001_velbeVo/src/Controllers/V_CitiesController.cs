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
    /// Every action requires an authenticated caller, so unauthenticated requests are rejected
    /// before any action runs.
    /// </summary>
    [Authorize]
    public class V_CitiesController : System.Web.Http.ApiController
    {
        // GET: api/V_Cities
        public List<V_Cities> GetV_Cities()
        {
            try
            {
                LoggingManager.Info("Get V_Cities List");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // ToList runs the query inside the using block. A query left unenumerated
                    // would run only after the context is disposed, and would fail.
                    return dbcontext.V_Cities.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null; 
            
        }

       
        // PUT: api/V_Cities/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_Cities(int id, V_Cities v_Cities)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the key in the body must match. Otherwise 400 is returned before
            // the database is touched.
            if (id != v_Cities.ciCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_Cities of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Attaches the detached entity and marks every property modified, so
                    // SaveChanges writes all columns. A property left out of the request body is
                    // saved as its default value.
                    dbcontext.Entry(v_Cities).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // After any failure the row is looked up again. A missing row gives 404; anything
                // else is rethrown with its original stack.
                if (!V_CitiesExists(id))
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

        
        // POST: api/V_Cities
        [ResponseType(typeof(V_Cities))]
        public IHttpActionResult PostV_Cities(V_Cities v_Cities)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_Cities");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    dbcontext.V_Cities.Add(v_Cities);
                    dbcontext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // A failed insert whose key already exists becomes 409. Every other failure is
                // rethrown.
                if (V_CitiesExists(v_Cities.ciCode))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            return CreatedAtRoute("DefaultApi", new { id = v_Cities.ciCode }, v_Cities);
        }

        // DELETE: api/V_Cities/5
        [ResponseType(typeof(V_Cities))]
        public IHttpActionResult DeleteV_Cities(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_Cities od id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Find has to query the database here, because the new context has nothing
                    // cached.
                    V_Cities v_Cities = dbcontext.V_Cities.Find(id);
                    if (v_Cities == null)
                    {
                        return NotFound();
                    }

                    dbcontext.V_Cities.Remove(v_Cities);
                    dbcontext.SaveChanges();

                    return Ok(v_Cities);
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

        private bool V_CitiesExists(int id)
        {
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                return dbcontext.V_Cities.Count(e => e.ciCode == id) > 0;
            }
        }
    }
}
