/*
 * Holds the private helpers the match form API controller uses around an incoming enquiry: reading
 * the duplicate setting and searching for duplicates, creating or updating traveller and client
 * records keyed by email, attaching requested properties found through the remote catalogue at
 * VelbeVoConstants.TasUrl, writing tracking records, and building and storing the acknowledgement
 * email. Every helper that touches the database opens its own velbeVoEntities context, and those
 * that write call SaveChanges before returning. Most helpers catch, log and swallow their
 * exceptions, so a failure shows up to the caller only as null, false or a row that was never
 * written. The acknowledgement runs SendAcknowledgement, which picks a template, then
 * ParseEmailString, which fills its tokens, then SendAcknowledgementEmail, which stores the
 * EmailSends row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using velbeVo.Common;
using velbeVo.Dal.Models;

using Newtonsoft.Json;

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {
        /// <summary>
        /// Gets the stored duplicate status setting
        /// </summary>
        /// <returns>The stored duplicate status, or false when it could not be read</returns> 
        private bool? GetDuplicateStatus()
        {
            // Only the dsDuplicateStatus of the first DuplicatesStatus row is read. With no row,
            // FirstOrDefault gives null and the property access throws, so the catch returns
            // false, the same as for any database error. A stored null comes back as null, so
            // callers can get true, false or null.
            LoggingManager.Info("entered into GetDuplicateStatus");
            try
            {
                return new velbeVoEntities().DuplicatesStatus.FirstOrDefault().dsDuplicateStatus;
            }
            catch(Exception exception)
            {
                LoggingManager.Error("Error occurred while checking for duplicate status: " + exception);
            }

            return false;
        }

        /// <summary>
        /// Find enquiries matching the duplicate criteria,
        /// Duplicates criteria is same CD Email, TA Email, City and Arrival Date
        /// </summary>
        /// <param name="enCDEmailAddress"></param>
        /// <param name="enTREmailAddress"></param>
        /// <param name="intCityCode"></param>
        /// <param name="datArrivalDate"></param>
        /// <returns></returns>
        private List<int?> CheckForDuplicatesAndHighlightTheEnquiry(string enCDEmailAddress, string enTREmailAddress, int? intCityCode, DateTime? datArrivalDate)
        {
            // Returns whatever DuplicatesSearch yields for the four values, materialised with
            // ToList. On any exception the result is null rather than an empty list, so a caller
            // must treat null as "search failed" and an empty list as "no duplicates".
            try
            {
                return new velbeVoEntities().DuplicatesSearch(enCDEmailAddress, enTREmailAddress, intCityCode, datArrivalDate).ToList();
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while checking for duplicate enquiries: " + exception);
            }

            // Reached only through the catch above.
            return null;
        }

        /// <summary>
        /// Load Traveller with given parameters.
        /// </summary>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        private int? LoadTraveller(Enquiry enquiry)
        {
            // Finds or creates the traveller for the enquiry's traveller email and returns its
            // trCode, or null if anything throws.
            LoggingManager.Info("Entered into LoadTraveller");
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // The email is the only match key; a second enquiry with the same traveller
                    // email updates that traveller rather than adding a new one.
                    var existingTraveller = entities.Travellers.FirstOrDefault(x => x.trEmailAddress == enquiry.enTREmailAddress);
                    if (existingTraveller == null)
                    {
                        // A new traveller starts with a previous enquiry count of 1, counting this
                        // enquiry.
                        var traveller = new Traveller
                        {
                            trFirstName = enquiry.enTRFirstName,
                            trLastName = enquiry.enTRLastName,
                            trTitle = enquiry.enTRTitle,
                            trEmailAddress = enquiry.enTREmailAddress,
                            trTelephone1 = enquiry.enTRTelephone1,
                            trCountryCode = enquiry.enTRCountryCode,
                            trTimeZone = enquiry.enTRTimeZone,
                            trCompanyName = enquiry.enTRCompanyName,
                            trPreviousEnqs = 1
                        };

                        entities.Travellers.Add(traveller);
                        entities.SaveChanges();

                        // trCode is read after SaveChanges, by which point Entity Framework has
                        // filled in the store-generated key of the added entity.
                        return traveller.trCode;
                    }
                    else
                    {
                        // Every contact field is overwritten with the enquiry's values, even where
                        // the enquiry value is null or empty. The email address is left alone
                        // because it is the match key.
                        existingTraveller.trFirstName = enquiry.enTRFirstName;
                        existingTraveller.trLastName = enquiry.enTRLastName;
                        existingTraveller.trTitle = enquiry.enTRTitle;
                        existingTraveller.trCompanyName = enquiry.enTRCompanyName;
                        existingTraveller.trTelephone1 = enquiry.enTRTelephone1;
                        existingTraveller.trCountryCode = enquiry.enTRCountryCode;
                        existingTraveller.trTimeZone = enquiry.enTRTimeZone;

                        // A count that is null stays null instead of starting at 1; otherwise it
                        // goes up by one, e.g. 3 becomes 4.
                        existingTraveller.trPreviousEnqs = (existingTraveller.trPreviousEnqs == null) 
                                                        ? null 
                                                        : existingTraveller.trPreviousEnqs + 1;

                        entities.SaveChanges();

                        return existingTraveller.trCode;
                    }       
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in LoadTraveller with exception" + exception);
            }

            // Reached only when the lookup, insert or update threw.
            return null;
        }

        /// <summary>
        /// Load Client with given parameters.
        /// </summary>
        /// <param name="enquiry"></param>
        /// <returns></returns>
        private int? LoadClient(Enquiry enquiry)
        {
            // Same find-or-create flow as LoadTraveller, but keyed on the client email and writing
            // the Client table's cl fields from the enquiry's CD fields. The result is clCode, or
            // null on any exception.
            LoggingManager.Info("Entered into LoadClient");
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // The email is the only match key, so a client email already on file updates
                    // that client instead of adding another.
                    var existingClient = entities.Clients.FirstOrDefault(x => x.clEmailAddress == enquiry.enCDEmailAddress);
                    if (existingClient == null)
                    {
                        // A new client starts with a previous enquiry count of 1.
                        var client = new Client
                        {
                            clFirstName = enquiry.enCDFirstName,
                            clLastName = enquiry.enCDLastName,
                            clTitle = enquiry.enCDTitle,
                            clEmailAddress = enquiry.enCDEmailAddress,
                            clTelephone1 = enquiry.enCDTelephone1,
                            clCountryCode = enquiry.enCDCountryCode,
                            clTimeZone = enquiry.enCDTimeZone,
                            clCompanyName = enquiry.enCDCompanyName,
                            clPreviousEnqs = 1
                        };

                        entities.Clients.Add(client);
                        entities.SaveChanges();

                        return client.clCode;
                    }
                    else
                    {
                        existingClient.clFirstName = enquiry.enCDFirstName;
                        existingClient.clLastName = enquiry.enCDLastName;
                        existingClient.clTitle = enquiry.enCDTitle;
                        existingClient.clCompanyName = enquiry.enCDCompanyName;
                        existingClient.clTelephone1 = enquiry.enCDTelephone1;
                        existingClient.clCountryCode = enquiry.enCDCountryCode;
                        existingClient.clTimeZone = enquiry.enCDTimeZone;

                        // A null count stays null; otherwise it rises by one.
                        existingClient.clPreviousEnqs = (existingClient.clPreviousEnqs == null) 
                                                            ? null 
                                                            : existingClient.clPreviousEnqs + 1;

                        entities.SaveChanges();

                        return existingClient.clCode;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in LoadClient with exception" + exception);
            }

            return null;
        }

        /// <summary>
        /// Loads the list of specific properties those are mentioned in the request
        /// </summary>
        /// <param name="specificApartment"></param>
        private void LoadSpecificApartment(Enquiry newEnquiry, string specificApartment)
        {
            LoggingManager.Info("Entered into LoadSpecificApartment method");
            // A null, empty or all-whitespace value skips all catalogue work. newEnquiry.enCode
            // must already hold the saved enquiry's code, since each added Property row is keyed
            // by it.
            if (!string.IsNullOrWhiteSpace(specificApartment))
            {
                LoggingManager.Info("specificApartment value is: " + specificApartment);

                try
                {
                    // Names are split on commas only and are not trimmed, so "A, B" sends " B"
                    // with its leading space. Each piece is URL encoded before it is put into the
                    // query string.
                    List<string> propertyNameList = specificApartment.Split(new char[] {','}).ToList();

                    // The try sits outside this loop, so an exception on one name (network error,
                    // bad JSON, a null result) ends processing of every later name as well.
                    // Properties already saved for earlier names stay saved.
                    foreach (var propertyName in propertyNameList)
                    {
                        // A fresh context is opened for each name, so each property's duplicate
                        // check and insert use their own context.
                        using (velbeVoEntities entities = new velbeVoEntities())
                        {
                            // At most ten matches are requested for the name, and only the first
                            // one returned is used below.
                            string propertyListUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" + Uri.EscapeDataString(propertyName) + "&limit=10";

                            System.Net.WebRequest propertyListRequest = System.Net.WebRequest.Create(propertyListUrl);
                            // A new WebProxy with no address is assigned to the request rather
                            // than leaving the default proxy settings in place.
                            propertyListRequest.Proxy = new System.Net.WebProxy();
                            List<PropertySearchJsonEntity> propertyList = 
                                JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(
                                    (new System.IO.StreamReader(propertyListRequest.GetResponse().GetResponseStream()).ReadToEnd().Trim()));

                            // An empty result list is logged as "could not be found" and the name
                            // is skipped. A pure whitespace piece such as the one in "A,,B" is
                            // still sent as a search term.
                            if (propertyList.Count >= 1)
                            {
                                int? propertyId = propertyList[0].PropertyID;

                                // Skips the property when this enquiry already has a row for that
                                // catalogue PropertyID. This makes repeated calls with the same
                                // names add nothing new.
                                var existProperty = entities.Properties.FirstOrDefault(x => x.prEnCode == newEnquiry.enCode && x.prPropertyCode == propertyId);
                                if (existProperty == null)
                                {
                                    //Request for the property details
                                    string propertyDetailsUrl = VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties/" + propertyId;

                                    //Send the request
                                    System.Net.WebRequest propertyDetailsDataRequest = System.Net.WebRequest.Create(propertyDetailsUrl);
                                    propertyDetailsDataRequest.Proxy = new System.Net.WebProxy();
                                    PropertyJsonEntity propertyDetailsJson = 
                                        JsonConvert.DeserializeObject<PropertyJsonEntity>(
                                            (new System.IO.StreamReader(propertyDetailsDataRequest.GetResponse().GetResponseStream()).ReadToEnd().Trim()));

                                    // The catalogue's Name fills both the short description and
                                    // the name. prCurrentProposal starts at 1, the value
                                    // RemovePreviousSpecificApartmentFromEnquiry later sets to 0
                                    // for properties that are no longer requested.
                                    entities.Properties.Add(new Property
                                    {
                                        prEnCode = newEnquiry.enCode,
                                        prPropertyCode = propertyId,
                                        prCurrentProposal = 1,
                                        prShortDescription = propertyDetailsJson.Name,
                                        prName = propertyDetailsJson.Name,
                                        prPropertyPopUpHTML = VelbeVoConstants.TasUrl + "#/property?id=" + propertyId + "?popupClass=true",
                                        prLongDescription = propertyDetailsJson.Desc,
                                        prDateAdded = System.DateTime.Now,
                                        prCancellationPolicy = propertyDetailsJson.CancellationPolicy,
                                        prCurrency = propertyDetailsJson.Currency,
                                        prClientRequestedDate = DateTime.Now,
                                        prPriority = propertyDetailsJson.Priority,
                                        prUTCDateAdded = Utilities.GetUTCDifference()
                                    });
                                    // The row is saved before SolrService.AddEnquiry is called
                                    // with the enquiry code, so that call runs only after the
                                    // property is stored.
                                    entities.SaveChanges();

                                    ContinuousService.Common.Entities.SolrService solrservice =
                                       new ContinuousService.Common.Entities.SolrService();
                                    solrservice.AddEnquiry(newEnquiry.enCode);
                                }
                            }
                            else
                            {
                                //Log a message
                                LoggingManager.Error("Property could not be found for url " + propertyListUrl);
                            }                            
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Both lines go to the error log; only the second carries the exception text.
                    LoggingManager.Error("Unexpected error occurred loading property into properties table");
                    LoggingManager.Error("Error occurred in specificApartment method with exception" + exception);
                }                
            }
        }

        /// <summary>
        /// Sets prCurrentProposal to 0 on this enquiry's properties that the new specificApartment
        /// list no longer names. The previous list is read from enquiry.enEDSpecificApartment, so
        /// this must run before that field is set to the new value; otherwise the two strings are
        /// equal and nothing changes. A null specificApartment throws at Split and ends up in the
        /// catch.
        /// </summary>
        private static void RemovePreviousSpecificApartmentFromEnquiry(Enquiry enquiry, string specificApartment)
        {
            try
            {
                LoggingManager.Info("Entered into RemovePreviousSpecificApartmentFromEnquiry method");
                LoggingManager.Info("Removing specific property for enquiry" + enquiry.enCode);
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // Captured before any comparison. It is the value the enquiry held before this
                    // request.
                    var previousApartment = enquiry.enEDSpecificApartment;
                    // Unlike LoadSpecificApartment, names here are trimmed, e.g. "A, B" gives "A"
                    // and "B".
                    var currentproperties = specificApartment.Split(new char[] { ',' }).Select(x => x.Trim()).ToList();
                    LoggingManager.Info("previousApartment" + previousApartment);
                    // Nothing is unmarked when the enquiry had no earlier list or the new string
                    // is exactly the same, character for character. "A,B" versus "A, B" counts as
                    // a change and goes on to the comparison.
                    if (!string.IsNullOrWhiteSpace(previousApartment) && previousApartment != specificApartment)
                    {
                        LoggingManager.Info("specificApartment" + specificApartment);
                        // Names are trimmed after splitting and compared exactly against prName.
                        // For example, with "A, B" a property stored as "B" matches "B" and stays
                        // current. A property that the catalogue gives first for a name, as
                        // LoadSpecificApartment adds it under the catalogue's name, stays current too.
                        using var catalogue = new System.Net.WebClient();
                        // Each current name is looked up in the catalogue and reduced to the first
                        // PropertyID or null. For example, with names "A" and "B", currentCodes
                        // holds two entries in that order.
                        var currentCodes = currentproperties.Select(name => JsonConvert.DeserializeObject<List<PropertySearchJsonEntity>>(catalogue.DownloadString(VelbeVoConstants.TasUrl + "/datahub/velbevo/api/Properties?propertyName=" + Uri.EscapeDataString(name) + "&limit=10"))?.FirstOrDefault()?.PropertyID).ToList();
                        // A property stays current if either its name or its catalogue code is
                        // among the current ones. With previous "A,B" and new "B", a property
                        // named "A" whose code is not B's code gets unmarked.
                        var propertyList = entities.Properties.Where(x => x.prEnCode == enquiry.enCode
                         && (!currentproperties.Contains(x.prName)) && !currentCodes.Contains(x.prPropertyCode)).ToList();
                        foreach (var propertyDetails in propertyList)
                        {
                            LoggingManager.Info("Entered to remove specific property for enquiry" + enquiry.enCode);
                            LoggingManager.Info("Entered into property details");
                            // Properties are unmarked, not deleted, and each one is saved on its
                            // own before SolrService.AddEnquiry is called for the enquiry. Three
                            // removed properties mean three saves and three calls.
                            propertyDetails.prCurrentProposal = 0;
                            entities.SaveChanges();
                            LoggingManager.Info("Exited from property details");
                            ContinuousService.Common.Entities.SolrService solrservice =
                                new ContinuousService.Common.Entities.SolrService();
                            solrservice.AddEnquiry(enquiry.enCode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception itself is passed to a separate LoggingManager.Error overload here.
                LoggingManager.Error("Unexpected error occurred removing the property into properties table");
                LoggingManager.Error(exception);
            }
        }

        /// <summary>
        /// Adds one tracking row for the enquiry recording the manual status change, with a next
        /// action set one day ahead. Failures are logged and not rethrown, so the caller carries on
        /// whether or not the row was written.
        /// </summary>
        private void SaveTrackingRecordWhenUpdatedManualStatus(int enCode, string manualStatus)
        {
            LoggingManager.Info("Entered into SaveTrackingRecordWhenUpdatedManualStatus");
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // trTimeStamp is fixed at 24-hour "HH:mm", while trNextActionTime uses
                    // ToShortTimeString and so follows the server's current culture. The two time
                    // fields can therefore differ in format.
                    var tr = new TrackingRecord
                    {
                        trenCode = enCode,
                        trStatus = "L",
                        trDateStamp = System.DateTime.Today,
                        trTimeStamp = System.DateTime.Now.ToString("HH:mm"),
                        trDescription = "Updated Manual Status to '" + manualStatus + "' through API",
                        trNextActionDate = DateTime.Now.AddDays(1),
                        trNextActionTime = DateTime.Now.ToShortTimeString()
                    };

                    entities.TrackingRecords.Add(tr);
                    entities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in SaveTrackingRecordWhenUpdatedManualStatus with exception" + exception);
            }
        }

        /// <summary>
        /// Send Acknowledgement email to the end client
        /// </summary>
        /// <param name="recentEnquiry"></param>
        /// <param name="specificApartment"></param>
        private void SendAcknowledgement(Enquiry recentEnquiry, string clientEmail, string specificApartment)
        {
            // Chooses an "AUTOMATIC EMAIL CONFIRMATION" template for the enquiry's source, fills
            // it through ParseEmailString and stores it through SendAcknowledgementEmail. Any
            // exception along the way means no email row is written.
            LoggingManager.Info("Entered into SendAcknowledgement for enquiry " + recentEnquiry.enCode);
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // The source's description is upper-cased so it can be compared with
                    // upper-cased source names below. It is null when the enquiry's source code
                    // has no matching Source row.
                    var strSoDescription = (entities.Sources.Where(x => x.soCode == recentEnquiry.enEDSourceCode).FirstOrDefault())?.soDescription.ToUpper();

                    EmailTemplate emailTemplate = new EmailTemplate();

                    // The template type is compared upper-cased and trimmed, so stray case or
                    // spaces in the stored type still match.
                    var templatelist = entities.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "AUTOMATIC EMAIL CONFIRMATION").ToList();
                    // IsFound is set only on an exact source match and stops the loop. A partial
                    // match keeps the search going, so a later partial match can replace an
                    // earlier one.
                    bool IsFound = false;
                    foreach (EmailTemplate item in templatelist)
                    {
                        // Only templates that have a source code and an etStatus of "L" can be
                        // chosen here, and only when the enquiry's source description is known.
                        if (item.etSoCode != null && strSoDescription != null && item.etStatus == "L")
                        {
                            var targetSourceName = Dal.Services.SourceService.GetSourceName(item.etSoCode).ToUpper();

                            if (targetSourceName != null)
                            {
                                // The template's source name is used as a regular expression
                                // pattern searched anywhere in the enquiry's source description.
                                // For example, name "ABC" matches description "ABC TRAVEL".
                                var regex = new System.Text.RegularExpressions.Regex(targetSourceName);
                                System.Text.RegularExpressions.Match match = regex.Match(strSoDescription);

                                // This reverses the roles and anchors the enquiry's description
                                // against the template's source name, which amounts to an exact
                                // match unless either string holds regex metacharacters. For
                                // example, "^ABC TRAVEL$" fails against "ABC", so that case stays
                                // a partial match.
                                var matchSucess = System.Text.RegularExpressions.Regex.Match(targetSourceName, "^" + strSoDescription + "$");
                                if (matchSucess.Success)
                                {
                                    LoggingManager.Debug("Source exact Match Success");
                                    emailTemplate = item;
                                    IsFound = true;
                                }
                                else if (match.Success)
                                {
                                    LoggingManager.Debug("Source Match Success");
                                    emailTemplate = item;
                                }
                            }
                        }
                        // Only an exact match stops the loop.
                        if (IsFound)
                            break;
                    }

                    // emailTemplate starts as an empty EmailTemplate whose etTemplate is blank, so
                    // this fallback also runs when no source template matched. The fallback takes
                    // the "DEFAULT" source's live template, and if none exists emailTemplate
                    // becomes null.
                    if (string.IsNullOrWhiteSpace(emailTemplate.etTemplate))
                    {
                        var soDefaultCode = Dal.Services.SourceService.GetSourceId("DEFAULT");
                        emailTemplate = entities.EmailTemplates.FirstOrDefault(x =>
                            x.etSoCode == soDefaultCode
                            && x.etTemplateType.ToUpper() == "AUTOMATIC EMAIL CONFIRMATION"
                            && x.etStatus == "L");
                    }

                    // ParseEmailString fills the tokens on the tracked template entity itself.
                    // This context is disposed without SaveChanges, so the stored template keeps
                    // its tokens; a SaveChanges added here would write the filled text over it.
                    EmailTemplate t = ParseEmailString(emailTemplate, recentEnquiry, specificApartment);
                    // A null template from ParseEmailString makes SendAcknowledgementEmail throw
                    // on etSubject inside its own try, so the failure is only logged.
                    SendAcknowledgementEmail(t, recentEnquiry, clientEmail);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in SendAcknowledgement with exception" + exception);
            }
        }

        /// <summary>
        /// Send Acknowledgement Mail to end client 
        /// </summary>
        /// <param name="emailTemplate"></param>
        /// <param name="recentEnquiry"></param>
        private void SendAcknowledgementEmail(EmailTemplate emailTemplate, Enquiry recentEnquiry, string clientEmail)
        {
            // Adds one EmailSends row holding the filled template for the client email, then
            // records a tracking API entry. No mail is sent in this method beyond storing that
            // row.
            LoggingManager.Info("Entered into SendAcknowledgementEmail for enquiry " + recentEnquiry.enCode);
            try
            {
                using (velbeVoEntities entities = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The subject is prefixed with the enquiry code, e.g. code 1234 and subject
                    // "Thanks" give "ENQ: #<1234># Thanks".
                    var email = new EmailSend
                    {
                        seFrom = "velbevo@sender.example",
                        seDisplayTo = clientEmail,
                        seTo = clientEmail,
                        seSubject = "ENQ: #<" + recentEnquiry.enCode + "># " + emailTemplate.etSubject,
                        seBody = emailTemplate.etTemplate,
                        seEnquiryRef = recentEnquiry.enCode,
                        seDateSent = DateTime.Now,
                        seUserAssigned = recentEnquiry.enEDUserAssigned
                    };

                    entities.EmailSends.Add(email);
                    entities.SaveChanges();

                    // Runs only after the EmailSends row has been saved, so a failed save leaves
                    // no tracking entry.
                    velbeVo.Entities.TrackingAPI.InsertTrackingRecord("Sent AutoAcknowledgementEmail", new Dictionary<string,string> { { "EnquiryCode", recentEnquiry.enCode.ToString() } });
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in SendAcknowledgementEmail with exception " + exception);
            }
        }

        /// <summary>
        /// Parse Email Template elements with the values
        /// </summary>
        /// <param name="emailTemplate"></param>
        /// <param name="enquiry"></param>
        /// <param name="specificApartment"></param>
        /// <returns></returns>
        private EmailTemplate ParseEmailString(EmailTemplate emailTemplate, Enquiry enquiry, string specificApartment)
        {
            // Replaces each ##Token## in the template body with enquiry data and replaces
            // ##EnquiryRef## in the subject. It returns the same template object it was given, now
            // changed, or null if any step throws.
            try
            {
                LoggingManager.Info("ParseEmailString");
                using (velbeVoEntities entities = new Dal.velbeVoLazyDisabledEntities())
                {
                    // The language code stays 0 when the enquiry has no source, and becomes null
                    // when the source is missing. Either way, a code with no matching
                    // LanguageCodes row falls back to "en-GB" below.
                    int? languageCode = 0;
                    var sourceCode = enquiry.enEDSourceCode;
                    if (sourceCode != null)
                    {
                        sourceCode = enquiry.enEDSourceCode;
                        Source df = Dal.Services.SourceService.GetSource((int)sourceCode);
                        languageCode = df?.soLanguageCode;
                    }

                    // Passing false for useUserOverride makes the culture use its standard
                    // settings. The culture only shapes ##TodayLong## and ##TodayShort##; arrival,
                    // departure and added dates use the thread's current culture.
                    var dateTimeFormat = new System.Globalization.CultureInfo(entities.LanguageCodes.FirstOrDefault(x => x.lcID == languageCode)?.lcCode ?? "en-GB", false).DateTimeFormat;

                    //date format.
                    var strDate = DateTime.Now.ToString("dddd, dd MMMM yyyy", dateTimeFormat);
                    // "d" is the culture's short date pattern, so its order and separators change
                    // with the enquiry's language.
                    var strShortDate = DateTime.Now.ToString("d", dateTimeFormat);

                    //enquiry traveller name
                    var leadPassengerName = enquiry.enTRTitle + @" " + enquiry.enTRFirstName + " " + enquiry.enTRLastName;

                    // These lookups are resolved ahead of the replacements, so a lookup that
                    // throws stops the whole parse before the template changes.
                    var sourceName = Dal.Services.SourceService.GetSourceName(enquiry.enEDSourceCode);

                    var countryName = Dal.Services.CountryService.GetCountryName(enquiry.enEDCountryCode);
                    var cityName = Dal.Services.CityService.GetCityName(enquiry.enEDCityCode);
                    var budgetCategoryName = Dal.Services.BudgetCategoryService.GetBudgetCategoryName(enquiry.enEDBudgetCategoryCode);
                    var apartmentType = Dal.Services.ApartmentTypeService.GetApartmentType(enquiry.enEDApartmentTypeCode);

                    //enquiry dates
                    DateTime enqArrivalDate = DateTime.Parse(enquiry.enEDDateOfArrival.ToString());
                    // Each date is turned into a string and parsed back. A null arrival, departure
                    // or added date gives an empty string, which makes DateTime.Parse throw, so
                    // ParseEmailString returns null.
                    DateTime enqDepartureDate = DateTime.Parse(enquiry.enEDDepartureDate.ToString());
                    DateTime enqAddedDate = DateTime.Parse(enquiry.enEDDateAdded.ToString());

                    var budgetCurrencyName = Dal.Services.BudgetCategoryService.GetCurrencyName(enquiry.enEDBudgetCurrency);
                    var clientGroupName = Dal.Services.ClientGroupService.GetClientGroupName(enquiry.enCDClientGroup);

                    var travellerGroupName = Dal.Services.ClientGroupService.GetClientGroupName(enquiry.enTRClientGroup);
                    var correctedCityName = Dal.Services.CityService.GetCityName(enquiry.enEDCorrectedCityCode);

                    // The lead passenger name is the title, first name and last name joined by
                    // spaces, with nulls treated as empty. For example, no title with "Ann" and
                    // "Lee" gives " Ann Lee". The same text fills both ##Salutation## and
                    // ##LeadPassengerName##.
                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##EnquiryRef##", enquiry.enCode.ToString())
                        .Replace("##Salutation##", HtmlText(leadPassengerName))
                        .Replace("##LeadPassengerName##", HtmlText(leadPassengerName));//passenger name

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##Title##", HtmlText(enquiry.enTRTitle))
                        .Replace("##FirstName##", HtmlText(enquiry.enTRFirstName));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##LastName##", HtmlText(enquiry.enTRLastName));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##CompanyName##", HtmlText(enquiry.enTRCompanyName)).Replace("##EnquirySource##", HtmlText(sourceName));//source name in enquiry form

                    //arrival and departure dates
                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##ArrivalDate##", enqArrivalDate.ToString("dd-MMM-yyyy")).Replace("##DepartureDate##", enqDepartureDate.ToString("dd-MMM-yyyy"));

                    // ##Nights## and the date tokens are inserted without HTML encoding; the other
                    // enquiry text goes through HtmlText. A null Nights value prints as an empty
                    // string.
                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##Nights##", enquiry.enEDNights.ToString()).Replace("##AdultPassengersCount##", HtmlText(enquiry.enEDNoAdultPassengers));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##ChildrenCount##", HtmlText(enquiry.enEDNoChildren))
                        .Replace("##TotalPassengers##", HtmlText(enquiry.enEDTotalPassengers));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##EnquiryCity##", HtmlText(cityName)).Replace("##EnquiryCountry##", HtmlText(countryName));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##BudgetCategeory##", HtmlText(budgetCategoryName));
                    
                    // The added date is followed by the raw enEDUTCDateAdded value in parentheses,
                    // and the whole text is HTML encoded.
                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##EmailAddress##", HtmlText(enquiry.enTREmailAddress))
                        .Replace("##EnquiryAddedDate##", HtmlText(enqAddedDate.ToString("dd-MMM-yyyy HH:mm") + " (" +  enquiry.enEDUTCDateAdded + ")"));//enquiry added date and travel agent email

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##EnquiryApartmentType##", HtmlText(apartmentType)).Replace("##SpecificApartment##", HtmlText(specificApartment));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##Telephone##", HtmlText(enquiry.enTRTelephone1))
                        .Replace("##PreferredContact##", HtmlText(enquiry.enEDPreferredContact));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##TripType##", HtmlText(enquiry.enEDTripType))
                        .Replace("##SpecialRequestNotes##", HtmlText(enquiry.enEDComments));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##TimeOfArrival##", HtmlText(enquiry.enEDTimeOfArrival));

                    // Tokens the template does not contain are left as they are, and the
                    // replacements are done in order. Where HtmlText returns null, String.Replace
                    // removes the token entirely.
                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##TodayLong##", strDate).Replace("##TodayShort##", strShortDate);

                    // ##EnquiryRef## is the only token replaced in the subject.
                    emailTemplate.etSubject = emailTemplate.etSubject.Replace("##EnquiryRef##", enquiry.enCode.ToString());

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##BudgetAmount##", HtmlText(enquiry.enEDBudgetAmount.ToString()))
                        .Replace("##BudgetCurrency##", HtmlText(budgetCurrencyName));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##TravellerCompanyName##", HtmlText(enquiry.enTRCompanyName))
                        .Replace("##ClientGroup##", HtmlText(clientGroupName))
                        .Replace("##TravellerGroup##", HtmlText(travellerGroupName))
                        .Replace("##AssignedUser##", HtmlText(enquiry.enEDUserAssigned))
                        .Replace("##EnquiryCorrectedCity##", HtmlText(correctedCityName));

                    emailTemplate.etTemplate = emailTemplate.etTemplate.Replace("##ClientFirstName##", HtmlText(enquiry.enCDFirstName))
                                  .Replace("##ClientLastName##", HtmlText(enquiry.enCDLastName))
                                  .Replace("##TravellerFirstName##", HtmlText(enquiry.enTRFirstName))
                                  .Replace("##TravellerLastName##", HtmlText(enquiry.enTRLastName));

                    // The caller receives the same template object, now holding the filled text.
                    return emailTemplate;
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in ParseEmailString with exception " + exception);
            }

            return null;
        }

        /// <summary>
        /// HTML-encodes a value before it goes into the template, so that characters such as "&lt;"
        /// and "&amp;" in enquiry data appear as text in the email, e.g. "&lt;b&gt;" becomes
        /// "&amp;lt;b&amp;gt;".
        /// </summary>
        private static string HtmlText(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Save tracking Reocrd For Enquiry Creation
        /// </summary>
        /// <param name="enCode"></param>
        private void SaveTrackingRecord(int enCode)
        {
            // Adds the tracking row for a newly created enquiry, with a next action set one day
            // ahead. Like the manual status record, its time fields use "HH:mm" and the culture's
            // short time respectively.
            LoggingManager.Info("Entered into SaveTrackingRecord");
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // Failures are only logged, so the enquiry itself stays saved even when this
                    // row fails.
                    var tr = new TrackingRecord
                    {
                        trenCode = enCode,
                        trStatus = "L",
                        trDateStamp = System.DateTime.Today,
                        trTimeStamp = System.DateTime.Now.ToString("HH:mm"),
                        trDescription = "New Enquiry added from API",
                        trNextActionDate = System.DateTime.Now.AddDays(1),
                        trNextActionTime = System.DateTime.Now.ToShortTimeString()
                    };

                    entities.TrackingRecords.Add(tr);
                    entities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in SaveTrackingRecord with exception " + exception);
            }
        }

        /// <summary>
        /// Save tracking Record when updated T&C
        /// </summary>
        /// <param name="encode"></param>
        /// <param name="termsValue"></param>
        private void SaveTrackingRecordofTerms(int encode, string termsValue)
        {
            LoggingManager.Info("Entered into SaveTrackingRecordofTerms");
            // The forwarded-for header takes priority over the connection address, and this read
            // happens outside the try block. The value is written into the description as it
            // stands, so a proxy chain's comma-separated list is kept whole.
            var clientIp = Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"] ?? null;
            try
            {
                using (velbeVoEntities entities = new velbeVoEntities())
                {
                    // Unlike the other tracking records, no next action date or time is set. The
                    // description states the time in UTC, while trDateStamp and trTimeStamp use
                    // local time.
                    var trackRecord = new TrackingRecord
                    {
                        trenCode = encode,
                        trStatus = "L",
                        trDateStamp = System.DateTime.Today,
                        trTimeStamp = System.DateTime.Now.ToString("HH:mm"),
                        trDescription = "Terms and conditions are "+ termsValue + " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC from machform with IP: " + clientIp,
                        
                    };
                    entities.TrackingRecords.Add(trackRecord);
                    entities.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred in SaveTrackingRecordofTerms with exception " + exception);
            }
        }
    }
}
