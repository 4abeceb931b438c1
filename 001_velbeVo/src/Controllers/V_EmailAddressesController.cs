using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.UI;
using System.Web.Http.Results;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Common;
using System.Web;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action in this controller requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class V_EmailAddressesController : ApiController
    {
   
        // GET: api/V_EmailAddresses/5
        public string Get(string paramValue)
        {
            // This action has no try/catch, so database or configuration errors propagate to the
            // caller. Unlike the other lookups, the decoded value is bound as a parameter rather
            // than spliced into the SQL text.
            string decValue = System.Web.HttpUtility.UrlDecode(paramValue);
            char quote = '"';
            string outputString = "";
            // The connection string name must exist in configuration; if it is absent,
            // ConnectionStrings returns null and reading ConnectionString throws before any
            // connection opens.
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString))
            {
                conn.Open();
                // Mail whose DisplayFrom is the autoreply address is left out. DISTINCT collapses
                // repeated (CameFrom, DisplayFrom, Action) triples, and rows come back ordered by
                // CameFrom.
                using (var cmd = new SqlCommand("SELECT DISTINCT"
                 + "  CameFrom, DisplayFrom, Action "
                 + "  FROM Emails "
                 + "  WHERE velbeVoEnquiryID = @enquiryId"
                 + "   AND DisplayFrom != 'autoreply@rentals.example' "
                 + "  ORDER BY CameFrom", conn))
                {
                    // A null id binds as DBNull. Under standard NULL comparison that equals
                    // nothing, so no rows are read.
                    cmd.Parameters.AddWithValue("@enquiryId", (object)decValue ?? DBNull.Value);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        if (rdr.HasRows)
                        {
                            // The comma goes before every object except the first. Two rows give
                            // {...},{...}.
                            bool firstRow = true;
                            while (rdr.Read())
                            {
                                if (firstRow == false)
                                {
                                    outputString += ",";
                                }
                                // Each row becomes an object with the keys CameFrom, DisplayFrom
                                // and Source. The column values are written as returned, with no
                                // escaping.
                                outputString += "{" + quote + "CameFrom" + quote + ":" + quote + rdr[0] + quote + ",";
                                outputString += quote + "DisplayFrom" + quote + ":" + quote + rdr[1] + quote + ",";
                                outputString += quote + "Source" + quote + ":" + quote;
                                // Only an Action of exactly "Received" maps to eR. Any other
                                // value, including a NULL that reads as an empty string, maps to
                                // eS.
                                if (rdr[2].ToString() == "Received")
                                {
                                    outputString += "eR";
                                }
                                else
                                {
                                    outputString += "eS";
                                }
                                outputString += quote + "}";
                                firstRow = false;
                            }
                        }
                    }
                }
                conn.Close();
                // The closing bracket is appended whether or not any rows were read, so an empty
                // result yields just "]".
                outputString += "]";
            }
            return outputString.ToString();
        }

        public List<V_EmailAddresses> GetV_EmailAddresses()
        {
            try
            {
                LoggingManager.Info("Get V_EmailAddresses List ");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                        // ToList runs the query before the context is disposed.
                        return db.V_EmailAddresses.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/V_EmailAddresses/5
        [ResponseType(typeof(V_EmailAddresses))]
        public IHttpActionResult GetV_EmailAddresses(int id)
        {
            try
            {
                LoggingManager.Info("Get V_EmailAddresses of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {

                    // A null from Find means no row has this ID.
                    V_EmailAddresses v_EmailAddresses = db.V_EmailAddresses.Find(id);
                    if (v_EmailAddresses == null)
                    {
                        return NotFound();
                    }

                    return Ok(v_EmailAddresses);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/V_EmailAddresses/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutV_EmailAddresses(int id, V_EmailAddresses v_EmailAddresses)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body ID before anything is written.
            if (id != v_EmailAddresses.ID)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save V_EmailAddresses of id: " + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Modified state makes SaveChanges write every column of the posted object.
                    db.Entry(v_EmailAddresses).State = EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                // Any save failure is logged. If the row is gone the caller gets 404; otherwise
                // execution continues to the 204 below.
                if (!V_EmailAddressesExists(id))
                {
                    return NotFound();
                }
                else
                {
                    LoggingManager.Error(ex);
                }
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        // POST: api/V_EmailAddresses
        [ResponseType(typeof(V_EmailAddresses))]
        public IHttpActionResult PostV_EmailAddresses(V_EmailAddresses v_EmailAddresses)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("PostV_EmailAddresses" + v_EmailAddresses);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.V_EmailAddresses.Add(v_EmailAddresses);
                    db.SaveChanges();


                    // ID is read after SaveChanges, so a key set during the save appears in the
                    // Location header.
                    return CreatedAtRoute("DefaultApi", new { id = v_EmailAddresses.ID }, v_EmailAddresses);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // DELETE: api/V_EmailAddresses/5
        [ResponseType(typeof(V_EmailAddresses))]
        public IHttpActionResult DeleteV_EmailAddresses(int id)
        {
            try
            {
                LoggingManager.Info("Delete V_EmailAddresses" + id.ToString());
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The row is loaded into this context so that Remove has a tracked instance to
                    // delete.
                    V_EmailAddresses v_EmailAddresses = db.V_EmailAddresses.Find(id);
                    if (v_EmailAddresses == null)
                    {
                        return NotFound();
                    }

                    db.V_EmailAddresses.Remove(v_EmailAddresses);
                    db.SaveChanges();

                    return Ok(v_EmailAddresses);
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
        /// This check uses a fresh context because the one used for the save was disposed when its
        /// using block exited.
        /// </summary>
        private bool V_EmailAddressesExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                return db.V_EmailAddresses.Count(e => e.ID == id) > 0;
            }
        }

     
    }
}
