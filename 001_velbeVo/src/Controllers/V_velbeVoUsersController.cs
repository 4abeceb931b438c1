using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Dal.Models;
using velbeVo.Common;

namespace velbeVo.Controllers
{
    /// <summary>
    /// All actions, including the lookup by usCode, require an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_velbeVoUsersController : System.Web.Http.ApiController
    {

        /// <summary>
        /// Returns a list with at most one user whose usCode equals paramValue, or an empty list
        /// when none matches.
        /// </summary>
        public List<V_velbeVoUsers> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Entering into GetSelectedBuddy method");
                LoggingManager.Info("paramValue" + paramValue);

                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Decodes once more after model binding, so a '+' in the bound value becomes a
                    // space and a remaining '%41' becomes 'A'.
                    string str = HttpUtility.UrlDecode(paramValue);
                    // The value is passed as a parameter and never spliced into the SQL text. A
                    // null value is sent as DBNull, and usCode = NULL matches no rows under
                    // standard SQL comparison.
                    var v_velbeVoUsers = dbcontext.V_velbeVoUsers.SqlQuery("SELECT DISTINCT * FROM V_velbeVoUsers  WHERE usCode=@usCode  ", new SqlParameter("@usCode", (object)str ?? DBNull.Value)).AsQueryable().Take(1);
                    // Take(1) is applied to the raw query's results, so at most the first row is
                    // returned.
                    return v_velbeVoUsers.ToList();

                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // The client receives a bare 500 with no body. The exception detail is kept only
                // in the log.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
            return null;
        }

        // GET: api/V_velbeVoUsers
        public List<V_velbeVoUsers> GetV_velbeVoUsers()
        {
            try
            {
                LoggingManager.Info("Get V_velbeVoUsers List");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The list is materialised before the context is disposed, and the entities
                    // are returned detached.
                    return dbcontext.V_velbeVoUsers.ToList();
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
            return null;
        }

        // GET: api/V_velbeVoUsers/5
        [ResponseType(typeof(V_velbeVoUsers))]
        public IHttpActionResult GetV_velbeVoUsers(int id)
        {
            try
            {
                LoggingManager.Info("Get V_velbeVoUsers"+id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    V_velbeVoUsers v_velbeVoUsers = dbcontext.V_velbeVoUsers.Find(id);
                    if (v_velbeVoUsers == null)
                    {
                        return NotFound();
                    }

                    return Ok(v_velbeVoUsers);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
            
        }

        // PUT: api/V_velbeVoUsers/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_velbeVoUsers(int id, V_velbeVoUsers v_velbeVoUsers)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must match usID, otherwise 400 is returned before any database work.
            if (id != v_velbeVoUsers.usID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_velbeVoUsers" +id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    // All columns are updated from the request body, so omitted fields are saved
                    // as defaults.
                    dbcontext.Entry(v_velbeVoUsers).State = System.Data.Entity.EntityState.Modified;
                    dbcontext.SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only concurrency failures are caught here. A vanished row becomes 404; anything
                // else is rethrown.
                if (!V_velbeVoUsersExists(id))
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

        // POST: api/V_velbeVoUsers
        [ResponseType(typeof(V_velbeVoUsers))]
        public IHttpActionResult PostV_velbeVoUsers(V_velbeVoUsers v_velbeVoUsers)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save V_velbeVoUsers");
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    dbcontext.V_velbeVoUsers.Add(v_velbeVoUsers);
                    dbcontext.SaveChanges();
                }
            }
            catch (DbUpdateException)
            {
                // A DbUpdateException for a usID that already exists becomes 409 Conflict.
                if (V_velbeVoUsersExists(v_velbeVoUsers.usID))
                {
                    return Conflict();
                }
                else
                {
                    throw;
                }
            }

            // usID is read after the insert, so a database-assigned value is the one used in the
            // Location header.
            return CreatedAtRoute("DefaultApi", new { id = v_velbeVoUsers.usID }, v_velbeVoUsers);
        }

        // DELETE: api/V_velbeVoUsers/5
        [ResponseType(typeof(V_velbeVoUsers))]
        public IHttpActionResult DeleteV_velbeVoUsers(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_velbeVoUsers" + id.ToString());
                using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
                {
                    V_velbeVoUsers v_velbeVoUsers = dbcontext.V_velbeVoUsers.Find(id);
                    if (v_velbeVoUsers == null)
                    {
                        return NotFound();
                    }

                    dbcontext.V_velbeVoUsers.Remove(v_velbeVoUsers);
                    dbcontext.SaveChanges();

                    return Ok(v_velbeVoUsers);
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

        private bool V_velbeVoUsersExists(int id)
        {
            using (var dbcontext = new Dal.velbeVoLazyDisabledEntities())
            {
                // Count > 0 asks the database whether any row with this usID exists, using a fresh
                // context.
                return dbcontext.V_velbeVoUsers.Count(e => e.usID == id) > 0;
            }
        }
    }
}
