/*
 * Serves authenticated Web API reads and writes for user time zone rows through Entity Framework,
 * and each action creates its own velbeVoLazyDisabledEntities context. Reads take one of three
 * forms: a URL-encoded filter turned into a parameterized WHERE clause, the whole table, or a
 * numeric key through Find. Updates and creates use tzCode as the identifying value for the route
 * id. Write actions check the bound model before saving, and every action that reaches the
 * database catches any exception, logs it and returns null rather than an error response.
 */
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using velbeVo.Common;
using System.Data.SqlClient;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Only authenticated callers reach these actions.
    /// </summary>
    [Authorize]
    public class R_UserTimeZonesController : ApiController
    {
      
        // GET: api/UserTimeZones/5
        public List<UserTimeZone> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get UserTime Zones  List of paramValue" + paramValue);

                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The encoded filter is decoded here, and SqlFilter.Parameterize below
                    // produces the WHERE text together with the parameters that go with the query.
                    string decValue = System.Web.HttpUtility.UrlDecode(paramValue);
                    
                        // Rows are sorted by tzCode before Take(1), so when the filter matches
                        // several zones the one with the smallest tzCode is returned. With no
                        // match the list is empty.
                        return db.UserTimeZones.SqlQuery("SELECT DISTINCT * FROM UserTimeZones "
                            + " WHERE " + SqlFilter.Parameterize(decValue, out var filterParameters, typeof(UserTimeZone)) +

                            "  ORDER BY tzCode ", filterParameters).AsQueryable().Take(1).ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        public List<UserTimeZone> GetUserTimeZones()
        {
            try
            {
                LoggingManager.Info("Get UserTimeZones List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // Returns the full table unsorted, in whatever order the database yields.
                    return db.UserTimeZones.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/UserTimeZones/5
        [ResponseType(typeof(UserTimeZone))]
        public IHttpActionResult GetUserTimeZone(int id)
        {
            try
            {
                LoggingManager.Info("Get UserTimeZone of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // Find looks up by the entity's primary key. A missing row gives 404, not
                    // null.
                    UserTimeZone userTimeZone = db.UserTimeZones.Find(id);
                    if (userTimeZone == null)
                    {
                        return NotFound();
                    }
                    return Ok(userTimeZone);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/UserTimeZones/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutUserTimeZone(int id, UserTimeZone userTimeZone)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal tzCode. For example, PUT .../3 with tzCode 4 returns 400
            // before any database work.
            if (id != userTimeZone.tzCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save UserTimeZone of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marked Modified so SaveChanges updates the row by key without loading it
                    // first. Any failure, including no row matching, falls to the catch below and
                    // yields null.
                    db.Entry(userTimeZone).State = EntityState.Modified;

                    db.SaveChanges();
                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch(Exception ex)
            {
                LoggingManager.Error(ex);
            }
          
            return null;
        }

        // POST: api/UserTimeZones
        [ResponseType(typeof(UserTimeZone))]
        public IHttpActionResult PostUserTimeZone(UserTimeZone userTimeZone)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save UserTimeZone");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.UserTimeZones.Add(userTimeZone);
                    db.SaveChanges();
                }
                // tzCode is read from the object after the context is disposed. It holds the bound
                // value, or any store-generated key SaveChanges set, and becomes the id in the
                // Location URL.
                return CreatedAtRoute("DefaultApi", new { id = userTimeZone.tzCode }, userTimeZone);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/UserTimeZones/5
        [ResponseType(typeof(UserTimeZone))]
        public IHttpActionResult DeleteUserTimeZone(int id)
        {
            try
            {
                LoggingManager.Info("Delete UserTimeZone of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    UserTimeZone userTimeZone = db.UserTimeZones.Find(id);
                    if (userTimeZone == null)
                    {
                        return NotFound();
                    }
                    // The row is deleted only after Find confirmed it exists, and the loaded
                    // entity is echoed back in the 200 body.
                    db.UserTimeZones.Remove(userTimeZone);
                    db.SaveChanges();
                    return Ok(userTimeZone);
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
            velbeVoEntities db = new velbeVoLazyDisabledEntities();
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Counts rows whose tzCode equals id and returns true when at least one exists.
        /// </summary>
        private bool UserTimeZoneExists(int id)
        {
                velbeVoEntities db = new velbeVoLazyDisabledEntities();
                return db.UserTimeZones.Count(e => e.tzCode == id) > 0;
        }
    }
}
