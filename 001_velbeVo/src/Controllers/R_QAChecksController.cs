/*
 * Exposes authorized Web API endpoints for QA check records: a filtered list, a full list, lookup
 * by key, save (insert or update) and delete. Each action opens its own
 * velbeVoLazyDisabledEntities context and disposes it when the call ends. A save also queues
 * tracking records for unmet flags and a summary record. It stamps the linked enquiry's last and
 * next action dates, passes that enquiry to a Solr service and reports to TrackingAPI. When
 * anything inside an action throws, the error is logged through LoggingManager and the action
 * returns null.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Because this attribute is on the class, every action requires an authenticated caller.
    /// </summary>
    [System.Web.Http.Authorize]
    public class R_QAChecksController : ApiController
    {
        /// <summary>
        /// Returns the QA checks that match a filter supplied by the caller, newest qaCreatedDate
        /// first, or null if anything in the try block throws.
        /// </summary>
        public List<QACheck> Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Get QACheck List of ParamValue" + paramValue);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The filter arrives URL-encoded, so it is decoded first;
                    // SqlFilter.Parameterize then turns it into the fragment placed after WHERE,
                    // plus the parameter values passed with the query.
                    string criteria = HttpUtility.UrlDecode(paramValue);
                    // The table is named with its database and schema, so the query reads
                    // velbevoStaging's QAChecks whatever the context's default database is;
                    // DISTINCT * drops only rows that are identical in every column.
                    var qaChecksList = db.QAChecks.SqlQuery("SELECT distinct *  FROM [velbevoStaging].[dbo].[QAChecks] WHERE " + SqlFilter.Parameterize(criteria, out var filterParameters, typeof(QACheck)) + " " + "ORDER BY qaCreatedDate DESC", filterParameters).AsQueryable().ToList();
                    return qaChecksList;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Returns every row in QAChecks, with no filter or ordering, or null when the query
        /// throws.
        /// </summary>
        public List<QACheck> GetQAChecks()
        {
            try
            {
                LoggingManager.Info("Get QAChecks List");
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    return db.QAChecks.ToList(); ;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/R_QAChecks/5
        [ResponseType(typeof(QACheck))]
        public IHttpActionResult GetQACheck(int id)
        {
            try
            {
                LoggingManager.Info("Get QACheck of id: " + id);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // Find looks the check up by primary key; a missing id gives a 404 result,
                    // while an exception is logged and null is returned.
                    QACheck qACheck = db.QAChecks.Find(id);
                    if (qACheck == null)
                    {
                        return NotFound();
                    }

                    return Ok(qACheck);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // POST: api/R_QAChecks
        [ResponseType(typeof(QACheck))]
        public IHttpActionResult PostQACheck(QACheck qACheck)
        {
            try
            {
                // The branch below is chosen by qaCode: non-zero means an existing check is
                // updated, and zero means a new check is inserted.
                LoggingManager.Info("Save QACheck");
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    string log = "";

                    if (qACheck != null && qACheck.qaCode != 0)
                    {
                        // Marking the whole entity Modified writes every mapped column back from
                        // the posted object, so fields the caller left out are stored with their
                        // default values.
                        db.Entry(qACheck).State = EntityState.Modified;
                        log = "Updated QACheck by " + qACheck.qaUserCode;
                        // Each flag is converted with Utilities.ConvertToInt, and 0 counts as not
                        // met; each unmet flag queues its own tracking record, which the first
                        // SaveChanges stores together with the check.
                        if (Utilities.ConvertToInt(qACheck.qaSLAMet) == 0)
                        {
                            // Example: a check with qaSLAMet 0 and qaRequirementsMet 0 queues two
                            // of these records, each with trenCode taken from qaenCode as an int
                            // and trStatus L.
                            TrackingRecord tr1 = new TrackingRecord()
                            {
                                trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trUserCode = qACheck.qaUserCode,
                                trDescription = "SLA missed while updating the QACheck by " + qACheck.qaUserCode,
                                trStatus = "L"
                            };
                            db.TrackingRecords.Add(tr1);

                        }
                        if (Utilities.ConvertToInt(qACheck.qaCompliance) == 0)
                        {
                            TrackingRecord tr1 = new TrackingRecord()
                            {
                                trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trUserCode = qACheck.qaUserCode,
                                trDescription = "SLA missed while updating the QACheck by " + qACheck.qaUserCode,

                            };
                            db.TrackingRecords.Add(tr1);
                        }
                        // In this branch, only an unmet requirements flag also calls TrackingAPI
                        // at once, before anything has been saved.
                        if (Utilities.ConvertToInt(qACheck.qaRequirementsMet) == 0)
                        {
                            TrackingRecord tr1 = new TrackingRecord()
                            {
                                trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                trDateStamp = DateTime.Today,
                                trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                trUserCode = qACheck.qaUserCode,
                                trDescription = "SLA missed while updating the QACheck by " + qACheck.qaUserCode,
                                trStatus = "L"
                            };
                            db.TrackingRecords.Add(tr1);
                            TrackingAPI.InsertTrackingRecord("Updated QACheck", new Dictionary<string, string> { { "User", qACheck.qaUserCode }, { "EnquiryCode", qACheck.qaenCode } });
                        }

                    }
                    else
                    {
                        // The new check is added to the context and receives its key when the
                        // first SaveChanges runs.
                        db.QAChecks.Add(qACheck);
                        if (qACheck != null)
                        {
                            log = "Added QACheck by " + qACheck.qaUserCode;
                            // For inserts the same three flags are checked, and the text says
                            // adding instead of updating.
                            if (Utilities.ConvertToInt(qACheck.qaSLAMet) == 0)
                            {
                                TrackingRecord tr1 = new TrackingRecord()
                                {
                                    trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                    trDateStamp = DateTime.Today,
                                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                    trUserCode = qACheck.qaUserCode,
                                    trDescription = "SLA missed while adding the QACheck by " + qACheck.qaUserCode,
                                    trStatus = "L"
                                };
                                db.TrackingRecords.Add(tr1);
                            }
                            if (Utilities.ConvertToInt(qACheck.qaCompliance) == 0)
                            {
                                TrackingRecord tr1 = new TrackingRecord()
                                {
                                    trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                    trDateStamp = DateTime.Today,
                                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                    trUserCode = qACheck.qaUserCode,
                                    trDescription = "SLA missed while adding the QACheck by " + qACheck.qaUserCode,

                                };
                                db.TrackingRecords.Add(tr1);
                            }
                            if (Utilities.ConvertToInt(qACheck.qaRequirementsMet) == 0)
                            {
                                TrackingRecord tr1 = new TrackingRecord()
                                {
                                    trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                                    trDateStamp = DateTime.Today,
                                    trTimeStamp = DateTime.Now.ToString("HH:mm"),
                                    trUserCode = qACheck.qaUserCode,
                                    trDescription = "SLA missed while adding the QACheck by  " + qACheck.qaUserCode,
                                    trStatus = "L"
                                };
                                db.TrackingRecords.Add(tr1);
                            }
                        }
                    }

                    // The first save commits the check and any flag records. The summary record
                    // and enquiry stamps below go in a second save, so a failure there leaves the
                    // check already stored.
                    db.SaveChanges();

                    //TRACKING RECORD
                    TrackingRecord tr = new TrackingRecord()
                    {
                        trenCode = Utilities.ConvertToInt(qACheck.qaenCode),
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trUserCode = qACheck.qaUserCode,
                        trDescription = log,
                        trStatus = "L"
                    };
                    // The summary record carries the text chosen in the branch above, either
                    // Updated or Added followed by qaUserCode.
                    db.TrackingRecords.Add(tr);

                    // enCode is compared through ToString because qaenCode is a string.
                    var enquiry = db.Enquiries.FirstOrDefault(x => x.enCode.ToString()== qACheck.qaenCode);

                    if(enquiry!= null)
                    {
                        // The enquiry is marked as actioned now, with its next action two hours
                        // later; for example, a save at 14:30 sets the next action to 16:30.
                        enquiry.enEDDateLastActioned = DateTime.Now;
                        enquiry.enEDDateNextAction = DateTime.Now.AddHours(2);
                    }

                    db.SaveChanges();
                    // The enquiry is passed to the Solr service only after the second save has
                    // succeeded, and only when an enquiry matched.
                    if (enquiry != null)
                    {
                        var service = new ContinuousService.Common.Entities.SolrService();
                        service.AddEnquiry(enquiry.enCode);
                    }
                    // This TrackingAPI call runs for both inserts and updates, after both saves.
                    TrackingAPI.InsertTrackingRecord("Added QACheck", new Dictionary<string, string> { { "User", qACheck.qaUserCode }, { "EnquiryCode", qACheck.qaenCode } });
                    // Builds a 201 result whose location uses the DefaultApi route, with
                    // qACheck.qaCode as the id.
                    return CreatedAtRoute("DefaultApi", new { id = qACheck.qaCode }, qACheck);


                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/R_QAChecks/5
        [ResponseType(typeof(QACheck))]
        public IHttpActionResult DeleteQACheck(int id)
        {
            try
            {
                LoggingManager.Info("Delete QACheck of id: " + id);
                using (velbeVoEntities db = new Dal.velbeVoLazyDisabledEntities())
                {
                    // A missing id returns 404 before anything is removed. After the delete is
                    // saved, TrackingAPI is given the user and enquiry codes still held on the
                    // removed entity in memory.
                    QACheck qACheck = db.QAChecks.Find(id);
                    if (qACheck == null)
                    {
                        return NotFound();
                    }

                    db.QAChecks.Remove(qACheck);
                    db.SaveChanges();
                    TrackingAPI.InsertTrackingRecord("Deleted QACheck", new Dictionary<string, string> { { "User", qACheck.qaUserCode }, { "EnquiryCode", qACheck.qaenCode } });
                    return Ok(qACheck);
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
    }
}
