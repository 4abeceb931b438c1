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
    /// Any authenticated user may call these actions, whatever their role.
    /// </summary>
    [Authorize]
    public class R_ClientGroupsController : ApiController
    {

        public R_ClientGroupsController()
        {
            try
            {
                LoggingManager.Info("R_ClientGroups List");
                using (velbeVoEntities entity = new velbeVoLazyDisabledEntities()) 
                {
                    entity.Configuration.LazyLoadingEnabled = false;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
        }

        // GET: api/ClientGroups
        public List<ClientGroup> GetClientGroups()
        {
            try
            {
                LoggingManager.Info("GetClientGroups List");
                using (velbeVoEntities entity = new velbeVoLazyDisabledEntities()) 
                {
                    // ToList loads every group before the context is disposed.
                    return entity.ClientGroups.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // On failure the error is logged and null is returned.
            return null;
        }

        // GET: api/ClientGroups/5
        [ResponseType(typeof(velbeVo.Dal.Models.ClientGroup))]
        public IHttpActionResult GetClientGroup(int id)
        {
            try
            {
                LoggingManager.Info("Get Client Group of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key, cgCode.
                    ClientGroup clientGroup = db.ClientGroups.Find(id);
                    if (clientGroup == null)
                    {
                        return NotFound();
                    }

                    return Ok(clientGroup);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/ClientGroups/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutClientGroup(int id, velbeVo.Dal.Models.ClientGroup clientGroup)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must match cgCode in the body, or the request gets 400.
            if (id != clientGroup.cgCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Put Client Group of id:" + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The detached group is attached as Modified, so every mapped column is
                    // overwritten from the request body.
                    db.Entry(clientGroup).State = EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the save ends up here. A missing cgCode gives 404 even if the
                // save failed for another reason, and anything else is logged and returned as 500.
                // Errors raised by the existence check itself are not caught.
                if (!ClientGroupExists(id))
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

        // POST: api/ClientGroups
        [ResponseType(typeof(velbeVo.Dal.Models.ClientGroup))]
        public IHttpActionResult PostClientGroup(velbeVo.Dal.Models.ClientGroup clientGroup)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Post Client Group");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.ClientGroups.Add(clientGroup);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Save failures return 500 rather than propagating.
                return InternalServerError();
            }
            // The Created response is built after the context is disposed. cgCode already holds
            // any key the store generated during SaveChanges.
            return CreatedAtRoute("DefaultApi", new { id = clientGroup.cgCode }, clientGroup);
        }

        // DELETE: api/ClientGroups/5
        [ResponseType(typeof(velbeVo.Dal.Models.ClientGroup))]
        public IHttpActionResult DeleteClientGroup(int id)
        {
            try
            {
                LoggingManager.Info("Delete Client Group of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    ClientGroup clientGroup = db.ClientGroups.Find(id);
                    if (clientGroup == null)
                    {
                        return NotFound();
                    }

                    db.ClientGroups.Remove(clientGroup);
                    db.SaveChanges();

                    // The removed group is returned in the 200 body.
                    return Ok(clientGroup);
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

        private bool ClientGroupExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                // Count greater than zero means a row with this cgCode exists.
                return db.ClientGroups.Count(e => e.cgCode == id) > 0;
            }
        }
    }
}
