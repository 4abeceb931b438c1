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
    /// Every action in this controller requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class R_LanguageCodesController : ApiController
    {
        // GET: api/LanguageCodes

        public List<LanguageCode> GetLanguageCodes()
        {
            try
            {
                LoggingManager.Info("GetLanguageCodes List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                        // ToList runs the query before the using block disposes the context.
                        return db.LanguageCodes.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Unlike the other list actions, a failure here reaches the caller as HTTP 500
                // instead of a null list.
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
            return null;
        }

        // GET: api/LanguageCodes/5
        [ResponseType(typeof(LanguageCode))]
        public IHttpActionResult GetLanguageCode(int id)
        {
            try
            {
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Info("Entering into GetLanguageCode method of id: " + id.ToString());

                    // A null from Find means no language code has this lcID.
                    LanguageCode languageCode = db.LanguageCodes.Find(id);
                    if (languageCode == null)
                    {
                        return NotFound();
                    }

                    return Ok(languageCode);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/LanguageCodes/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutLanguageCode(int id, LanguageCode languageCode)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            // The route id must equal lcID in the body, so the update always targets the row named
            // in the URL.
            if (id != languageCode.lcID)
            {
                return BadRequest();
            }
            try
            {
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Info("Entering into PutLanguageCode method of id: " + id.ToString());
                    // Modified state makes SaveChanges update every column, so omitted properties
                    // overwrite stored values with their bound defaults.
                    db.Entry(languageCode).State = EntityState.Modified;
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

        // POST: api/LanguageCodes
        [ResponseType(typeof(LanguageCode))]
        public IHttpActionResult PostLanguageCode(LanguageCode languageCode)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Info("Entering into PostLanguageCode method.");
                    db.LanguageCodes.Add(languageCode);
                    db.SaveChanges();

                    // lcID is read after SaveChanges so that a key set during the save is used in
                    // the Location header.
                    return CreatedAtRoute("DefaultApi", new { id = languageCode.lcID }, languageCode);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

                // DELETE: api/LanguageCodes/5
        [ResponseType(typeof(LanguageCode))]
        public IHttpActionResult DeleteLanguageCode(int id)
        {
            try
            {
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Info("Entering into PostLanguageCode method of id: " + id.ToString());

                    // The row is loaded into this context first because Remove needs a tracked
                    // instance.
                    LanguageCode languageCode = db.LanguageCodes.Find(id);
                    if (languageCode == null)
                    {
                        return NotFound();
                    }

                    db.LanguageCodes.Remove(languageCode);
                    db.SaveChanges();
                    // Returns the removed entity as it was loaded.
                    return Ok(languageCode);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
    }
}
