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
using System.Web.Http.Results;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Common;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action in this controller requires an authenticated caller; anonymous requests are
    /// turned away before any method body runs.
    /// </summary>
    [Authorize]
    public class R_ApartmentTypesController : ApiController
    {
        public List<ApartmentType> GetApartmentTypes()
        {
            try
            {
                LoggingManager.Info("Get ApartmentTypes");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                        // ToList runs the query while the context is still open; handing back the
                        // deferred query would fail once the using block disposes the context.
                        return db.ApartmentTypes.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only when the query threw; the error is logged and the caller gets null
            // rather than an exception.
            return null;
        }

        // GET: api/R_ApartmentTypes/5
        [ResponseType(typeof(ApartmentType))]
        public IHttpActionResult GetApartmentType(int id)
        {
            try
            {
                LoggingManager.Info("Get ApartmentType" + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                   
                    // Find looks up by primary key, so null means no row has this atCode.
                    ApartmentType apartmenttype = db.ApartmentTypes.Find(id);
                    if (apartmenttype == null)
                    {
                        return NotFound();
                    }
                    return Ok(apartmenttype);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_ApartmentTypes/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutApartmentType(int id, ApartmentType apartmenttype)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the key in the body must agree, so the URL always names the row
            // that gets overwritten.
            if (id != apartmenttype.atCode)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save ApartmentType " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached entity Modified makes SaveChanges write every mapped
                    // column. Properties the client leaves out are saved with whatever values
                    // model binding gave them.
                    db.Entry(apartmenttype).State = EntityState.Modified;
                    db.SaveChanges();

                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // POST: api/R_ApartmentTypes
        [ResponseType(typeof(ApartmentType))]
        public IHttpActionResult PostApartmentType(ApartmentType apartmenttype)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Create ApartmentType");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.ApartmentTypes.Add(apartmenttype);
                    db.SaveChanges();
                }
                // atCode is read after SaveChanges so that a key set during the save reaches the
                // Location header built from the DefaultApi route.
                return CreatedAtRoute("DefaultApi", new { id = apartmenttype.atCode }, apartmenttype);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/R_ApartmentTypes/5
        [ResponseType(typeof(City))]
        public IHttpActionResult DeleteApartmentType(int id)
        {
            try
            {
                LoggingManager.Info("Delete ApartmentType " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // Remove needs an instance tracked by this same context, which is why the row
                    // is loaded with Find first.
                    ApartmentType apartmenttype = db.ApartmentTypes.Find(id);
                    if (apartmenttype == null)
                    {
                        return NotFound();
                    }

                    db.ApartmentTypes.Remove(apartmenttype);
                    db.SaveChanges();

                    // The body is the entity as it was loaded before the delete.
                    return Ok(apartmenttype);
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

        private bool ApartmentTypeExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                return db.ApartmentTypes.Count(e => e.atCode == id) > 0;
            }
        }
    }

}
