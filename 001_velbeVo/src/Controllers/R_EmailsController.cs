/*
 * Exposes Web API endpoints that read, create, update and delete rows of the Emails set through
 * the entity context velbeVoLazyDisabledEntities. Each action opens its own context in a using
 * block and disposes it before returning, so no tracked entity lives beyond one call. Failures are
 * logged through LoggingManager. Most actions then return null instead of an error result.
 * PutEmail instead calls EmailExists after a failure to choose between 404 and 500.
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

using velbeVo.Common;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Configuration;

namespace velbeVo.Controllers
{
    [Authorize]
    public class R_EmailsController : ApiController
    {
        public Email Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Emails List with paramvalue: " + paramValue);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    string query = System.Web.HttpUtility.UrlDecode(paramValue);
                    // A null decoded value is sent as DBNull. ID = NULL matches no row, so
                    // FirstOrDefault then yields null.
                    return (db.Emails.SqlQuery("SELECT * FROM Emails WITH(NOLOCK) WHERE ID = @id ", new SqlParameter("@id", (object)query ?? DBNull.Value))).AsQueryable().FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        public R_EmailsController()
        {
            using (var db = new velbeVoLazyDisabledEntities())
                db.Configuration.LazyLoadingEnabled = false;
        }

        // GET: api/R_Emails
        public List<Email> GetEmails()
        {
            try
            {
                LoggingManager.Info("Get Emails List");
                // ToList materialises every row while the context is still open; the using
                // statement disposes it right after.
                using (var db = new velbeVoLazyDisabledEntities())
                    return db.Emails.ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/R_Emails/5
        [ResponseType(typeof(Email))]
        public IHttpActionResult GetEmail(int id)
        {
            try
            {
                LoggingManager.Info("Get Email of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // The context is new and tracks nothing, so Find goes to the database by
                    // primary key.
                    Email email = db.Emails.Find(id);
                    if (email == null)
                    {
                        return NotFound();
                    }

                    return Ok(email);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_Emails/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutEmail(int id, Email email)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's ID, so the update cannot hit a row other than the
            // one the URL names.
            if (id != email.ID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save Email of id:" + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached entity Modified makes SaveChanges issue an UPDATE of
                    // all its mapped columns without loading the row first. If no row has that ID,
                    // SaveChanges throws and the catch below answers 404.
                    db.Entry(email).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                // EmailExists opens a separate context to tell a missing row (404) from any other
                // failure (logged, 500).
                if (!EmailExists(id))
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

        // POST: api/R_Emails
        [ResponseType(typeof(Email))]
        public IHttpActionResult PostEmail(Email email)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save Email");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    db.Emails.Add(email);
                    db.SaveChanges();

                    // CreatedAtRoute builds the Location URL from the DefaultApi route, using
                    // email.ID as read after SaveChanges, and returns 201 with the saved entity.
                    return CreatedAtRoute("DefaultApi", new { id = email.ID }, email);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/R_Emails/5
        [ResponseType(typeof(Email))]
        public IHttpActionResult DeleteEmail(int id)
        {
            try
            {
                LoggingManager.Info("Delete Email of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // The row is loaded first, so an unknown id gives 404 and the removed entity
                    // can be returned in the 200 body.
                    Email email = db.Emails.Find(id);
                    if (email == null)
                    {
                        return NotFound();
                    }

                    db.Emails.Remove(email);
                    db.SaveChanges();
                    return Ok(email);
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
            using (var db = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {

                    db.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Counts rows with this ID; a count above zero means the row exists.
        /// </summary>
        private bool EmailExists(int id)
        {
            using (var db = new velbeVoLazyDisabledEntities())
            {
                return db.Emails.Count(e => e.ID == id) > 0;
            }
        }
    }
}
