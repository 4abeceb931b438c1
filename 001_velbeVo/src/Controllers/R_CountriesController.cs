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
    public class R_CountriesController : ApiController
    {
        /// <summary>
        /// Builds the response text by hand as comma-separated JSON objects with no enclosing
        /// brackets. For example, coCode 5, coName "Peru", coStatus "A" and a null time zone give
        /// {"coCode":5,"coName":"Peru","coStatus":"A","coTimeZoneCode":0 }. An exception is logged
        /// and gives null.
        /// </summary>
        public string Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Entering into GetCountry method" + paramValue);
                // The value arrives URL-encoded and is decoded exactly once here.
                string parameters = System.Web.HttpUtility.UrlDecode(paramValue);
                // Character 34 is the double quote that wraps keys and string values.
                char c = (char)34;
                string myStr = "";
                string AppDBConString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
                using (SqlConnection conn = new SqlConnection(AppDBConString))
                {
                    conn.Open();
                    string filter = "  WHERE coCode = @coCode ";
                    // The literal text "undefined" drops the WHERE clause, so every country is
                    // returned.
                    if (parameters == "undefined")
                    {
                        filter = string.Empty;
                    }
                    using (SqlCommand myCommand = new SqlCommand("SELECT  coCode, coName, coStatus, coTimeZoneCode    FROM Countries " + filter, conn))
                    {
                        if (filter.Length > 0)
                        {
                            // The code is bound as a parameter. A null value becomes DBNull, and
                            // "= NULL" matches no row in SQL, so the result is empty.
                            myCommand.Parameters.AddWithValue("@coCode", (object)parameters ?? DBNull.Value);
                        }
                        using (SqlDataReader myReader = myCommand.ExecuteReader())
                        {
                            if (myReader.HasRows)
                            {
                                // fFlag stays true only until the first row, so commas are written
                                // between objects and never before the first one.
                                bool fFlag = true;
                                while (myReader.Read())
                                {
                                    if (fFlag == false) { myStr = myStr + ","; }
                                    // coCode and coTimeZoneCode are written unquoted as JSON
                                    // numbers; coName and coStatus are quoted strings.
                                    myStr = myStr + "{" + c + "coCode" + c + ":" + myReader[0] + ",";
                                    myStr = myStr + c + "coName" + c + ":" + c + myReader[1] + c + ",";
                                    myStr = myStr + c + "coStatus" + c + ":" + c + myReader[2] + c + ",";
                                    var timeZoneCode = myReader[3].ToString();
                                    // A database NULL reads as an empty string through
                                    // DBNull.ToString. Both that and the text "null" become 0, so
                                    // the value stays a bare number.
                                    if (string.IsNullOrEmpty(timeZoneCode) || timeZoneCode == "null")
                                    {
                                        timeZoneCode = "0";
                                    }
                                    myStr = myStr + c + "coTimeZoneCode" + c + ":" + timeZoneCode + " ";
                                    myStr = myStr + "}";
                                    fFlag = false;
                                }
                            }
                        }
                    }
                    conn.Close();
                }
                if (myStr == null) { myStr = ""; }
                LoggingManager.Info("Exiting from GetCOuntry method" + myStr);
                // When no rows match, the result is an empty string, not null.
                return myStr;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        public R_CountriesController()
        {
            using (var db = new velbeVoLazyDisabledEntities())
                db.Configuration.LazyLoadingEnabled = false;
        }

        // GET: api/R_Countries
        public List<Country> GetCountries()
        {
            try
            {
                LoggingManager.Info("Get Countries List");
                using (var db = new velbeVoLazyDisabledEntities())
                    return db.Countries.OrderBy(obj => obj.coName).ToList();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // GET: api/R_Countries/5
        [ResponseType(typeof(Country))]
        public IHttpActionResult GetCountry(int id)
        {
            try
            {
                LoggingManager.Info("Get Country of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    Country country = db.Countries.Find(id);
                    if (country == null)
                    {
                        return NotFound();
                    }

                    return Ok(country);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_Countries/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutCountry(int id, Country country)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must equal the body's coCode; a mismatch gives 400 before any database
            // work.
            if (id != country.coCode)
            {
                return BadRequest();
            }

            try
            {
                LoggingManager.Info("Save Country of id: " + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the entity Modified writes every mapped column, so omitted
                    // properties are stored as defaults.
                    db.Entry(country).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                // Only concurrency failures are caught here. A vanished row gives 404, other
                // causes are rethrown, and any other exception type reaches Web API's own error
                // handling.
                if (!CountryExists(id))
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

        // POST: api/R_Countries
        [ResponseType(typeof(Country))]
        public IHttpActionResult PostCountry(Country country)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info("Save Country");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    db.Countries.Add(country);
                    db.SaveChanges();

                    // The Location header uses the coCode value present after SaveChanges,
                    // including a key set by the database.
                    return CreatedAtRoute("DefaultApi", new { id = country.coCode }, country);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after a logged failure; the client then receives null.
            return null;
        }

        // DELETE: api/R_Countries/5
        [ResponseType(typeof(Country))]
        public IHttpActionResult DeleteCountry(int id)
        {
            try
            {
                LoggingManager.Info("Delete Country" + id);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    Country country = db.Countries.Find(id);
                    if (country == null)
                    {
                        return NotFound();
                    }

                    db.Countries.Remove(country);
                    db.SaveChanges();
                    return Ok(country);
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

        private bool CountryExists(int id)
        {
            using (var db = new velbeVoLazyDisabledEntities())
            {
                return db.Countries.Count(e => e.coCode == id) > 0;
            }
        }
    }
}
