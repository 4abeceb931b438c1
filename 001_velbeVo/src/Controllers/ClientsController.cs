/*
 * Creates, looks up and searches client and traveller records for an MVC front end, and returns
 * plain strings or ints instead of views. Each action opens its own velbeVoLazyDisabledEntities
 * context, so calls share no state beyond app settings, the UserName cookie and the static
 * LoggingManager, TrackingAPI, ClientGroupService and CountryService helpers. Adding a client or
 * traveller first resolves or creates a ClientGroup by a case- and space-insensitive organisation
 * name. Searches combine a local stored procedure with a remote Fivewin API called over HTTP with
 * a Token header. GetClientRecord calls CheckForClientGroup to map the remote group onto a local
 * ClientGroup code, and most failures are logged and turned into a fallback value.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action here requires an authenticated user. Only AddNewClient and SaveTraveller are
    /// restricted to POST; the other public actions answer any HTTP verb.
    /// </summary>
    [Authorize]
    public class ClientsController : Controller
    {
        /// <summary>
        /// Saves a new client and returns "Success", or "Failure" after logging any exception. The
        /// client is first linked to a ClientGroup whose organisation name matches clClientName. If
        /// no group matches and the name is not null, a group with status "L" is created.
        /// </summary>
        [HttpPost]
        public string AddNewClient(Client clientDetails)
        {
            try
            {             
                LoggingManager.Info("Add New Client");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // Both sides are upper-cased, trimmed and stripped of every space before
                    // comparing, so "Acme Ltd" and " ACMELTD" count as the same group. Projecting
                    // to the int code makes FirstOrDefault return 0 when nothing matches, and 0 is
                    // then read as "no group".
                    int clientGroup = _context.ClientGroups.Where(x => x.cgOrganisationName.ToUpper().Trim().Replace(" ", "") == clientDetails.clClientName.ToUpper().Trim().Replace(" ", "")).Select(x => x.cgCode).FirstOrDefault();
                    if (clientGroup != 0)
                    {
                        clientDetails.clClientGroup = clientGroup;
                    }
                    else if (clientGroup == 0 && clientDetails.clClientName != null)
                    {
                        ClientGroup newCG = new ClientGroup { cgOrganisationName = clientDetails.clClientName, cgStatus = "L" };
                        _context.ClientGroups.Add(newCG);
                        // The new group must be saved before its code can be found by querying the
                        // table again with the same normalised comparison.
                        _context.SaveChanges();
                        int cgCode = _context.ClientGroups.Where(x => x.cgOrganisationName.ToUpper().Trim().Replace(" ", "") == clientDetails.clClientName.ToUpper().Trim().Replace(" ", "")).Select(x => x.cgCode).FirstOrDefault();
                        clientDetails.clClientGroup = cgCode;
                    }

                    // The client is saved even when clClientName is null, in which case
                    // clClientGroup keeps whatever value the caller posted.
                    _context.Clients.Add(clientDetails);
                    _context.SaveChanges();

                    // Tracking is skipped when there is no UserName cookie. The first cookie value
                    // is HTML-encoded before it is sent to the tracking service.
                    HttpCookie currentUserCookie = Request.Cookies["UserName"];
                    if (currentUserCookie != null)
                    {
                        string encodedUserName = Server.HtmlEncode(currentUserCookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord("Added New Client", new Dictionary<string, string> { { "User", encodedUserName } });
                    }
                    return "Success";
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }

            return "Failure";
        }

        /// <summary>
        /// Mirrors AddNewClient for travellers: it resolves or creates a ClientGroup from
        /// trClientName, saves the traveller and returns "Success" or "Failure".
        /// </summary>
        public string AddNewTraveller(Traveller travellerDetails)
        {
            try
            {
                LoggingManager.Info("Add New Traveller");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // Uses the same upper-case, trim and remove-spaces comparison as AddNewClient,
                    // so both methods resolve the same name to the same group. A result of 0 means
                    // no match.
                    int clientGroup = _context.ClientGroups.Where(x => x.cgOrganisationName.ToUpper().Trim().Replace(" ", "") == travellerDetails.trClientName.ToUpper().Trim().Replace(" ", "")).Select(x => x.cgCode).FirstOrDefault();
                    if (clientGroup != 0)
                    {
                        travellerDetails.trClientGroup = clientGroup;
                    }
                    else if (clientGroup == 0 && travellerDetails.trClientName != null)
                    {
                        ClientGroup newCG = new ClientGroup();
                        newCG.cgOrganisationName = travellerDetails.trClientName;
                        newCG.cgStatus = "L";
                        _context.ClientGroups.Add(newCG);
                        _context.SaveChanges();
                        int cgCode = _context.ClientGroups.Where(x => x.cgOrganisationName.ToUpper().Trim().Replace(" ", "") == travellerDetails.trClientName.ToUpper().Trim().Replace(" ", "")).Select(x => x.cgCode).FirstOrDefault();
                        travellerDetails.trClientGroup = cgCode;
                    }

                    // The traveller is added after the group code is set, because trClientGroup
                    // must hold the resolved code when SaveChanges runs.
                    _context.Travellers.Add(travellerDetails);
                    _context.SaveChanges();

                    HttpCookie currentUserCookie = Request.Cookies["UserName"];
                    if (currentUserCookie != null)
                    {
                        string encodedUserName = Server.HtmlEncode(currentUserCookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord("Added New Traveller", new Dictionary<string, string> { { "User", encodedUserName } });
                    }
                    return "Success";
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }

            return "Failure";
        }

        /// <summary>
        /// Returns the group name from ClientGroupService, or null after logging if the lookup
        /// throws.
        /// </summary>
        public string GetClientGroup(int clientGroupCode)
        {
            try
            {               
                return ClientGroupService.GetClientGroupName(clientGroupCode);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the search hits as a JSON string, or null if anything throws. The remote Fivewin
        /// API is queried only when neither previous-enquiry bound is given, and its hits are
        /// merged into the local ones.
        /// </summary>
        public string SearchForClient(ClientsSearch_Result csClientGroup)
        {
            try
            {
                LoggingManager.Info("Search For Client");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    int? clPreviousEnquiriesFrom = csClientGroup.clPreviousEnquiriesFrom;
                    int? clPreviousEnquiriesTo = csClientGroup.clPreviousEnquiriesTo;
                    // A zero bound is turned into null, so a blank or zero field on the form is
                    // sent to the procedure as "no bound" rather than as the number 0.
                    if (csClientGroup.clPreviousEnquiriesFrom == 0)
                    {
                        clPreviousEnquiriesFrom = null;
                    }

                    if (csClientGroup.clPreviousEnquiriesTo == 0)
                    {
                        clPreviousEnquiriesTo = null;
                    }
                    LoggingManager.Info("Entered into client search method");
                    // ToList runs the ClientsSearch stored procedure straight away, so the local
                    // results are in memory before any remote call is made.
                    IEnumerable<ClientsSearch_Result> clientRecords = _context.ClientsSearch(csClientGroup.clFileImportCode, csClientGroup.clFirstName, csClientGroup.clLastName, csClientGroup.clCompanyName, csClientGroup.clFiveStarCode, csClientGroup.clPostCode, csClientGroup.clAddress, csClientGroup.clEmailAddress, csClientGroup.clClientGroupName, clPreviousEnquiriesFrom, clPreviousEnquiriesTo).ToList();
                    // The remote request built below has no enquiry-count fields, so the combined
                    // search runs only when no count range was asked for. Otherwise only local
                    // results come back.
                    if (clPreviousEnquiriesFrom == null && clPreviousEnquiriesTo == null)
                    {

                        var fiveWinPram = JsonConvert.SerializeObject(new FivewinClientsSearch_Result
                        {
                            clFileImportCode = csClientGroup.clFileImportCode,
                            clFirstName = csClientGroup.clFirstName,
                            clLastName = csClientGroup.clLastName,
                            clCompanyName = csClientGroup.clCompanyName,
                            clFiveStarCode = csClientGroup.clFiveStarCode,
                            clPostCode = csClientGroup.clPostCode,
                            clAddress = csClientGroup.clAddress,
                            clEmailAddress = csClientGroup.clEmailAddress,
                            clClientGroupName = csClientGroup.clClientGroupName
                        });
                        // FivewinUrl and Token are read from app settings on every call. The token
                        // travels as a request header named "Token".
                        string fivewinApiUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                        string fivewinToken = ConfigurationManager.AppSettings["Token"];
                        HttpWebRequest request = WebRequest.Create(fivewinApiUrl + "/FivewinApi/SearchForClients") as HttpWebRequest;      
                        request.Headers.Add("Token", fivewinToken);
                        request.ContentType = "application/json";
                        request.Method = "POST";
                        // The serialised search criteria are written as the JSON body of the POST.
                        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            string json = fiveWinPram;
                            streamWriter.Write(json);
                            streamWriter.Flush();
                            streamWriter.Close();
                        }
                        // GetResponse throws on an HTTP error status. That exception lands in the
                        // outer catch, so the method returns null even though the local results
                        // were already found.
                        var httpResponse = (HttpWebResponse)request.GetResponse();
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var result = streamReader.ReadToEnd();
                            // The reply is an envelope whose Response property is itself a JSON
                            // string, so it is deserialised twice.
                            var fwRes = JsonConvert.DeserializeObject<FivewinResponseEntity>(result);
                            // A missing Response is swapped for the JSON literal "null", which
                            // deserialises to null instead of throwing. The null check below then
                            // leaves the local results as they were.
                            var jsonStr = fwRes.Response ?? "null";
                            var search_Results = JsonConvert.DeserializeObject<IEnumerable<ClientsSearch_Result>>(jsonStr);
                            if (search_Results != null)
                                clientRecords = clientRecords.Union(search_Results);
                        }

                        // OrderBy is stable, so rows with the same HighlightCss value keep their
                        // local-then-remote order.
                        List<ClientsSearch_Result> orderedResults = clientRecords.OrderBy(x => x.HighlightCss).ToList();
                        HttpCookie currentUserCookie1 = Request.Cookies["UserName"];
                        if (currentUserCookie1 != null)
                        {
                            string encodedUserName = Server.HtmlEncode(currentUserCookie1.Values[0]);
                            TrackingAPI.InsertTrackingRecord("Searched For Client", new Dictionary<string, string> { { "User", encodedUserName } });
                        }
                        return JsonConvert.SerializeObject(orderedResults);
                    }
                    else
                    {
                        LoggingManager.Info("Exited from client search method");
                        return JsonConvert.SerializeObject(clientRecords);
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Searches travellers through the local TravellerSearch procedure only and returns the
        /// rows as JSON, or null after logging an error. Unlike SearchForClient, it filters by
        /// client group code rather than name.
        /// </summary>
        public string SearchForTraveller(TravellerSearch_Result tsTravellerGroup)
        {
            try
            {
                LoggingManager.Info("Search For Traveller");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // As in SearchForClient, a zero enquiry bound is passed to the procedure as
                    // null.
                    int? trPreviousEnquiriesFrom = tsTravellerGroup.trPreviousEnquiriesFrom;
                    int? trPreviousEnquiriesTo = tsTravellerGroup.trPreviousEnquiriesTo;
                    if (tsTravellerGroup.trPreviousEnquiriesFrom == 0)
                    {
                        trPreviousEnquiriesFrom = null;
                    }

                    if (tsTravellerGroup.trPreviousEnquiriesTo == 0)
                    {
                        trPreviousEnquiriesTo = null;
                    }
                    LoggingManager.Info("Entered into client search method");
                    var travellerRecords = _context.TravellerSearch(tsTravellerGroup.trFileImportCode, tsTravellerGroup.trFirstName, tsTravellerGroup.trLastName, tsTravellerGroup.trCompanyName, tsTravellerGroup.trFiveStarCode, tsTravellerGroup.trPostCode, tsTravellerGroup.trAddress, tsTravellerGroup.trEmailAddress, tsTravellerGroup.trClientGroupCode, trPreviousEnquiriesFrom, trPreviousEnquiriesTo).ToList();
                    LoggingManager.Info("TravellerRecords Count: " + travellerRecords.Count);
                    LoggingManager.Info("clientRecords count after combining: " + travellerRecords.Count);
                    LoggingManager.Info("Exited from client search method");
                    // The search is tracked only when a UserName cookie is present.
                    HttpCookie currentUserCookie = Request.Cookies["UserName"];
                    if (currentUserCookie != null)
                    {
                        string encodedUserName = Server.HtmlEncode(currentUserCookie.Values[0]);
                        TrackingAPI.InsertTrackingRecord("Searched For Traveller", new Dictionary<string, string> { { "User", encodedUserName } });
                    }
                    return JsonConvert.SerializeObject(travellerRecords);
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches one client from the remote Fivewin API by clientRef and returns it as JSON,
        /// after translating its country, time-zone and client group into local codes. It returns
        /// null if any step throws.
        /// </summary>
        public string GetClientRecord(int clientRef)
        {
            try
            {
                LoggingManager.Info("Get Client Record");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Info("Entered into Get Client Record method with id: " + clientRef);

                    string fivewinApiUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                    string fivewinToken = ConfigurationManager.AppSettings["Token"];
                    // clientRef goes in the query string and the POST carries an empty body,
                    // because the stream is opened and closed without anything being written.
                    HttpWebRequest request = WebRequest.Create(fivewinApiUrl + "/FivewinApi/GetClientRecord?clientRef=" + clientRef) as HttpWebRequest;                    
                    request.Headers.Add("Token", fivewinToken);
                    request.ContentType = "application/json";
                    request.Method = "POST";
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {                       
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    var httpResponse = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        var fwRes = JsonConvert.DeserializeObject<FivewinResponseEntity>(result);
                        // Unlike SearchForClient, a null Response is not replaced here.
                        // Deserialising it throws, and the catch then makes the method return
                        // null.
                        var jsonStr = fwRes.Response;
                        var searchEntity = JsonConvert.DeserializeObject<FivewinReplClientEntity>(jsonStr);

                        // Copies the remote record field by field into the local entity shape that
                        // is sent back to the browser.
                        fivewin_replClientEntity client = new fivewin_replClientEntity
                        {
                            CD_Counter = searchEntity.CdCounter,
                            CD_ContactTitle = searchEntity.CdContactTitle,
                            CD_ContactFirstName = searchEntity.CdContactFirstName,
                            CD_ContactSurname = searchEntity.CdContactSurname,
                            CD_ContactPosition = searchEntity.CdContactPosition,
                            CD_CompanyName = searchEntity.CdCompanyName,
                            CD_Address1 = searchEntity.CdAddress1,
                            CD_Address2 = searchEntity.CdAddress2,
                            CD_Town = searchEntity.CdTown,
                            CD_County = searchEntity.CdCounty,
                            CD_Country = searchEntity.CdCountry,
                            CD_CountryCode = searchEntity.CdCountryCode,
                            CD_Postcode = searchEntity.CdPostcode,
                            CD_Telephone1 = searchEntity.CdTelephone1,
                            CD_Telephone2 = searchEntity.CdTelephone2,
                            CD_Facsimile = searchEntity.CdFacsimile,
                            CD_EMail = searchEntity.CdEMail,
                            CD_AccountOwner = searchEntity.CdAccountOwner,
                            CD_ClientGroup = searchEntity.CdClientGroup,
                            GEN_Upd = searchEntity.GenUpd
                        };

                        if (client != null)
                        {
                            // CD_CountryCode is replaced with the local country id from
                            // CountryService, looked up by country name and stored as a string.
                            client.CD_CountryCode = CountryService.GetCountryId(client.CD_Country).ToString();
                            // GEN_Upd arrives holding a time-zone description and is swapped for
                            // the matching UserTimeZones code. If no description matches, it takes
                            // the default value of tzCode.
                            client.GEN_Upd = _context.UserTimeZones.Where(x => x.tzDescription == client.GEN_Upd.ToString()).Select(y => y.tzCode).FirstOrDefault();
                            // The group lookup makes a second remote call, so it is skipped when
                            // the record has no client group.
                            if (client.CD_ClientGroup != null)
                            {
                                int clientGroup = CheckForClientGroup(client);
                                client.CD_ClientGroup = clientGroup;
                            }

                            LoggingManager.Info("Exited from Get Client Record method");
                            return JsonConvert.SerializeObject(client);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Asks Fivewin for the name of the client's group, then returns the code of the local
        /// ClientGroup with that exact name, creating the group with status "L" if none exists.
        /// Only entity-validation failures are caught here and give 0. Any other exception goes up
        /// to GetClientRecord, which returns null.
        /// </summary>
        private int CheckForClientGroup(fivewin_replClientEntity client)
        {
            try
            {
                LoggingManager.Info("Check Whether Client Group Found or Not");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    string fivewinApiUrl = ConfigurationManager.AppSettings["FivewinUrl"];
                    string fivewinToken = ConfigurationManager.AppSettings["Token"];
                    // The remote group id travels in the query string of a POST with an empty
                    // body, as in GetClientRecord.
                    HttpWebRequest request = WebRequest.Create(fivewinApiUrl + "/FivewinApi/GetClientGroup?clientGroup=" + client.CD_ClientGroup) as HttpWebRequest;
                    request.Headers.Add("Token", fivewinToken);
                    request.ContentType = "application/json";
                    request.Method = "POST";
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    var httpResponse = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        var fwRes = JsonConvert.DeserializeObject<FivewinResponseEntity>(result);
                        var jsonStr = fwRes.Response;
                        var searchEntity = JsonConvert.DeserializeObject<ContactGroupEntity>(jsonStr);
                        // The name is compared exactly, without the upper-casing and space
                        // stripping that AddNewClient uses. So "Acme Ltd" here will not match a
                        // stored "ACME LTD".
                        var clientGroup = _context.ClientGroups.FirstOrDefault(x => x.cgOrganisationName == searchEntity.GroupName);
                        if (clientGroup != null)
                        {
                            return clientGroup.cgCode;
                        }
                        else
                        {
                            var cG = new ClientGroup
                            {
                                cgOrganisationName = searchEntity.GroupName,
                                cgStatus = "L"
                            };
                            _context.ClientGroups.Add(cG);
                            _context.SaveChanges();

                            // The new code is read from the entity after SaveChanges, with no
                            // second query as in AddNewClient.
                            return cG.cgCode;
                        }
                    }
                }
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
            {
                // Each failing property name is traced and logged so that a rejected group insert
                // can be diagnosed. The method then falls through and returns 0.
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        Trace.TraceInformation("Property: {0} Error: {1}", validationError.PropertyName, validationError.ErrorMessage);
                        LoggingManager.Error("Error while saving propertyName:" + validationError.PropertyName);
                        LoggingManager.Error("Error Message while saving propertyName:" + validationError.PropertyName);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the string "true" if any client's email matches case-insensitively, otherwise
        /// "false". Errors also return "false", so a failed lookup cannot be told apart from "not
        /// found".
        /// </summary>
        public string CheckWhetherClientFound(string email)
        {
            try
            {                
                LoggingManager.Info("Check Whether Client Found or Not with email: " + email);
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // A null email becomes an empty string, so ToUpper cannot throw here. The
                    // query then matches only clients whose stored email is empty.
                    email = email ?? string.Empty;
                    email = email.ToUpper();
                    var clientRecord = _context.Clients.Where(client => client.clEmailAddress.ToUpper() == email).Select(client => client.clCode).FirstOrDefault();
                    // A found client whose clCode is 0 would still be reported as "false", because
                    // 0 is the no-match value of FirstOrDefault.
                    return clientRecord == 0 ? "false" : "true"; 
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return "false"; 
        }

        /// <summary>
        /// Same check as CheckWhetherClientFound, but against travellers and their trEmailAddress.
        /// It returns "true" or "false" as a string.
        /// </summary>
        public string CheckWhetherTravellerFound(string email)
        {
            try
            {               
                LoggingManager.Info("Check Whether Traveller Found or Not with email: " + email);
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    email = email ?? string.Empty;
                    email = email.ToUpper();
                    var clientRecord = _context.Travellers.Where(traveller => traveller.trEmailAddress.ToUpper() == email).Select(traveller => traveller.trCode).FirstOrDefault();
                    return clientRecord == 0 ? "false" : "true"; 
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return "false"; 
        }

        /// <summary>
        /// Returns the clCode of the first client whose email matches case-insensitively, or 0 when
        /// none does or when an error is logged.
        /// </summary>
        public int ClientFoundOrNot(string email)
        {
            try
            {                
                LoggingManager.Info("Get Client Code when client found with email: " + email);
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // Only the literal text "null" is mapped to an empty string. An actual null
                    // email makes ToUpper throw, and the catch then returns 0.
                    email = email == "null" ? string.Empty : email;
                    email = email.ToUpper();
                    var clientRecord = _context.Clients.Where(client => client.clEmailAddress.ToUpper() == email).Select(client => client.clCode).FirstOrDefault();
                    return clientRecord;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return 0; 
        }

        /// <summary>
        /// Traveller version of ClientFoundOrNot. It returns the matching trCode, or 0 for no match
        /// or an error.
        /// </summary>
        public int TravellerFoundOrNot(string email)
        {
            try
            {
                LoggingManager.Info("Get Traveller Code when traveller found with email: " + email);
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    email = email == "null" ? string.Empty : email;
                    email = email.ToUpper();
                    var clientRecord = _context.Travellers.Where(traveller => traveller.trEmailAddress.ToUpper() == email).Select(traveller => traveller.trCode).FirstOrDefault();
                    return clientRecord;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return 0; 
        }

        /// <summary>
        /// Updates or inserts a traveller and returns its trCode, or 0 on error or when nothing was
        /// saved.
        /// </summary>
        [HttpPost]
        public int SaveTraveller(Traveller trRecord)
        {
            try
            {                
                LoggingManager.Info("Save Traveller");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // A non-zero trCode marks an existing row. Setting the state to Modified
                    // writes every mapped property of the posted object, so fields the client
                    // leaves out are saved as their default values.
                    if (trRecord != null && trRecord.trCode != 0)
                    {
                        // A country code of 0 is stored as null, so 0 from the form means "no
                        // country".
                        if (trRecord.trCountryCode == 0)
                        {
                            trRecord.trCountryCode = null;
                        }

                        _context.Entry(trRecord).State = System.Data.Entity.EntityState.Modified;
                    }
                    else if(trRecord?.trEmailAddress != null)
                    {
                        if (trRecord.trCountryCode == 0)
                        {
                            trRecord.trCountryCode = null;
                        }

                        _context.Travellers.Add(trRecord);
                    }
                    _context.SaveChanges();
                    // trCode is read after SaveChanges, so for an insert it holds whatever key the
                    // store assigned.
                    return trRecord?.trCode ?? 0;                   
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return 0;
        }

        /// <summary>
        /// Writes a local TrackingRecord saying the enquiry was assigned to user, then sends the
        /// same change to TrackingAPI. It always returns null, whether or not an error was logged.
        /// </summary>
        public string TrackRecordWhenUserChanged(int enCode, string user, string userCode)
        {
            try
            {
                LoggingManager.Info("TrackRecordWhenUserChanged user: " + user);
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    // The date and the time are stored in separate fields: today's date, and the
                    // local time as a 24-hour "HH:mm" string such as "14:05".
                    TrackingRecord trackingRecord = new TrackingRecord
                    {
                        trenCode = enCode,
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trUserCode = userCode,
                        trType = "AC",
                        trStatus = "L",
                        trDescription = "Enquiry Assigned to .. " + user
                    };
                    _context.TrackingRecords.Add(trackingRecord);
                    _context.SaveChanges();
                    // The external tracking call comes after SaveChanges. If it throws, the local
                    // record has already been saved.
                    TrackingAPI.InsertTrackingRecord("Changed Assigned User for an Enquiry", new Dictionary<string, string> { { "User", userCode }, { "EnquiryCode", enCode.ToString()}, { "ChangedAssignee", user} });
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns a JSON list with one company name and group code per client row. Repeated names
        /// are not merged, and null is returned after an error.
        /// </summary>
        public string GetCompaniesForDropdown()
        {
            try
            {
                LoggingManager.Info("Get GetCompaniesForDropdown");
                using (velbeVoEntities _context = new velbeVoLazyDisabledEntities())
                {
                    return JsonConvert.SerializeObject((_context.Clients).Select(x => new CompanyEntity { ClCompanyName = x.clCompanyName, ClClientGroup = x.clClientGroup }).ToList());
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
