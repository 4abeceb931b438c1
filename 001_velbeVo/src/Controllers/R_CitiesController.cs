/*
 * Web API controller for City records, offering list, get by id, update, create and delete. It
 * also has a header-token check for whether a live city name exists in SelrovanCities, and a raw
 * SQL lookup of one city with its country that builds its JSON text by hand. Each action opens its
 * own velbeVoLazyDisabledEntities context inside a using block, so no context is shared between
 * requests and every result is loaded before the context is disposed. Errors are logged through
 * LoggingManager; most read actions then return null, while PutCity and PostCity answer with an
 * HTTP error result.
 */
using velbeVo.Common;
using velbeVo.Helpers;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;


namespace velbeVo.Controllers
{
    /// <summary>
    /// Selrovan City Controller
    /// </summary>
    [AuthorizeAttribute]
    public class R_CitiesController : ApiController
    {
        /// <summary>
        /// Constructor to disable Lazy loading
        /// </summary>
        public R_CitiesController()
        {
            // The lazy-loading switch is applied only to this temporary context, which is disposed
            // at the end of the block; the contexts opened by the actions are separate instances.
            try
            {
                Common.LoggingManager.Info("R_Cities List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    db.Configuration.LazyLoadingEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
        }


        /// <summary>
        /// Get the list of cities
        /// </summary>
        /// <returns>List of cities</returns>
        public List<City> GetCities()
        {
            try
            {
                Common.LoggingManager.Info("Get Cities List");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // ToList runs the query while the context is still open; handing back the
                    // unexecuted query would fail once the using block disposes the context.
                    return db.Cities.ToList();
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            // Reached only after an exception, so the caller receives null instead of a list.
            return null;
        }

        /// <summary>
        /// Get the city by id
        /// </summary>
        /// <param name="id">City id</param>
        /// <returns>
        /// City object if id is valid else null
        /// </returns>
        [ResponseType(typeof(City))]
        public IHttpActionResult GetCity(int id)
        {
            try
            {
                Common.LoggingManager.Info("Get City of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks the row up by primary key; on a fresh context nothing is cached,
                    // so this always reaches the database.
                    City city = db.Cities.Find(id);
                    if (city == null)
                    {
                        return NotFound();
                    }

                    return Ok(city);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            // After an exception the action returns null rather than an error result.
            return null;
        }

        /// <summary>
        /// Save the city by id
        /// </summary>
        /// <param name="id">City id</param>
        /// <param name="city">City object</param>
        /// <returns>
        /// Appropriate HTTP status code
        /// </returns>
        [ResponseType(typeof(void))]
        public IHttpActionResult PutCity(int id, City city)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The id in the route must equal the body's ciCode, so a body cannot update a
            // different row than the one addressed; a mismatch is rejected before any database
            // work.
            if (id != city.ciCode)
            {
                return BadRequest();
            }

            try
            {
                Common.LoggingManager.Info("PutCity of id:" + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the detached object Modified makes SaveChanges issue an UPDATE of
                    // every mapped column for the row keyed by ciCode without loading it first; if
                    // no row has that key, Entity Framework throws, which leads to the 404 branch
                    // below.
                    db.Entry(city).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // After a failed save, a missing row is reported as 404. Any other failure is
                // logged and answered with 500.
                if (!CityExists(id))
                {
                    return NotFound();
                }

                Common.LoggingManager.Error(ex);
                return InternalServerError();
            }

            // 204 No Content signals a successful update with no body.
            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Save the city.
        /// </summary>
        /// <param name="city">City object</param>
        /// <returns>
        /// City object
        /// </returns>
        [ResponseType(typeof(City))]
        public IHttpActionResult PostCity(City city)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                Common.LoggingManager.Info("PostCity");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Add followed by SaveChanges inserts the row, and the Location link below is
                    // built from city.ciCode as it stands after the save.
                    db.Cities.Add(city);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
                return InternalServerError();
            }

            // This runs only when the save succeeded.
            return CreatedAtRoute("DefaultApi", new { id = city.ciCode }, city);
        }

        /// <summary>
        /// Delete the city by id
        /// </summary>
        /// <param name="id">The city id</param>
        /// <returns>
        /// HTTP response if success and null otherwise.
        /// </returns>
        [ResponseType(typeof(City))]
        public IHttpActionResult DeleteCity(int id)
        {
            try
            {
                Common.LoggingManager.Info("DeleteCity of id: " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The row must be loaded before Remove can mark it deleted, which also gives
                    // the 404 case when the id is unknown.
                    City city = db.Cities.Find(id);
                    if (city == null)
                    {
                        return NotFound();
                    }

                    db.Cities.Remove(city);
                    db.SaveChanges();

                    // The deleted entity is returned in the response body.
                    return Ok(city);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            // After an exception the action returns null rather than an error result.
            return null;
        }

        /// <summary>
        /// Method to serach for selrovan city.
        /// </summary>
        /// <param name="city">
        /// City Name
        /// </param>
        /// <returns>
        /// Boolean
        /// </returns>
        [HttpPostAttribute]
        public bool SearchForSelrovanCity(string city)
        {
            try
            {
                Common.LoggingManager.Info("Entered into search for selrovan city method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The request's Token header must be present, have a non-blank first value,
                    // and equal the Token app setting; if any of these fails, false is returned
                    // without querying. When the app setting is absent it is null, and a non-blank
                    // header never equals null, so every call answers false.
                    var headers = Request.Headers;
                    string token = System.Configuration.ConfigurationManager.AppSettings["Token"];
                    if (headers.Contains("Token") && !string.IsNullOrWhiteSpace(headers.GetValues("Token").First()) && headers.GetValues("Token").First() == token)
                    {
                        // Contains becomes a substring match in SQL, so "Lon" matches a
                        // description "London"; only rows whose rciStatus is "L" count.
                        var selrovanCityCollection = db.SelrovanCities.Where(x => x.rciDescription.Contains(city) && x.rciStatus == "L").ToList();
                        if (selrovanCityCollection.Any())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error("Error occurred while checking for selrovan city: " + ex);
            }
            // False covers a missing or mismatched token, no matching city, and any exception.
            return false;
        }

        /// <summary>
        /// To dispose DB context.
        /// </summary>
        /// <param name="disposing">
        /// Boolean
        /// </param>
        protected override void Dispose(bool disposing)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    db.Dispose();
                }

                // Passes disposing on to the ApiController base so its own resources are released.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// To check CityExists.
        /// </summary>
        /// <param name="id">City id</param>
        /// <returns>
        /// Boolean
        /// </returns>
        private bool CityExists(int id)
        {
            using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
            {
                // Runs a COUNT query for the key; PutCity calls it after a failed save to choose
                // between 404 and 500.
                return db.Cities.Count(e => e.ciCode == id) > 0;
            }
        }

        /// <summary>
        /// To get City.
        /// </summary>
        /// <param name="paramValue">
        /// Query Parameter
        /// </param>
        /// <returns>
        /// City information List
        /// </returns>
        public string Get(string paramValue)
        {
            try
            {
                Common.LoggingManager.Info("Entering into GetCity method" + paramValue);

                // UrlDecode turns percent-escapes such as "%20" back into characters; a null input
                // stays null.
                var query = HttpUtility.UrlDecode(paramValue);

                //to set query to null if undefined.
                if (query == null || query == "undefined")
                {
                    // The "null" sentinel becomes DBNull in the parameter below, and "ciCode =
                    // NULL" matches no row in SQL, so a missing or "undefined" value always ends
                    // in the "0" reply.
                    query = "null";
                }

                char doubleQuote = '"';
                String result = "";

                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString))
                {
                    conn.Open();
                    // Cities and Countries are joined on the country code and filtered to one
                    // ciCode; NOLOCK reads without taking shared locks, so uncommitted rows can be
                    // returned.
                    using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT  ciCode, ciDescription,ciCountryCode,ciStatus,coName,coTimeZoneCode    FROM Cities WITH(NOLOCK), Countries WITH(NOLOCK)   WHERE coCode = ciCountryCode      AND ciCode = @ciCode ", conn))
                    {
                        // AddWithValue infers the parameter type from the value, so a decoded
                        // query string is sent as text.
                        cmd.Parameters.AddWithValue("@ciCode", query == "null" ? (object)DBNull.Value : query);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.HasRows)
                            {
                                // go is true only before the first row, so a comma is written
                                // between objects and not before the first one: two rows give
                                // "{...},{...}" with no enclosing brackets.
                                bool go = true;
                                while (rdr.Read())
                                {
                                    if (!go) { result = result + ","; }
                                    // ciCode and ciCountryCode are written without quotes and
                                    // ciDescription and ciStatus with quotes; every value goes in
                                    // as its ToString text.
                                    result = result + "{" + doubleQuote.ToString() + "ciCode" + doubleQuote.ToString() + ":" + (rdr[0]) + "," + doubleQuote.ToString() + "ciDescription" + doubleQuote.ToString() + ":" + doubleQuote.ToString() + (rdr[1]) + doubleQuote.ToString() + "," + doubleQuote.ToString() + "ciCountryCode" + doubleQuote.ToString() + ":" + (rdr[2]) + "," + doubleQuote.ToString() + "ciStatus" + doubleQuote.ToString() + ":" + doubleQuote.ToString() + (rdr[3]) + doubleQuote.ToString() + ",";
                                    String city;
                                    // The time zone code stays 0 unless the conversion below
                                    // succeeds.
                                    int timeZoneCode = 0;
                                    if (rdr[4] == null)
                                    {
                                        city = "";
                                    }
                                    else
                                    {
                                        city = rdr[4].ToString();
                                        try
                                        {
                                            // Any exception from the helper's conversion leaves
                                            // the code at 0 instead of aborting the whole
                                            // response.
                                            timeZoneCode = VelbeVoHelper.ConvertToInteger(rdr[5]);
                                        }
                                        catch
                                        {
                                            timeZoneCode = 0;
                                        }
                                    }

                                    // coTimeZoneCode is written as a bare number followed by a
                                    // space before the closing brace, e.g. "coTimeZoneCode":3 }.
                                    result = result + doubleQuote.ToString() + "coName" + doubleQuote.ToString() + ":" + doubleQuote.ToString() + city + doubleQuote.ToString() + "," + doubleQuote.ToString() + "coTimeZoneCode" + doubleQuote.ToString() + ":" + timeZoneCode + " ";
                                    result = result + "}";
                                    go = false;
                                }
                            }
                        }
                    }
                    // Closes the connection explicitly; the using block disposes it as well.
                    conn.Close();
                }
                result = result ?? "";
                // An empty string means no row was read.
                if (result == "")
                {
                    return "0"; //< attempt at providing json else it throws a parser exception
                }
                else
                {
                    Common.LoggingManager.Info("Exiting from GetCity method" + result);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }

            // Reached only after an exception, so the caller receives null.
            return null;
        }
    }
}
