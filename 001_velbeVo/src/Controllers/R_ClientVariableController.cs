using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

using velbeVo.Common;

using velbeVo.Dal.Models;

namespace velbeVo.Controllers
{
    /// <summary>
    /// This resolves to the Web API attribute from System.Web.Http, so every action here needs an
    /// authenticated caller.
    /// </summary>
    [Authorize]
    public class R_ClientVariableController : ApiController
    {
        // GET: api/R_ClientVariable
        public List<ClientVariable> GetClientVariables()
        {
            // Retrieve all data in ClientVariables table 
            try
            {
                LoggingManager.Info("Get ClientVariables");
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // ToList runs the query before the context is disposed at the end of the using
                    // block.
                    return db.ClientVariables.ToList<ClientVariable>();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged; the caller then gets null rather
            // than a list.
            return null;
        }

        // GET: api/R_ClientVariable/5
        [ResponseType(typeof(ClientVariable))]
        public IHttpActionResult GetClientVariable(int id)
        {
            // Find a single row data in ClientVariable table
            try
            {
                LoggingManager.Info("Get ClientVariable" + id);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    ClientVariable clientVariable = db.ClientVariables.Find(id);
                    if (clientVariable == null)
                    {
                        return NotFound();
                    }
                    return Ok(clientVariable);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // As in the other actions, a logged exception ends in a null result.
            return null;
        }

        // PUT: api/R_ClientVariable/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutClientVariable(int id, ClientVariable ClientVariable)
        {
            // Save a single row data in ClientVariable table
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must match the key in the body; a mismatch is rejected before the
            // database is touched.
            if (id != ClientVariable.cvId)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save ClientVariable " + id);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Marking the posted object Modified makes SaveChanges write every mapped
                    // column from it; if no row has that key, SaveChanges throws and the catch
                    // below logs it.
                    db.Entry(ClientVariable).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    return StatusCode(System.Net.HttpStatusCode.NoContent);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // POST: api/R_ClientVariable
        [ResponseType(typeof(ClientVariable))]
        public IHttpActionResult PostClientVariable(ClientVariable ClientVariable)
        {
            // Save a new row data in ClientVariable table
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                LoggingManager.Info("Create ClientVariable");
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    db.ClientVariables.Add(ClientVariable);
                    db.SaveChanges();
                }
                // cvId is read after SaveChanges, when any store-generated key has been copied
                // back onto the entity.
                return CreatedAtRoute("DefaultApi", new { id = ClientVariable.cvId }, ClientVariable);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/R_ClientVariable/5
        [ResponseType(typeof(City))]
        public IHttpActionResult DeleteClientVariable(int id)
        {
            // Delete a single row data from ClientVariable table
            try
            {
                LoggingManager.Info("Delete ClientVariable " + id);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    ClientVariable clientVariable = db.ClientVariables.Find(id);
                    if (clientVariable == null)
                    {
                        return NotFound();
                    }
                    db.ClientVariables.Remove(clientVariable);
                    db.SaveChanges();
                    // The removed entity is still returned in the response body.
                    return Ok(clientVariable);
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
            using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    db.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private bool ClientVariableExists(int id)
        {
            using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
            {
                return db.ClientVariables.Count(e => e.cvId == id) > 0;
            }
        }
    }
}
