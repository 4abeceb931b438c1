/*
 * Serves Web API endpoints for client records: a search that returns up to 200 live clients as
 * JSON text built by hand, plus reading, replacing, creating and deleting a single client by its
 * code. The search URL-decodes a filter string and rewrites two marker tokens. It then lets
 * SqlFilter turn the filter into extra WHERE text with SqlParameters, runs raw SQL over a
 * SqlConnection and joins each row into a JSON object. Each single-record method opens its own
 * velbeVoLazyDisabledEntities context for the call and disposes it before returning. Every method
 * logs through LoggingManager, and when its try block throws, it logs the exception and returns
 * null rather than an error result.
 */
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
using System.Web;
using System.Data.SqlClient;
using System.Configuration;


namespace velbeVo.Controllers
{
    /// <summary>
    /// Applies to every action in this controller, so Web API rejects requests without an
    /// authenticated user before any of these methods run.
    /// </summary>
    [Authorize]
    public class R_ClientsController : ApiController
    {

        /// <summary>
        /// The double-quote character, used to wrap every JSON key and string value that Get
        /// writes.
        /// </summary>
        static char doubleQuote = '\x22';
        /// <summary>
        /// Returns the search result as a string in the form {"data":[...]}, or null if anything in
        /// the try block throws.
        /// </summary>
        public string Get(string paramValue)
        {
            try
            {
                LoggingManager.Info("Entered into client search method");
                LoggingManager.Info("paramValue: " + paramValue);
                //decode the paramValue.
                string decodedParams;
                // UrlDecode turns + into a space and treats % as an escape prefix, and it returns
                // null for null input, which the next check guards against.
                decodedParams = HttpUtility.UrlDecode(paramValue);
                LoggingManager.Info("decodedParams: " + decodedParams);
                if(decodedParams != null)
                {
                    // Marker tokens are rewritten only after decoding, so ## becomes the SQL
                    // wildcard % and @@ becomes a literal +; for example, smith## reaches
                    // SqlFilter as smith%.
                    decodedParams = decodedParams.Replace("##", "%");
                    decodedParams = decodedParams.Replace("@@", "+");
                }
                LoggingManager.Info("decodedParams after replace: " + decodedParams);
                // Building Connection string and command to get Client records matching with searched data   
                string output = "";
                string cgName = "";
                // If the velbeVoSQLConn entry is missing from configuration, this line throws, and
                // the outer catch logs it and returns null.
                string sqlConnectionString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
                using (SqlConnection sqlConnection = new SqlConnection(sqlConnectionString))
                {
                    sqlConnection.Open();
                    // The query keeps only clients whose status is 'L'; ISNULL maps a NULL status
                    // to a space, which fails that test. The LEFT JOIN keeps clients without a
                    // group, and ISNULL(cgStatus,' ') <> 'D' lets them through because their
                    // missing status becomes a space. The text from SqlFilter is placed after
                    // these fixed conditions and before ORDER BY. NOLOCK reads without shared
                    // locks, so rows from uncommitted transactions may appear.
                    using (SqlCommand sqlCommand = new SqlCommand("SELECT DISTINCT TOP 200 Clients.clCode," +
                        " Clients.clFileImportCode," +
                        "Clients.clFirstName," +
                        "Clients.clMiddleName," +
                        "Clients.clLastName," +
                        "Clients.clCompanyName," +
                        "Clients.clEmailAddress," +
                        "Clients.clAddress1," +
                        "Clients.clAddress2," +
                        "Clients.clAddress3," +
                        "Clients.clAddress4," +
                        "Clients.clAddress5," +
                        "Clients.clClientGroup," +
                        "ClientGroups.cgOrganisationName " +
                        "FROM Clients  WITH(NOLOCK) "+ 
                        "LEFT JOIN ClientGroups  WITH(NOLOCK) ON Clients.clClientGroup = ClientGroups.cgCode " +
                        "WHERE ISNULL(clients.clStatus,' ') ='L' " +
                        "AND ISNULL(ClientGroups.cgStatus,' ') <> 'D' " + SqlFilter.Parameterize(decodedParams, out var filterParameters, typeof(Client), typeof(ClientGroup)) +
                        " ORDER BY Clients.clLastName," +
                        "Clients.clFirstName ", sqlConnection))
                    {
                        // These are the parameters SqlFilter produced for the placeholders in the
                        // appended WHERE text, and they must be added before the reader runs.
                        sqlCommand.Parameters.AddRange(filterParameters);
                        LoggingManager.Info("sqlCommand: " + sqlCommand);
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // Tracks the first row so that a comma is written only between
                                // objects, never before the first one or after the last one.
                                bool first = true;

                                while (reader.Read()) // for each row in the selected set.
                                {

                                    LoggingManager.Info("Record data has rows");
                                    if (!first)
                                    {
                                        output += ",";
                                    }
                                    // The client code is written without quotes, so it appears in
                                    // the JSON as a bare value, such as "clCode":42.
                                    output += "{" + doubleQuote + "clCode" + doubleQuote + ":" + reader[0] + ",";
                                    output += doubleQuote + "clFileImportCode" + doubleQuote + ":";
                                    // Every text column from index 1 to index 11 follows this
                                    // pattern: the key, then either null or the column's ToString
                                    // text placed between quotes as it stands, then a comma.
                                    if (reader[1] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        // Calling ToString on the quote character makes the
                                        // expression a string concatenation from its first operand
                                        // on.
                                        output += doubleQuote.ToString() + reader[1] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clFirstName" + doubleQuote + ":";
                                    if (reader[2] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[2] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clMiddleName" + doubleQuote + ":";
                                    if (reader[3] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[3] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clLastName" + doubleQuote + ":";
                                    if (reader[4] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[4] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clCompanyName" + doubleQuote + ":";
                                    if (reader[5] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[5] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clEmailAddress" + doubleQuote + ":";
                                    if (reader[6] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[6] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clAddress1" + doubleQuote + ":";
                                    if (reader[7] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[7] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clAddress2" + doubleQuote + ":";
                                    if (reader[8] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[8] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clAddress3" + doubleQuote + ":";
                                    if (reader[9] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[9] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clAddress4" + doubleQuote + ":";
                                    if (reader[10] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[10] + doubleQuote + ",";
                                    }
                                    output += doubleQuote + "clAddress5" + doubleQuote + ":";
                                    if (reader[11] == null)
                                    {
                                        output += "null,";
                                    }
                                    else
                                    {
                                        output += doubleQuote.ToString() + reader[11] + doubleQuote + ",";
                                    }
                                    // Column 12 is Clients.clClientGroup; a database NULL comes
                                    // back as DBNull, whose ToString is an empty string.
                                    cgName = reader[12].ToString();
                                    string clientGroupVal;
                                    string cgCodeById;

                                    // A client with no group, or a group value whose text is
                                    // "null", gets null for clClientGroup and a blank organisation
                                    // name further down.
                                    if (string.IsNullOrEmpty(cgName) || cgName == "null")
                                    {
                                        clientGroupVal = "null";
                                        cgCodeById = "null";

                                    }
                                    else
                                    {
                                        // Despite its name, cgCodeById holds column 13,
                                        // ClientGroups.cgOrganisationName.
                                        cgCodeById = reader[13].ToString();
                                        try
                                        {
                                            clientGroupVal = reader[12].ToString();
                                        }
                                        catch
                                        {
                                            clientGroupVal = "null";
                                        }
                                    }
                                    // The group value is written without quotes, so a group of 7
                                    // appears as "clClientGroup":7 and a missing group appears as
                                    // JSON null.
                                    output += doubleQuote + "clClientGroup" + doubleQuote + ":" + clientGroupVal + ",";
                                    if (cgCodeById == "null")
                                    {
                                        // With no group, the organisation name becomes a one-space
                                        // string. No comma follows it, because it is the last
                                        // property before the closing brace.
                                        output += doubleQuote + "cgOrganisationName" + doubleQuote + ":" + doubleQuote + " " + doubleQuote + "";
                                    }
                                    else
                                    {
                                        output += doubleQuote + "cgOrganisationName" + doubleQuote + ":" + doubleQuote + "" + cgCodeById + "" + doubleQuote + "";
                                    }
                                    output += "}";
                                    first = false;
                                }
                            }
                        }
                    }
                    sqlConnection.Close();
                }
                // Wraps all row objects in a data array, so a search with no matches returns
                // {"data":[]}.
                output = "{" + doubleQuote + "data" + doubleQuote + ":[" + output + "]}";
                LoggingManager.Info("output: " + output);
                //taking backslash from output string
                char backslash = '\u005c';
                char space = ' ';
                // Replaces every backslash in the finished text with a space, so a stored value
                // C:\docs is returned as C: docs.
                output = output.Replace(backslash, space);
                LoggingManager.Info("output after replace: " + output);
                return output;

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged.
            return null;

        }

        // GET: api/R_Clients/5
        [ResponseType(typeof(velbeVo.Dal.Models.Client))]
        public IHttpActionResult GetClient(int id)
        {
            try
            {
                LoggingManager.Info("Get Client" + id);
                // Each call gets its own context, which is disposed when the using block ends,
                // including on early returns.
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up the entity by primary key, checking the context's tracked
                    // entities before querying the database.
                    Client client = db.Clients.Find(id);
                    if (client == null)
                    {
                        return NotFound();
                    }

                    return Ok(client);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_Clients/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutClient(int id, velbeVo.Dal.Models.Client client)
        {
            // Model binding and validation errors are returned as 400 with their details before
            // any database work starts.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id and the body's clCode must match; otherwise the request gets a bare
            // 400.
            if (id != client.clCode)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save Client " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // Marking the attached entity as Modified makes SaveChanges issue an UPDATE of
                    // every mapped column from the request body without reading the row first. If
                    // no row has that key, Entity Framework throws on save, and the catch block
                    // returns null.
                    db.Entry(client).State = EntityState.Modified;
                    db.SaveChanges();
                    // A successful update answers 204 with no body.
                    return StatusCode(HttpStatusCode.NoContent);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // POST: api/R_Clients
        [ResponseType(typeof(velbeVo.Dal.Models.Client))]
        public IHttpActionResult PostClient(velbeVo.Dal.Models.Client client)
        {
            // A client without an email address skips validation and saving entirely and falls
            // through to return null.
            if(client.clEmailAddress != null)
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }
                try
                {
                    LoggingManager.Info("Save Client " + client.clEmailAddress);
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        // Add then SaveChanges inserts the row; clCode is read after the save to
                        // build the response.
                        db.Clients.Add(client);
                        db.SaveChanges();
                    }
                    // Builds a 201 response whose Location header comes from the DefaultApi route
                    // with the client's clCode as id, and returns the saved client in the body.
                    return CreatedAtRoute("DefaultApi", new { id = client.clCode }, client);
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex);
                }
            }
            


            return null;
        }

        // DELETE: api/R_Clients/5
        [ResponseType(typeof(velbeVo.Dal.Models.Client))]
        public IHttpActionResult DeleteClient(int id)
        {
            try
            {
                LoggingManager.Info("Delete Client " + id);
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The entity must be loaded first because Remove works on a tracked entity; an
                    // unknown id returns 404 without any delete.
                    Client client = db.Clients.Find(id);
                    if (client == null)
                    {
                        return NotFound();
                    }

                    db.Clients.Remove(client);
                    db.SaveChanges();

                    // Returns the deleted client, read before removal, in a 200 response.
                    return Ok(client);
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
