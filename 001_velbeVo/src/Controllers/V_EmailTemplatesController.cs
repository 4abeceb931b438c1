using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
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
    /// Every action requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_EmailTemplatesController : System.Web.Http.ApiController
    {
        // GET: api/V_EmailTemplates
        public List<V_EmailTemplates> GetV_EmailTemplates()
        {
            try
            {
                LoggingManager.Info("Get V_EmailTemplates List");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The list is built before the context is disposed. Entities come back
                    // detached and with no related data loaded.
                    return dbcontext.V_EmailTemplates.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Logs the error, then rethrows it unchanged so the failure reaches the caller.
                throw;
            }
            return null;

            
            
        }

        // GET: api/V_EmailTemplates/5
        [ResponseType(typeof(V_EmailTemplates))]
        public IHttpActionResult GetV_EmailTemplates(int id)
        {
            try
            {
                LoggingManager.Info("Entering into GetV_EmailTemplates method of id:"+id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Find checks the context's cache first. With a new context, that always means
                    // a database query by primary key.
                    V_EmailTemplates v_EmailTemplates = dbcontext.V_EmailTemplates.Find(id);
                    if (v_EmailTemplates == null)
                    {
                        return NotFound();
                    }

                    LoggingManager.Info("Template return ="+v_EmailTemplates);
                    return Ok(v_EmailTemplates);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
            
        }

        // PUT: api/V_EmailTemplates/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_EmailTemplates(int id, V_EmailTemplates v_EmailTemplates)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the template's ID, otherwise the request is rejected with
            // 400.
            if (id != v_EmailTemplates.ID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_EmailTemplates of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Every column of the row is overwritten with the values from the request
                    // body, including those the client left empty.
                    dbcontext.Entry(v_EmailTemplates).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only a concurrency exception is handled here, for example an UPDATE that
                // affected no rows. A missing row then becomes 404, and other exceptions are not
                // caught.
                if (!V_EmailTemplatesExists(id))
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

        // POST: api/V_EmailTemplates
        [ResponseType(typeof(V_EmailTemplates))]
        public IHttpActionResult PostV_EmailTemplates(V_EmailTemplates v_EmailTemplates)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_EmailTemplate");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    dbcontext.V_EmailTemplates.Add(v_EmailTemplates);
                    dbcontext.SaveChanges();
                }
            }
            catch (DbUpdateException)
            {
                // Only DbUpdateException is inspected here. If a template with the same ID already
                // exists, the result is 409; otherwise the exception is rethrown.
                if (V_EmailTemplatesExists(v_EmailTemplates.ID))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            // ID is read after SaveChanges, so a key assigned by the database on insert is already
            // in the entity.
            return CreatedAtRoute("DefaultApi", new { id = v_EmailTemplates.ID }, v_EmailTemplates);
        }

        // DELETE: api/V_EmailTemplates/5
        [ResponseType(typeof(V_EmailTemplates))]
        public IHttpActionResult DeleteV_EmailTemplates(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_EmailTemplate of id: " +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    V_EmailTemplates v_EmailTemplates = dbcontext.V_EmailTemplates.Find(id);
                    if (v_EmailTemplates == null)
                    {
                        return NotFound();
                    }

                    dbcontext.V_EmailTemplates.Remove(v_EmailTemplates);
                    dbcontext.SaveChanges();

                    return Ok(v_EmailTemplates);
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

        private bool V_EmailTemplatesExists(int id)
        {
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                // Runs in a context separate from the one whose save failed, so that context's
                // state cannot affect the check.
                return dbcontext.V_EmailTemplates.Count(e => e.ID == id) > 0;
            }
        }
    }
}
