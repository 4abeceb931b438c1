/*
 * Serves Web API endpoints for enquiry sources. A filtered listing is read with ADO.NET from the
 * V_Sources view and assembled by hand into JSON-like text. Create, read, update and delete
 * actions run on the Sources set through velbeVoLazyDisabledEntities, each opening and disposing
 * its own context. Failures are logged through LoggingManager, and most actions then return null.
 * PutSource calls SourceExists after a failure to pick 404 or 500. Source rows are keyed by
 * soCode, which is compared with the route id and placed in the created location.
 */
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using velbeVo.Common;
using System.Configuration;

namespace velbeVo.Controllers
{
    [Authorize]
    public class R_EnqSourcesController : ApiController
    {
        /// <summary>
        /// Returns matching V_Sources rows as text. paramValue is URL-decoded and passed to
        /// SqlFilter.Parameterize, whose returned text is appended after FROM V_Sources and whose
        /// out array supplies the command parameters. Rows are joined as comma-separated objects
        /// with no enclosing brackets, so no rows gives an empty string.
        /// </summary>
        public string Get(string paramValue)
        {
            string parameters = System.Web.HttpUtility.UrlDecode(paramValue);
            // Character 34 is the double quote, used to wrap keys and text values.
            char c = (char)34;
            string myStr = "";
            // If the velbeVoSQLConn entry is absent, the indexer returns null and reading
            // ConnectionString throws.
            string AppDBConString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
            using (SqlConnection conn = new SqlConnection(AppDBConString))
            {
                conn.Open();
                using (SqlCommand myCommand = new SqlCommand("SELECT  soCode, soDescription, soStatus,soAffiliate    FROM V_Sources  " + SqlFilter.Parameterize(parameters, out var filterParameters, typeof(V_Sources)) + " ", conn))
                {
                    // The parameters named in the filter text must be added before executing, or
                    // SQL Server rejects the undeclared variables.
                    myCommand.Parameters.AddRange(filterParameters);
                    using (SqlDataReader myReader = myCommand.ExecuteReader())
                    {
                        if (myReader.HasRows)
                        {
                            // fFlag stays true only until the first row is written, so commas go
                            // between objects but never before the first.
                            bool fFlag = true;
                            while (myReader.Read())
                            {
                                if (fFlag == false) { myStr = myStr + ","; }
                                // Columns are read by position in SELECT order. Example: a row (3,
                                // Web, A, X) becomes
                                // {"soCode":3,"soDescription":"Web","soStatus":"A","soAffiliate":"X"},
                                // with soCode unquoted and the other three quoted.
                                myStr = myStr + "{" + c + "soCode" + c + ":" + myReader[0] + ",";
                                myStr = myStr + c + "soDescription" + c + ":" + c + myReader[1] + c + ",";
                                myStr = myStr + c + "soStatus" + c + ":" + c + myReader[2] + c + ",";
                                myStr = myStr + c + "soAffiliate" + c + ":" + c + myReader[3] + c;
                                myStr = myStr + "}";
                                fFlag = false;
                            }


                        }
                    }


                }
                conn.Close();
            }
            if (myStr == null) { myStr = ""; }
            return myStr.ToString();
        }
        public List<Source> GetSources()
        {
            try
            {
                LoggingManager.Info("Get Source List");
                // ToList runs the query while the context is still open, before the using
                // statement disposes it.
                using (var db = new velbeVoLazyDisabledEntities())
                    return db.Sources.ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/R_EnqSources/5
        [ResponseType(typeof(Source))]
        public IHttpActionResult GetSource(int id)
        {
            try
            {
                LoggingManager.Info("Get Source of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // A fresh context has nothing tracked, so Find queries the database by primary
                    // key.
                    Source source = db.Sources.Find(id);
                    if (source == null)
                    {
                        return NotFound();
                    }

                    return Ok(source);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_EnqSources/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutSource(int id, Source source)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id has to equal soCode, the key of Source, so the update targets the row
            // the URL names.
            if (id != source.soCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save Source of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Attaching as Modified updates all mapped columns of the existing row without
                    // reading it first. A missing row makes SaveChanges throw, which is handled
                    // below.
                    db.Entry(source).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }

            catch (System.Exception ex)
            {
                // The exists check separates a vanished row (404) from any other error, which is
                // logged and answered with 500.
                if (!SourceExists(id))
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

        // POST: api/R_EnqSources
        [ResponseType(typeof(Source))]
        public IHttpActionResult PostSource(Source source )
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save Source");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    db.Sources.Add(source);
                    db.SaveChanges();

                    // The Location header is built from the DefaultApi route with soCode as the
                    // id.
                    return CreatedAtRoute("DefaultApi", new { id = source.soCode }, source);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/R_EnqSources/5
        [ResponseType(typeof(Source))]
        public IHttpActionResult DeleteSource(int id)
        {
            try
            {
                LoggingManager.Info("Delete Source" + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Loading first gives 404 for an unknown id and lets the removed entity be
                    // returned in the response body.
                    Source source = db.Sources.Find(id);
                    if (source == null)
                    {
                        return NotFound();
                    }

                    db.Sources.Remove(source);
                    db.SaveChanges();
                    return Ok(source);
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
        /// True when at least one Sources row has this soCode.
        /// </summary>
        private bool SourceExists(int id)
        {
            using (var db = new velbeVoLazyDisabledEntities())
            {
                return db.Sources.Count(e => e.soCode == id) > 0;
            }
        }
    }
}
