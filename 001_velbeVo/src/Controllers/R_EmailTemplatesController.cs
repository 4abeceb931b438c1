/*
 * Serves authenticated Web API reads and writes for email template rows through Entity Framework,
 * and each action opens its own velbeVoLazyDisabledEntities context and disposes it before
 * responding. Reads take one of three forms: a URL-encoded filter turned into a parameterized
 * WHERE clause over the V_EmailTemplates view, the whole table, or a numeric key through Find.
 * Write actions check the bound model first and then save. Most actions log the call, catch any
 * exception, log it and return null, but the update action maps a concurrency failure to 404 or
 * rethrows it, checking with EmailTemplateExists on a separate context.
 */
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
using System.Data.SqlClient;
using System.Net.Http.Headers;
using System.Web.Security;
using System.Web;
using System.Web.Http.Results;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller, so an unauthenticated request is turned away
    /// before any action code runs.
    /// </summary>
    [Authorize]
    public class R_EmailTemplatesController : ApiController
    {
        // GET: api/EmailTemplates/5
        public List<V_EmailTemplates> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get V_EmailTemplates List of param value: " + paramValue);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // The filter arrives URL-encoded, so it is decoded first.
                    // SqlFilter.Parameterize then turns it into WHERE clause text and outputs a
                    // parameter list, which is passed with the query so the values travel as SQL
                    // parameters.
                    string decValue = System.Web.HttpUtility.UrlDecode(paramValue);
                        // Take(1) runs over the rows the raw query returns, so the list holds at
                        // most one view row even when the filter matches many, and is empty when
                        // nothing matches. NOLOCK reads without waiting on other transactions'
                        // locks.
                        return db.V_EmailTemplates.SqlQuery("SELECT DISTINCT * FROM V_EmailTemplates WITH(NOLOCK) WHERE " + SqlFilter.Parameterize(decValue, out var filterParameters, typeof(V_EmailTemplates)) + " ", filterParameters).AsQueryable().Take(1).ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception was logged, so the caller gets null instead of a
            // list.
            return null;
        }

        public List<EmailTemplate> GetEmailTemplates()
        {
            try
            {
                LoggingManager.Info("Get EmailTemplates List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                        // Loads every row of the table in a single query.
                        return db.EmailTemplates.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/EmailTemplates/5
        [ResponseType(typeof(EmailTemplate))]
        public IHttpActionResult GetEmailTemplate(int id)
        {
            try
            {
                LoggingManager.Info("Get EmailTemplate of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // Find checks tracked entities before querying, but this context is new, so
                    // the lookup goes to the database.
                    EmailTemplate emailTemplate = db.EmailTemplates.Find(id);
                    if (emailTemplate == null)
                    {
                        return NotFound();
                    }

                    return Ok(emailTemplate);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/EmailTemplates/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutEmailTemplate(int id, EmailTemplate emailTemplate)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // Rejects a body whose ID differs from the route id. For example, PUT .../5 with ID 7
            // returns 400 without touching the database.
            if (id != emailTemplate.ID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save EmailTemplate of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached entity Modified makes SaveChanges issue an UPDATE of
                    // its mapped columns by key without loading the row first. If no row matches,
                    // EF raises DbUpdateConcurrencyException.
                    db.Entry(emailTemplate).State = EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only the concurrency failure is handled here: a missing row yields 404 and any
                // other cause is rethrown. Other exception types pass through unlogged.
                if (!EmailTemplateExists(id))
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

        // POST: api/EmailTemplates
        [ResponseType(typeof(EmailTemplate))]
        public IHttpActionResult PostEmailTemplate(EmailTemplate emailTemplate)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save EmailTemplate");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.EmailTemplates.Add(emailTemplate);
                    db.SaveChanges();

                    // ID is read after SaveChanges, when EF has filled in any store-generated key,
                    // so the Location header built through the DefaultApi route points at the new
                    // row.
                    return CreatedAtRoute("DefaultApi", new { id = emailTemplate.ID }, emailTemplate);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }


        // DELETE: api/EmailTemplates/5
        [ResponseType(typeof(EmailTemplate))]
        public IHttpActionResult DeleteEmailTemplate(int id)
        {
            try
            {
                LoggingManager.Info("Delete EmailTemplate of id:" + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    EmailTemplate emailTemplate = db.EmailTemplates.Find(id);
                    if (emailTemplate == null)
                    {
                        return NotFound();
                    }

                    // Remove followed by SaveChanges deletes the row, and the entity loaded above
                    // is returned in the 200 body.
                    db.EmailTemplates.Remove(emailTemplate);
                    db.SaveChanges();

                    return Ok(emailTemplate);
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
        /// Needs its own context because PutEmailTemplate's context has already been disposed by
        /// the time its catch block runs. Returns true when at least one row has this ID.
        /// </summary>
        private bool EmailTemplateExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                return db.EmailTemplates.Count(e => e.ID == id) > 0;
            }
        }
    }
}
