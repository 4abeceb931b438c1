using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Common;
using Newtonsoft.Json;
namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action requires an authenticated caller; requests without one are rejected before any
    /// action runs.
    /// </summary>
    [Authorize]
    public class R_CodedNotesController : ApiController
    {

        public R_CodedNotesController()
        {
            using (var db = new velbeVoLazyDisabledEntities())
                db.Configuration.LazyLoadingEnabled = false;
        }

        // GET: api/R_CodedNotes
        public string GetCodedNotes()
        {
            try
            {
                LoggingManager.Info("Get Coded Notes List");
                using (var db = new velbeVoLazyDisabledEntities())
                    return JsonConvert.SerializeObject(db.CodedNotes.ToList());
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/R_CodedNotes/5
        [ResponseType(typeof(CodedNote))]
        public IHttpActionResult GetCodedNote(int id)
        {
            try
            {
                LoggingManager.Info("Get Coded Note of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key and checks entities already tracked by this
                    // context before querying.
                    CodedNote codedNote = db.CodedNotes.Find(id);
                    if (codedNote == null)
                    {
                        return NotFound();
                    }

                    return Ok(codedNote);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_CodedNotes/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutCodedNote(int id, CodedNote codedNote)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's cnCode key; a mismatch gives 400 before the
            // database is touched.
            if (id != codedNote.cnCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Put Coded Note of id:" + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Attaching as Modified makes SaveChanges write every mapped column, so
                    // properties left out of the body are stored as their default values.
                    db.Entry(codedNote).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (System.Exception ex)
            {
                // A save failure is classified by re-querying in a fresh context: a missing row
                // gives 404, any other failure is logged and gives 500.
                if (!CodedNoteExists(id))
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

        // POST: api/R_CodedNotes
        [ResponseType(typeof(CodedNote))]
        public IHttpActionResult PostCodedNote(CodedNote codedNote)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Post Coded Note");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    db.CodedNotes.Add(codedNote);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return InternalServerError();
            }
            // cnCode is read after SaveChanges, so a key generated by the database is the one
            // placed in the Location header built from the "DefaultApi" route.
            return CreatedAtRoute("DefaultApi", new { id = codedNote.cnCode }, codedNote);
        }

        // DELETE: api/R_CodedNotes/5
        [ResponseType(typeof(CodedNote))]
        public IHttpActionResult DeleteCodedNote(int id)
        {
            try
            {
                LoggingManager.Info("Delete Coded Note of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    CodedNote codedNote = db.CodedNotes.Find(id);
                    if (codedNote == null)
                    {
                        return NotFound();
                    }

                    db.CodedNotes.Remove(codedNote);
                    db.SaveChanges();

                    // The body returns the entity as it was loaded before removal.
                    return Ok(codedNote);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// base.Dispose must still run so ApiController releases its own resources.
        /// </summary>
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
        /// Uses its own context, because the one that failed in PutCodedNote has already been
        /// disposed.
        /// </summary>
        private bool CodedNoteExists(int id)
        {
            using (var db = new velbeVoLazyDisabledEntities())
            {
                return db.CodedNotes.Count(e => e.cnCode == id) > 0;
            }
        }
    }
}
