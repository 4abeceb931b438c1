/*
 * Web API controller for EmailApartmentVerification records with list, get, update, create and
 * delete actions. Creating a record does more than insert it: it also stamps the matching
 * enquiry's last and next action times, writes a landlord chase audit row when that enquiry is
 * automated, and passes the enquiry code to a Solr service. Each action opens its own
 * velbeVoLazyDisabledEntities context; errors are logged and the action then returns null instead
 * of an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Data.Entity;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Email Apartment Verifications Controller
    /// </summary>
    [AuthorizeAttribute]
    public class R_EmailApartmentVerificationsController : ApiController
    {
        /// <summary>
        /// Constructor to disable Lazy loading
        /// </summary>
        public R_EmailApartmentVerificationsController()
        {
            // This context is held only in a local variable, so the lazy-loading setting reaches
            // no other code; every action below creates its own context.
            velbeVoEntities db = new velbeVoLazyDisabledEntities();
            db.Configuration.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// Get the list of Email Apartment Verifications
        /// </summary>
        /// <returns>List of EmailApartmentVerifications</returns>
        public List<EmailApartmentVerification> GetEmailApartmentVerifications()
        {
            try
            {
                Common.LoggingManager.Info("Get EmailApartmentVerifications List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // ToList runs the query while the context is still open, so the list is
                    // complete before the context is disposed.
                    return db.EmailApartmentVerifications.ToList();
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Get the EmailApartmentVerification by id
        /// </summary>
        /// <param name="id">EmailApartmentVerification id</param>
        /// <returns>
        /// EmailApartmentVerification object if id is valid else null
        /// </returns>
        [ResponseType(typeof(EmailApartmentVerification))]
        public IHttpActionResult GetEmailApartmentVerification(int id)
        {
            try
            {
                Common.LoggingManager.Info("Get EmailApartmentVerification of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks the row up by primary key on a fresh context.
                    EmailApartmentVerification emailApartmentVerification = db.EmailApartmentVerifications.Find(id);
                    if (emailApartmentVerification == null)
                    {
                        return NotFound();
                    }

                    return Ok(emailApartmentVerification);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Save the emailApartmentVerification by id
        /// </summary>
        /// <param name="id">EmailApartmentVerification id</param>
        /// <param name="emailApartmentVerification">EmailApartmentVerification object</param>
        /// <returns>
        /// Appropriate HTTP status code
        /// </returns>
        [ResponseType(typeof(void))]
        public IHttpActionResult PutEmailApartmentVerification(int id, EmailApartmentVerification emailApartmentVerification)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's ID, so one request cannot update a different row
            // than it names.
            if (id != emailApartmentVerification.ID)
            {
                return BadRequest();
            }

            try
            {
                Common.LoggingManager.Info("Save EmailApartmentVerification of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached object Modified makes SaveChanges update every mapped
                    // column for that ID without loading the row; if the save fails, including
                    // when no row has that ID, the error is only logged and null is returned, with
                    // no 404 case.
                    db.Entry(emailApartmentVerification).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Save the emailApartmentVerification.
        /// </summary>
        /// <param name="emailApartmentVerification">EmailApartmentVerification object</param>
        /// <returns>
        /// EmailApartmentVerification object
        /// </returns>
        [ResponseType(typeof(EmailApartmentVerification))]
        public IHttpActionResult PostEmailApartmentVerification(EmailApartmentVerification emailApartmentVerification)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                Common.LoggingManager.Info("Save EmailApartmentVerification");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.EmailApartmentVerifications.Add(emailApartmentVerification);
                    // The verification is saved before the enquiry lookup, so it stays stored even
                    // if a later step throws; in that case the caller gets null although the row
                    // exists, and the ID passed to the audit below is the one the verification
                    // holds after this save.
                    db.SaveChanges();

                    // The enquiry is matched by enCode against the verification's avEnquiryRef;
                    // when none matches, only the verification is saved and no Solr call is made.
                    Enquiry enquiry = db.Enquiries.FirstOrDefault(x => x.enCode == emailApartmentVerification.avEnquiryRef);
                    if (enquiry != null)
                    {
                        // Saving at 10:00 sets the last actioned time to 10:00 and schedules the
                        // next action for 12:00.
                        enquiry.enEDDateLastActioned = DateTime.Now;
                        enquiry.enEDDateNextAction = DateTime.Now.AddHours(2);

                        // Comparing with true also covers a null flag, which like false skips the
                        // audit.
                        if (enquiry.enEDIsAutomatedEnquiry == true)
                        {
                            // The audit goes through its own context and is saved at once, so it
                            // is committed before the enquiry changes are saved on the next step;
                            // if that second save fails, the audit row remains.
                            InsertLandlordChaseAudit(emailApartmentVerification.ID);
                        }
                    }
                    // Persists the changed enquiry dates; when no enquiry matched there is nothing
                    // left to save.
                    db.SaveChanges();

                    if (enquiry != null)
                    {
                        // The Solr call comes only after the enquiry changes are saved, and an
                        // exception from it ends in the catch below.
                        ContinuousService.Common.Entities.SolrService solrService = new ContinuousService.Common.Entities.SolrService();
                        solrService.AddEnquiry(enquiry.enCode);
                    }
                }
                // Built from the ID held after the first save.
                return CreatedAtRoute("DefaultApi", new { id = emailApartmentVerification.ID }, emailApartmentVerification);
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            // Reached only after an exception, which can happen after the verification was already
            // saved.
            return null;
        }

        /// <summary>
        /// To insert record in landlord chase audit table.
        /// </summary>
        /// <param name="verificationId">
        /// Verification id
        /// </param>
        private void InsertLandlordChaseAudit(int? verificationId)
        {
            // Errors are caught and logged here, so a failed audit insert does not stop the
            // creation of the verification.
            try
            {
                Common.LoggingManager.Debug("Entered into Insert Landlord Chase Audit Method");
                Common.LoggingManager.Debug("Verification Id: " + verificationId);

                using (velbeVoEntities entities = new velbeVoLazyDisabledEntities())
                {
                    // Only the verification ID and the send time are set; every other column keeps
                    // its default.
                    LandlordChaseAudit chaseAudit = new LandlordChaseAudit
                    {
                        lc_VerificationId = verificationId,
                        lc_CheckAvailabilityDateSent = DateTime.Now
                    };
                    entities.LandlordChaseAudits.Add(chaseAudit);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error("Error occured while inserting landlord chase audit record: " + ex);
            }
        }

        /// <summary>
        /// Delete the emailApartmentVerification by id
        /// </summary>
        /// <param name="id">The emailApartmentVerification id</param>
        /// <returns>
        /// HTTP response if success and null otherwise.
        /// </returns>
        [ResponseType(typeof(EmailApartmentVerification))]
        public IHttpActionResult DeleteEmailApartmentVerification(int id)
        {
            try
            {
                Common.LoggingManager.Info("Delete EmailApartmentVerification of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The row must be loaded before Remove can mark it deleted, which also gives
                    // the 404 case for an unknown id.
                    EmailApartmentVerification emailApartmentVerification = db.EmailApartmentVerifications.Find(id);
                    if (emailApartmentVerification == null)
                    {
                        return NotFound();
                    }

                    db.EmailApartmentVerifications.Remove(emailApartmentVerification);
                    db.SaveChanges();

                    // The deleted entity is returned in the response body.
                    return Ok(emailApartmentVerification);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// To dispose DB context.
        /// </summary>
        /// <param name="disposing">
        /// Boolean
        /// </param>
        protected override void Dispose(bool disposing)
        {
            velbeVoEntities db = new velbeVoLazyDisabledEntities();

            if (disposing)
            {
                db.Dispose();
            }
            // Passes disposing on to the ApiController base so its own resources are released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// To check email apartment verification exists or not.
        /// </summary>
        /// <param name="id">
        /// Email Apartment Verification id
        /// </param>
        /// <returns>
        /// Boolean
        /// </returns>
        private bool EmailApartmentVerificationExists(int id)
        {
            // Count on a new context runs a COUNT query for the ID; true means at least one row
            // has it.
            return new velbeVoLazyDisabledEntities().EmailApartmentVerifications.Count(e => e.ID == id) > 0;
        }

    }
}
