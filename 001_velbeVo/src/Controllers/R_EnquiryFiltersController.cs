/*
 * Exposes the EnquiryFilters table over a Web API: a filtered listing, a full listing, fetch by
 * ID, update, create and delete. Every action opens its own context in a using block, so no
 * database state is shared between requests. Exceptions raised during the database work are caught
 * and passed to LoggingManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Common;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Only authenticated callers reach any action here; other requests are refused before the
    /// method runs.
    /// </summary>
    [Authorize]
    public class R_EnquiryFiltersController : ApiController
    {
        public List<EnquiryFilter> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get EnquiryFilter List of paramvalue: " + paramValue);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // paramValue carries a filter condition, which is URL-decoded once more here
                    // so that a percent-encoded condition arrives as plain text.
                    string condition = HttpUtility.UrlDecode(paramValue);
                    // SqlFilter.Parameterize returns the text placed after WHERE and fills
                    // filterParameters, given EnquiryFilter as the type. Both outputs go to
                    // SqlQuery together, so they must come from this one call.
                    string sqlQuery = "SELECT DISTINCT * FROM EnquiryFilters  WHERE " + SqlFilter.Parameterize(condition, out var filterParameters, typeof(EnquiryFilter)) + " ORDER BY efFilterName";
                    // Rows come back sorted by efFilterName, and Take keeps the first 15; for
                    // example, 40 matching rows yield the 15 with the lowest names.
                    return db.EnquiryFilters.SqlQuery(sqlQuery, filterParameters).AsQueryable().Take(15).ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        public List<EnquiryFilter> GetEnquiryFilters()
        {
            try
            {
                LoggingManager.Info("Get EnquiryFilters List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Loads the whole table, with no row limit and no ordering.
                    return db.EnquiryFilters.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }


        [ResponseType(typeof(EnquiryFilter))]
        public IHttpActionResult GetEnquiryFilter(int id)
        {
            try
            {
                LoggingManager.Info("Get EnquiryFilter of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks among entities the context already tracks before it queries; with
                    // a fresh context this is a single lookup by primary key.
                    EnquiryFilter enqFilter = db.EnquiryFilters.Find(id);
                    if (enqFilter == null)
                    {
                        return NotFound();
                    }

                    return Ok(enqFilter);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }


        [ResponseType(typeof(void))]
        public IHttpActionResult PutEnquiryFilter(int id, EnquiryFilter enquiryFilter)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the body's ID must agree; for example, a PUT to id 5 with a body ID
            // of 7 gets a 400 before any database work.
            if (id != enquiryFilter.ID)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save EnquiryFilter of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Attaching the entity as Modified marks every column for update, so the body
                    // must carry all fields. If no row has this ID, SaveChanges throws and the
                    // catch logs it.
                    db.Entry(enquiryFilter).State = System.Data.Entity.EntityState.Modified;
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



        [ResponseType(typeof(EnquiryFilter))]
        public IHttpActionResult PostEnquiryFilter(EnquiryFilter enquiryFilter)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                LoggingManager.Info("Post EnquiryFilter");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.EnquiryFilters.Add(enquiryFilter);
                    db.SaveChanges();
                }
                // enquiryFilter.ID is read after SaveChanges, which writes back a store-generated
                // key. The DefaultApi route builds the Location header from that ID.
                return CreatedAtRoute("DefaultApi", new { id = enquiryFilter.ID }, enquiryFilter);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }



        [ResponseType(typeof(EnquiryFilter))]
        public IHttpActionResult DeleteEnquiryFilter(int id)
        {
            try
            {
                LoggingManager.Info("Delete EnquiryFilter of id:  " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    EnquiryFilter enqFilter = db.EnquiryFilters.Find(id);
                    if (enqFilter == null)
                    {
                        return NotFound();
                    }

                    // Remove needs a tracked entity, which is why Find runs first; the deleted row
                    // is echoed in the 200 response.
                    db.EnquiryFilters.Remove(enqFilter);
                    db.SaveChanges();

                    return Ok(enqFilter);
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

        private bool EnquiryFilterExists(int id)
        {
            return ((velbeVoEntities)new velbeVoLazyDisabledEntities()).EnquiryFilters.Count(e => e.ID == id) > 0;
        }
    }
}
