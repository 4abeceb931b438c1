/*
 * Creates the database records that follow a newly created enquiry in the script engine: a
 * tracking row, program audit rows, and shortlisted Property rows built from a remote property
 * API. Shortlisting follows the same pattern in each method. The method gets property ids from a
 * remote call and skips any id already stored for the enquiry's code. For each remaining id it
 * fetches that property's details, maps them into a Property row, saves the row and then calls
 * SolrService.AddEnquiry with the enquiry code. Some methods open their own context and commit on
 * their own, while others write through scriptContext.VelbeVoEntities and so commit whatever else
 * is pending on that shared context. Exceptions are logged and not rethrown, and a null
 * LoggedInUser is replaced on the shared ScriptContext with "Auto User", which later steps then
 * see.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using velbeVo.Dal;
using velbeVo.Dal.Models;
using log4net;

using Newtonsoft.Json;

using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.ScriptEngine;

using velbeVo.WindowsService.Services;


namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Most members are static; GetPropertyDetails, PropertySearchResultEntity and the private
    /// GetProperties are instance methods, but none of them reads instance state.
    /// </summary>
    public class NewEnquiryService
    {
        /// <summary>
        /// Writes one TrackingRecord with status "L" for the given enquiry code in its own
        /// short-lived context, so it commits independently of scriptContext.VelbeVoEntities.
        /// </summary>
        public static void SaveTrackingRecord(int encode, ScriptContext scriptContext)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into SaveTrackingRecord while creating new enquiry through scripts");
            try
            {
                using (velbeVoEntities velbeVoEntities = new velbeVoEntities())
                {
                    // The default is written back onto the shared context, so later audit messages
                    // in the same run also use "Auto User".
                    if (scriptContext.LoggedInUser == null)
                    {
                        scriptContext.LoggedInUser = "Auto User";
                    }
                    log.Info("loggedin user is: " + scriptContext.LoggedInUser);
                    // Date and time are kept apart: trDateStamp is today's local date at midnight,
                    // and trTimeStamp is a local 24-hour string such as "14:05". The description
                    // instead carries UTC time, as day, abbreviated month, year and 24-hour time
                    // followed by " UTC".
                    TrackingRecord trackingRecord = new TrackingRecord
                    {
                        trenCode = encode,
                        trStatus = "L",
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trUserCode = scriptContext.LoggedInUser,
                        trDescription = "New Enquiry added through scripts by " + scriptContext.LoggedInUser + " at " +
                                        DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + " UTC",
                    };

                    velbeVoEntities.TrackingRecords.Add(trackingRecord);

                    velbeVoEntities.SaveChanges();
                    log.Info("Saved tracking entry for new enquiry");
                }

            }
            catch (Exception ex)
            {
                log.Error("error occurred in SaveTrackingRecord method in NewEnquiryService with exception: " + ex);
            }
        }

        /// <summary>
        /// Builds the "new enquiry created" text and stores it both in scriptContext.Message and as
        /// a ProgramAudit row saved through the shared context. scriptContext.NewEnquiry must be
        /// set; if it is null, the method throws inside the try and the exception is only logged.
        /// </summary>
        public static void SaveAuditRecord(ScriptContext scriptContext)
        {
           ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into SaveAuditRecord in NewEnquiryService");
            try
            {
                if (scriptContext.LoggedInUser == null)
                {
                    scriptContext.LoggedInUser = "Auto User";
                }
                // The user name is upper-cased, and DateTime.Now is rendered in the current
                // culture's default date and time format.
                string message = "New enquiry #" + scriptContext.NewEnquiry.enCode + " has created by " +
                                 scriptContext.LoggedInUser.ToUpper() + "  at " + DateTime.Now;

                log.Info("Entering the new enquiry to audit table");
                ProgramAudit programAudit = new ProgramAudit
                {
                    paDescription = "New enquiry #" + scriptContext.NewEnquiry.enCode + " has created by " +
                                    scriptContext.LoggedInUser.ToUpper() + "  at " + DateTime.Now,
                    paCreatedDate = DateTime.Now,
                    paProgramId = scriptContext.ProgramId
                };

                // Message is set before SaveChanges, so it stays on the context even if the save
                // then fails.
                scriptContext.Message = message;
                scriptContext.VelbeVoEntities.ProgramAudits.Add(programAudit);

                // Saving the shared context also commits any other changes pending on it from
                // earlier script steps.
                scriptContext.VelbeVoEntities.SaveChanges();
                log.Info(message);
            }
            catch (Exception ex)
            {
                log.Error("error occurred in SaveAuditRecord method in NewEnquiryService with exception: " + ex);
            }
        }

        /// <summary>
        /// Shortlists one property for the enquiry by name search and uses a context of its own.
        /// The method runs only when enquiry.enEDSpecificApartment has text, but the search itself
        /// uses the specificApartment argument.
        /// </summary>
        public static void LoadSpecificApartment(Enquiry enquiry, string specificApartment, ScriptContext scriptContext)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into LoadSpecificApartment method in NewEnquiryService");
            if (!string.IsNullOrWhiteSpace(enquiry.enEDSpecificApartment))
            {
                log.Info("specific apartment value is not null and is: " + enquiry.enEDSpecificApartment);
                try
                {
                    using (velbeVoEntities velbeVoEntities = new velbeVoEntities())
                    {
                        // The name goes into the query string as given, without URL encoding. Up
                        // to 10 matches are requested, but only the first one is used.
                        string tasUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" + specificApartment + "&limit=10";
                        WebRequest propRequest = WebRequest.Create(tasUrl);
                        // A WebProxy with no address makes the request go direct instead of
                        // through the default proxy; the same is done for the detail request
                        // below.
                        propRequest.Proxy = new WebProxy();
                        // The body is read to the end and trimmed before deserializing; an empty
                        // match list goes to the not-found branch.
                        List<PropertySearchJsonEntity> propertySearchJsonEntities = JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(new StreamReader(propRequest.GetResponse().GetResponseStream()).ReadToEnd().Trim());
                        if (propertySearchJsonEntities.Count >= 1)
                        {
                            log.Info("properties count in propertySearchJsonEntities is: " + propertySearchJsonEntities.Count);
                            // PropertyID is nullable and is stored as-is in prPropertyCode, and
                            // the duplicate check compares against it directly.
                            int? propertyId = propertySearchJsonEntities[0].PropertyID;
                            // A property already stored for this enquiry code and id is left
                            // alone, so repeated runs do not add the same property twice.
                            var isPropertyShortlisted = velbeVoEntities.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode && x.prPropertyCode == propertyId);
                            if (isPropertyShortlisted == null)
                            {
                                log.Info("tas url in LoadSpecificApartment method is: " + VelbeVoConstants.TasUrl);
                                // The id is appended straight after "/propertyid" with no
                                // separator; for example, id 123 gives
                                // ".../propertyid123?popupClass=true".
                                string propertyUrl = VelbeVoConstants.TasUrl + "/propertyid" + propertyId + "?popupClass=true";
                                WebRequest propertyRequest = WebRequest.Create(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId);
                                propertyRequest.Proxy = new WebProxy();
                                Stream propertyDataResponse = propertyRequest.GetResponse().GetResponseStream();
                                PropertyJsonEntity propertyJsonEntity = JsonConvert.DeserializeObject<PropertyJsonEntity>(new StreamReader(propertyDataResponse).ReadToEnd().Trim());
                                // Name fills both prShortDescription and prName, prCurrentProposal
                                // is fixed at 1, both local-time stamps use DateTime.Now, and
                                // prUTCDateAdded comes from Utilities.GetUTCDifference.
                                var property = new Property
                                {
                                    prEnCode = enquiry.enCode,
                                    prPropertyCode = propertyId,
                                    prCurrentProposal = 1,
                                    prShortDescription = propertyJsonEntity.Name,
                                    prName = propertyJsonEntity.Name,
                                    prPropertyPopUpHTML = propertyUrl,
                                    prLongDescription = propertyJsonEntity.Desc,
                                    prDateAdded = DateTime.Now,
                                    prCancellationPolicy = propertyJsonEntity.CancellationPolicy,
                                    prCurrency = propertyJsonEntity.Currency,
                                    prClientRequestedDate = DateTime.Now,
                                    prPriority = propertyJsonEntity.Priority,
                                    prUTCDateAdded = Utilities.GetUTCDifference()
                                };
                                velbeVoEntities.Properties.Add(property);
                                // The row is committed before scriptContext.Property is set and
                                // before SolrService.AddEnquiry runs, so a failure in AddEnquiry
                                // still leaves the row saved.
                                velbeVoEntities.SaveChanges();
                                scriptContext.Property = property;
                                log.Info("property with id " + property.prPropertyCode + " has added to enquiry " + property.prEnCode);
                                SolrService solr = new SolrService();
                                solr.AddEnquiry(enquiry.enCode);
                            }
                        }
                        else
                        {
                            log.Error("Property could not be found for url in LoadSpecificApartment method with string: " + tasUrl);
                            log.Info("specific property " + specificApartment + " is not found");
                            // Uses the string overload, which writes the audit row in its own
                            // context, so it commits even though nothing was added here.
                            SaveAuditRecord("Specific property " + specificApartment + " is not found", scriptContext.ProgramId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Unexpected error occurred in LoadSpecificApartment method with exception: " + ex);
                }
            }
        }

        /// <summary>
        /// Writes one audit row with the given text and program id in a new
        /// velbeVoLazyDisabledEntities context. Unlike the other overload, it neither reads nor
        /// changes a ScriptContext, and exceptions are logged and not rethrown.
        /// </summary>
        public static void SaveAuditRecord(string message, int programId)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entering into SaveAuditRecord method");
            try
            {
                log.Debug("Entered into Save Audit Record Method");
                using (velbeVoLazyDisabledEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    ProgramAudit programAudit = new ProgramAudit
                    {
                        paDescription = message,
                        paCreatedDate = DateTime.Now,
                        paProgramId = programId
                    };
                    velbeVoEntities.ProgramAudits.Add(programAudit);
                    velbeVoEntities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                log.Error("Error occurred while saving audit record: " + exception);
            }
            
        }

        /// <summary>
        /// Gets candidate property ids for a city and country, keeps up to PropertiesCount of them,
        /// and shortlists each one not yet stored for scriptContext.NewEnquiry through the shared
        /// context. Each id has its own try, so one failing property does not stop the rest.
        /// </summary>
        public static void GetPropertyIdsList(string city, string country, ScriptContext scriptContext)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            log.Info("entered into GetPropertyIdsList method in NewEnquiryService");
            try
            {
                string count = ConfigurationManager.AppSettings["PropertiesCount"];
                // A PropertiesCount already on the context takes precedence, and the app setting
                // only fills it when empty. If neither is set, Convert.ToInt32 of a null string
                // gives 0 and nothing is shortlisted; a non-numeric value throws and ends the
                // method through the outer catch.
                if (string.IsNullOrEmpty(scriptContext.PropertiesCount))
                {
                    scriptContext.PropertiesCount = count;
                    log.Info("properties count value is: "+scriptContext.PropertiesCount);
                }
                string tasUrl = ConfigurationManager.AppSettings["TasUrl"];
                log.Info("TAS url in GetPropertyIdsList method is: "+tasUrl);
                
                string velbeVoToken = ConfigurationManager.AppSettings["Token"];
                // Both city and country must be non-empty; otherwise no request is made and the
                // method returns after logging entry.
                if (!string.IsNullOrEmpty(city) && !string.IsNullOrEmpty(country))
                {
                    // City and country go into the query string without URL encoding, and the
                    // Token app setting is sent as a header.
                    var httpRequest = (HttpWebRequest)WebRequest.Create(tasUrl + "/UserData/GetPropertyIds?city=" + city + "&country=" + country);
                    httpRequest.Headers.Add("Token", velbeVoToken);
                    httpRequest.ContentType = "application/json";
                    httpRequest.Method = "POST";
                    // The request stream is opened and closed with nothing written, so the POST
                    // has an empty body and the parameters travel only in the query string.
                    using (StreamWriter streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                    {
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    log.Info("Entering into  GetPropertyIds API");
                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpRequest.GetResponse();
                    log.Info("getting data from GetPropertyIds API");
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        // The whole list is deserialized first and then cut in the order returned;
                        // for example, 25 ids with PropertiesCount "10" gives the first 10.
                        var propertyIds = JsonConvert.DeserializeObject<List<ListOfIds>>(streamReader.ReadToEnd()).Take(Convert.ToInt32(scriptContext.PropertiesCount));
                        log.Info("processing properties list...");
                        foreach (var item in propertyIds)
                        {
                            try
                            {
                                // propertyId arrives as a string; a non-numeric value throws
                                // FormatException, which the per-item catch logs, skipping only
                                // that id.
                                int propertyId = Convert.ToInt32(item.propertyId);
                                log.Info("property id value is: "+propertyId);
                                log.Info("checking whether this property has shortlisted or not");
                                var isPropertyShortlisted = scriptContext.VelbeVoEntities.Properties.FirstOrDefault(x => x.prEnCode == scriptContext.NewEnquiry.enCode && x.prPropertyCode == propertyId);
                                if (isPropertyShortlisted == null)
                                {
                                    log.Info("shortlisting the property with id: "+propertyId);
                                    string propertyUrl = tasUrl + "/propertyid" + propertyId + "?popupClass=true";
                                    // Unlike LoadSpecificApartment, this request sets no proxy, so
                                    // the default proxy settings apply.
                                    Stream propertyDataResponse = WebRequest.Create(tasUrl + "/datahub/velbevo/api/Properties/" + propertyId).GetResponse().GetResponseStream();
                                    if (propertyDataResponse != null)
                                    {
                                        PropertyJsonEntity propertyJsonEntity = JsonConvert.DeserializeObject<PropertyJsonEntity>(
                                            new StreamReader(propertyDataResponse).ReadToEnd().Trim());
                                        // Uses the same mapping as LoadSpecificApartment, plus the
                                        // small image URL, the real name and both address lines.
                                        var property = new Property
                                        {
                                            prEnCode = scriptContext.NewEnquiry.enCode,
                                            prPropertyCode = propertyId,
                                            prCurrentProposal = 1,
                                            prShortDescription = propertyJsonEntity.Name,
                                            prName = propertyJsonEntity.Name,
                                            prPropertyPopUpHTML = propertyUrl,
                                            prLongDescription = propertyJsonEntity.Desc,
                                            prDateAdded = DateTime.Now,
                                            prCancellationPolicy = propertyJsonEntity.CancellationPolicy,
                                            prCurrency = propertyJsonEntity.Currency,
                                            prClientRequestedDate = DateTime.Now,
                                            prPriority = propertyJsonEntity.Priority,
                                            prUTCDateAdded = Utilities.GetUTCDifference(),
                                            prPropertyImageUrl = propertyJsonEntity.ImgSmUrl,
                                            prRealPropertyName =  propertyJsonEntity.Name,
                                            prAddress1 = propertyJsonEntity.Address1,
                                            prAddress2 =  propertyJsonEntity.Address2
                                        };
                                        scriptContext.Property = property;
                                        scriptContext.VelbeVoEntities.Properties?.Add(property);
                                    }
                                    // Each id is saved separately, so ids processed earlier stay
                                    // committed if a later one fails, and every save also commits
                                    // other pending changes on the shared context.
                                    scriptContext.VelbeVoEntities.SaveChanges();
                                    SolrService solr = new SolrService();
                                    solr.AddEnquiry(scriptContext.NewEnquiry.enCode);
                                    log.Info("property has added for enquiry "+scriptContext.NewEnquiry.enCode);
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("error occurred while getting property from datahub api with exception: " + ex);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("error occurrred in GetPropertyIdsList method with exception: " + exception);
            }
        }

/// <summary>
/// Builds a FiltersEntity from scriptContext.Country (into the County field) and
/// scriptContext.City, with MaxRows from the PropertiesCount app setting, and passes it on to the
/// search call.
/// </summary>
public void GetPropertyDetails(string cityName,int encode, ScriptContext scriptContext)
        {
            // This runs outside any try: a missing setting gives 0, but a non-numeric one throws
            // to the caller.
            int count = Convert.ToInt32(ConfigurationManager.AppSettings["PropertiesCount"]);
            FiltersEntity filter=new FiltersEntity
            {
                County = scriptContext.Country,
                Destination = scriptContext.City,
                MaxRows = count
            };
            PropertySearchResultEntity(filter);
        }
        /// <summary>
        /// Posts the filter as JSON with a Token header and blocks on .Result for the response. On
        /// a success status, the body is deserialized into a SearchObject; any other status falls
        /// through without logging.
        /// </summary>
        public void PropertySearchResultEntity(FiltersEntity propertySearchInputEntity)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    LoggingManager.Info("entered into PropertySearchResultEntity");
                    client.DefaultRequestHeaders.Add("Token", "<api-token>");
                    // Ten minutes replaces HttpClient's default 100-second timeout for this one
                    // client.
                    client.Timeout = TimeSpan.FromMinutes(10);
                    HttpResponseMessage response =  client.PostAsync("https://beta1.stays.example/datahub/velbevo/api/PropertiesSearch",new StringContent(JsonConvert.SerializeObject(propertySearchInputEntity), Encoding.UTF8, "application/json")).Result;
                    LoggingManager.Info("getting response from PropertySearchResultEntity");
                    if (response.IsSuccessStatusCode)
                    {
                        LoggingManager.Info("status is success");
                        SearchObject mResults = JsonConvert.DeserializeObject<SearchObject>(response.Content.ReadAsStringAsync().Result);
                    }

                }
            }
            catch (TaskCanceledException exception)
            {
            LoggingManager.Error("Error occurred in PropertySearchResultEntity method with exception: " + exception);
            }
        }
        /// <summary>
        /// Shape of each item in the GetPropertyIds response; propertyId stays a string until
        /// GetPropertyIdsList converts it, and propertyName is not read in this class.
        /// </summary>
        public class ListOfIds
        {
            public string propertyId { get; set; }
            public string propertyName { get; set; }           
        }
        /// <summary>
        /// Fetches up to two properties for the city under the "GB" path and shortlists those not
        /// yet stored for encode through the shared context. If the list comes back empty, it
        /// records an audit row and sets scriptContext.Message instead. A single try covers the
        /// whole loop, so one failing property stops the remaining ones.
        /// </summary>
        private void GetProperties(string cityName, int encode, ScriptContext scriptContext)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            if (!string.IsNullOrWhiteSpace(cityName))
            {
                try
                {
                    // MaxRows=2 caps the list at two properties, and the city name is inserted
                    // without URL encoding.
                    string urlparameters = "https://v2.stays.example/api/etrack/properties/GB/" + cityName + ".json?MaxRows=2";
                    HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(urlparameters)).GetResponse();
                    string responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    log.Info("Getting properties list for city: " + cityName);
                    RootObject propertyData = JsonConvert.DeserializeObject<RootObject>(responseString);
                    log.Info("Total number of properties are: " + propertyData.TotalCount);
                    if (propertyData.Properties.Count != 0)
                    {
                        foreach (PropertiesList propertiesList in propertyData.Properties)
                        {
                            int propertyId = propertiesList.ID;
                            log.Info("property name is " + propertiesList.Name + " with id: " + propertiesList.ID);
                            // The duplicate check uses the encode argument, while the empty-list
                            // message below uses scriptContext.NewEnquiry.enCode.
                            var isPropertyShortlisted =
                                scriptContext.VelbeVoEntities.Properties.FirstOrDefault(x =>
                                    x.prEnCode == encode && x.prPropertyCode == propertyId);
                            if (isPropertyShortlisted == null)
                            {
                                string propertyUrl = "https://v2.stays.example/propertyid" + propertyId +
                                                     "?popupClass=true";
                                Stream propertyDataResponse =
                                    WebRequest.Create("https://v2.stays.example/datahub/velbevo/api/Properties/" +
                                                      propertyId).GetResponse().GetResponseStream();

                                if (propertyDataResponse != null)
                                {
                                    PropertyJsonEntity propertyJsonEntity =
                                        JsonConvert.DeserializeObject<PropertyJsonEntity>(
                                            new StreamReader(propertyDataResponse).ReadToEnd().Trim());
                                    // Uses the same mapping as LoadSpecificApartment, without
                                    // image or address fields.
                                    var property = new Property
                                    {
                                        prEnCode = encode,
                                        prPropertyCode = propertyId,
                                        prCurrentProposal = 1,
                                        prShortDescription = propertyJsonEntity.Name,
                                        prName = propertyJsonEntity.Name,
                                        prPropertyPopUpHTML = propertyUrl,
                                        prLongDescription = propertyJsonEntity.Desc,
                                        prDateAdded = DateTime.Now,
                                        prCancellationPolicy = propertyJsonEntity.CancellationPolicy,
                                        prCurrency = propertyJsonEntity.Currency,
                                        prClientRequestedDate = DateTime.Now,
                                        prPriority = propertyJsonEntity.Priority,
                                        prUTCDateAdded = Utilities.GetUTCDifference()
                                    };
                                    scriptContext.Property = property;
                                    scriptContext.VelbeVoEntities.Properties?.Add(property);
                                }

                                // Saves once per new id, so the first property stays committed if
                                // fetching the second fails.
                                scriptContext.VelbeVoEntities.SaveChanges();
                                SolrService solr = new SolrService();
                                solr.AddEnquiry(encode);
                            }
                        }
                    }
                    else
                    {
                        // The defaulted user is not used in this message but stays on the shared
                        // context for later steps.
                        if (scriptContext.LoggedInUser == null)
                        {
                            scriptContext.LoggedInUser = "Auto User";
                        }

                        // The message on the context includes the enquiry code, while the stored
                        // audit description only names the city.
                        string message = "No properties are available with city " + scriptContext.City +
                                         " for enquiry #" + scriptContext.NewEnquiry.enCode;
                        ProgramAudit programAudit = new ProgramAudit
                        {
                            paDescription = "No properties are available with city " + scriptContext.City,
                            paCreatedDate = DateTime.Now,
                            paProgramId = scriptContext.ProgramId
                        };
                        scriptContext.Message = message;
                        scriptContext.VelbeVoEntities.ProgramAudits.Add(programAudit);
                        scriptContext.VelbeVoEntities.SaveChanges();
                        log.Info(message);
                        log.Info("Properties are not available with the city name: " + scriptContext.City);
                    }
                }
                catch (Exception exception)
                {
                    log.Error("Error occurred in GetProperties method with exception: " + exception);
                }
            }
        }
          
    }
}
