/*
 * Runs a data-privacy request flow. GDPRFormSubmit accepts an anonymous form post that must carry
 * a shared token and a recent sent date. It gathers the identifiers linked to the posted email
 * from the local database and from two remote services, and stores them in a new tbl_UserStatus
 * row. GetGDPRData later reads the newest status row for each email, builds an XML export from
 * those identifiers, writes it locally and to blob storage, and records the file name on the row.
 * SendGDPRData and SendCopyOfInformation queue outgoing messages by inserting EmailSends rows. The
 * configured Token setting both checks incoming posts and goes out as a header on the remote
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Xml;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = System.Xml.Formatting;

namespace velbeVo.Controllers
{
    public partial class MatchFormApiController : Controller
    {
        /// <summary>
        /// Writes one TrackingRecord for the given code, holding the local date, the local HH:mm
        /// time and a description with the consent value, the UTC time and the caller IP. Any
        /// failure is logged and swallowed, so a caller cannot tell whether the row was saved.
        /// </summary>
        private void SaveTrackingRecordofGdpr(int encode, string gdprValue)
        {
            LoggingManager.Info("Entered into SaveTrackingRecordofGdpr");
            try
            {
                // The forwarded header wins when present, and it may hold a comma-separated chain
                // of addresses. REMOTE_ADDR is used only when that header is absent.
                var ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"] ?? Request.ServerVariables["REMOTE_ADDR"];
                using (var velbeVoEntities = new velbeVoEntities())
                {
                    // trDateStamp uses the local date while the description uses UTC, so near
                    // midnight the two can name different days.
                    velbeVoEntities.TrackingRecords.Add(new TrackingRecord
                    {
                        trenCode = encode,
                        trStatus = "L",
                        trDateStamp = DateTime.Today,
                        trTimeStamp = DateTime.Now.ToString("HH:mm"),
                        trDescription = "Privacy Policy is " + gdprValue + " on " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm") + "UTC from machform with IP: " + ip,
                    });
                    velbeVoEntities.SaveChanges();
                }
            }
            catch (Exception Ex)
            {
                LoggingManager.Error("Error occurred in SaveTrackingRecordofGdpr with exception " + Ex);
            }
                        
        }
        /// <summary>
        /// Returns a new random GUID in its default hyphenated 36-character form. The catch path
        /// returns null instead.
        /// </summary>
        public string getGuidValue()
        {
            try
            {
                Guid g = System.Guid.NewGuid();
                return g.ToString();

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Anonymous endpoint whose access rests on the posted Token matching the setting and on
        /// SentDate being present and recent enough. Success returns Result "Success" after the
        /// insert, access failures surface as HTTP 401 exceptions, and any other failure returns
        /// Result "".
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public JsonResult GDPRFormSubmit(FormCollection collection)
        {
            // The lambda is invoked at once, so the method behaves as if its body were inline, and
            // the returns inside it become the method's result.
            return new Func<JsonResult>(() => {
                // Every exception lands in the same catch, so this flag is what separates the
                // deliberate 401 throws from other failures.
                bool hasUnauthorisedAccess = false;
                try
                {
                    LoggingManager.Info("Entered into GDPRFormSubmit method");
                    using (var velbeVoEntities = new velbeVoEntities())
                    {                       
                        string user_email = "";
                        tbl_UserStatus objUserStatus = new tbl_UserStatus();
                        // The token comparison is ordinal and case-sensitive, and a missing Token
                        // field fails the check.
                        if (collection.AllKeys.Contains("Token") && collection["Token"] == ConfigurationManager.AppSettings["Token"])
                        {
                            LoggingManager.Info("Token field validated");
                            if (collection.AllKeys.Contains("SentDate"))
                            {
                                LoggingManager.Info("SentDate field value: " + collection["SentDate"]);

                                // Convert.ToDateTime parses with the current thread culture,
                                // because ToString on a string returns that same string whatever
                                // provider is passed. An unparsable value throws before the flag
                                // is set, so it ends as a logged error and Result "" rather than a
                                // 401.
                                var accessdate = Convert.ToDateTime(collection["SentDate"].ToString(new CultureInfo("en-gb")));
                                LoggingManager.Info("accessdateTime value: " + accessdate.ToString());

                                // Only the whole date of today is compared against the sent moment
                                // plus 500 days. With SentDate on day 0 at 15:00, a request on day
                                // 500 passes, because day 500 at 00:00 is not later than day 500
                                // at 15:00. From day 501 the request is rejected.
                                if (DateTime.Now.Date > accessdate.AddDays(500))
                                {
                                    hasUnauthorisedAccess = true;
                                    throw new HttpException(401, "Unauthorized access");
                                }
                                else
                                {
                                    objUserStatus.GDPRSentDateTime = accessdate;
                                }
                            }
                            else
                            {
                                hasUnauthorisedAccess = true;
                                throw new HttpException(401, "Unauthorized access");
                            }

                            // Keys match case-insensitively, so "status" or "EMAIL" work. A blank
                            // value is ignored, which leaves the property null and user_email as
                            // "".
                            foreach (string key in collection.AllKeys)
                            {

                                if (string.Equals(key, "Status", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Status field value: " + collection[key]);
                                    {
                                        if (!string.IsNullOrWhiteSpace(collection[key]))
                                        {
                                            // The posted status seeds NextAction as well, so both
                                            // columns start with the same text.
                                            objUserStatus.Status = collection[key];
                                            objUserStatus.NextAction = collection[key];
                                        }

                                    }
                                }
                                if (string.Equals(key, "Email", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LoggingManager.Info("Email field value: " + collection[key]);
                                    {
                                        if (!string.IsNullOrWhiteSpace(collection[key]))
                                        {
                                            user_email = collection[key];
                                            objUserStatus.Email = collection[key];
                                        }

                                    }
                                }

                            }
                            // The lookups run with user_email, which stays "" when no usable Email
                            // field was posted. The local query then matches rows whose email
                            // columns equal "".
                            objUserStatus.UTCTimestamp = DateTime.UtcNow;
                            // The three lookups run one after another before the insert. The TAS
                            // call yields "" and the Fivewin call yields null on failure, so the
                            // row is still saved when a remote system cannot be reached. A failure
                            // in the local lookup propagates to the catch and nothing is saved.
                            objUserStatus.velbeVoUserID = GeteTrakData(velbeVoEntities, user_email);
                            objUserStatus.TasUserID = GetTASData(user_email); 
                            objUserStatus.FivewinUserID = GetFivewinData(user_email);
                            // The next action is due three days after the moment of submission, in
                            // UTC.
                            objUserStatus.NextActionDateTime = DateTime.UtcNow.AddDays(3);
                            velbeVoEntities.tbl_UserStatus.Add(objUserStatus);
                            velbeVoEntities.SaveChanges();
                            return Json(new { Result = "Success" });
                        }
                        else
                        {
                            hasUnauthorisedAccess = true;
                            throw new HttpException(401, "Unauthorized access");
                        }

                    }

                }
                catch (Exception ex)
                {
                    // A fresh 401 replaces the deliberate one. Every other exception is logged and
                    // answered with Result "".
                    if (hasUnauthorisedAccess)
                        throw new HttpException(401, "Unauthorized access");
                    else
                        LoggingManager.Error(ex);
                    return Json(new { Result = "" });
                }
            }).Invoke();
        }
        /// <summary>
        /// Posts a zero-length JSON-typed body to the configured Fivewin address with the email in
        /// the query string and the token in a header. The reply is read as a FivewinResponseEntity
        /// and its Response value is returned. Network errors, error statuses (which GetResponse
        /// throws as WebException) and unreadable JSON are all logged and yield null.
        /// </summary>
        private string GetFivewinData(string email)
        {
            try
            {
                LoggingManager.Info("Entered into GetFivewinData Method");
                string fivewinURL = ConfigurationManager.AppSettings["FivewinUrl"];
                string url = fivewinURL + "/FivewinApi/GetFivewinData?email=" + email;
                string token = ConfigurationManager.AppSettings["Token"];
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add("Token", token);
                request.ContentType = "application/json";
                request.Method = "POST";
                // Opening and closing the request stream without writing anything sends an empty
                // body for the POST.
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Flush();
                    writer.Close();
                }
                using (var objReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    var data = JsonConvert.DeserializeObject<FivewinResponseEntity>(objReader.ReadToEnd());
                    LoggingManager.Info("Exited from GetFivewinData Method");
                    // If the body deserializes to null, reading Response throws and the method
                    // falls through to return null.
                    return data.Response;
                }

            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Same request shape as the Fivewin call, but the response text is returned as-is without
        /// parsing. Failures are logged only at debug level and yield "" rather than null.
        /// </summary>
        private string GetTASData(string email)
        {
            try
            {
                LoggingManager.Info("Entered into GetTASData Method");
                string tasUrl = ConfigurationManager.AppSettings["TasUrl"];
                string token = ConfigurationManager.AppSettings["Token"];
                string url = tasUrl + "/UserData/GetTASData?email=" + email;
                LoggingManager.Info(url);

                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add("Token", token);
                request.ContentType = "application/json";
                request.Method = "POST";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Flush();
                    writer.Close();
                }
                using (var objReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {

                    string response = objReader.ReadToEnd();
                    LoggingManager.Info("Exited from GetTASData Method");
                    return response;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Debug("Exception occured while getting TAS data" + ex.Message);
            }

            return "";
        }
        /// <summary>
        /// Builds a comma-separated list of "Table.Column.Value" tokens, one for each local row
        /// whose email columns equal the given email, in a fixed table order. For example, user 12
        /// plus client 7 gives "Users.usID.12,Clients.clCode.7", and no matches gives "". This
        /// method has no catch, so its errors reach the caller.
        /// </summary>
        private string GeteTrakData(velbeVoEntities velbeVoEntities, string email)
        {
            LoggingManager.Info("Entered into GeteTrakData Method");

            // The 1000-second timeout stays on the shared context for the rest of its life,
            // including the later SaveChanges in GDPRFormSubmit.
            velbeVoEntities.Database.CommandTimeout = 1000;
            string userIDs = "";
            LoggingManager.Info("Getting data from Users");
            foreach (User objUser in velbeVoEntities.Users.Where(x => x.usEmailAddress == email).ToList())
            {
                // A comma is added only once the list is non-empty, so the result never starts or
                // ends with a separator. Every block below repeats this pattern.
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "Users.usID." + objUser.usID.ToString();

            }
            LoggingManager.Info("Getting data from Enquiries");
            foreach (Enquiry enquiry in velbeVoEntities.Enquiries.Where(x => (x.enCDEmailAddress == email || x.enTREmailAddress == email || x.enED1EmailAddress == email)).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                // Each enquiry adds a flag that is 1 when any property of that enquiry has secure
                // booking set, giving for example "Enquiries.enCode.45.Enquiries.isCCDetail.1".
                // This costs one extra query per enquiry.
                var property = velbeVoEntities.Properties.Where(x => x.prSecureBookingStatus == true && x.prEnCode == enquiry.enCode)?.FirstOrDefault();
                userIDs = userIDs + "Enquiries.enCode." + enquiry.enCode.ToString() + ".Enquiries.isCCDetail." + (property != null ? "1" : "0");

            }
            LoggingManager.Info("Getting data from Clients");
            foreach (Client objClient in velbeVoEntities.Clients.Where(x => x.clEmailAddress == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "Clients.clCode." + objClient.clCode.ToString();

            }
            LoggingManager.Info("Getting data from Travellers");
            foreach (Traveller objTraveller in velbeVoEntities.Travellers.Where(x => x.trEmailAddress == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "Travellers.trCode." + objTraveller.trCode.ToString();

            }
            LoggingManager.Info("Getting data from EmailApartmentVerifications");
            foreach (EmailApartmentVerification objEmailApartmentVerification in velbeVoEntities.EmailApartmentVerifications.Where(x => x.avLandLordEmailAddress == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "EmailApartmentVerification.ID." + objEmailApartmentVerification.ID.ToString();

            }
            LoggingManager.Info("Getting data from Emails");
            // A row matching on several of the five columns is still listed once, because each row
            // is enumerated only once.
            foreach (Email objEmail in velbeVoEntities.Emails.Where(x => x.EmailID == email || x.DisplayFrom == email || x.CameFrom == email || x.SentTo == email || x.DisplayTo == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "Emails.ID." + objEmail.ID.ToString();
            }
            LoggingManager.Info("Getting data from TrackingRecords");
            foreach (TrackingRecord objTrackingRecord in velbeVoEntities.TrackingRecords.Where(x => x.trEmailID == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "TrackingRecords.trCode." + objTrackingRecord.trCode.ToString();
            }
            LoggingManager.Info("Getting data from QueriesSchedules");
            foreach (QueriesSchedule objQueriesSchedule in velbeVoEntities.QueriesSchedules.Where(x => x.qs_Email == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "QuerySchedule.qs_ID." + objQueriesSchedule.qs_ID.ToString();
            }
            LoggingManager.Info("Getting data from ClientGroups");
            foreach (ClientGroup objClientGroup in velbeVoEntities.ClientGroups.Where(x => x.cgEmailAddress == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "ClientGroups.cgCode." + objClientGroup.cgCode.ToString();
            }
            LoggingManager.Info("Getting data from PaymentDetails");
            foreach (PaymentDetail item in velbeVoEntities.PaymentDetails.Where(x => x.pdTrEmailAddress== email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                // Here the flag needs a property that matches the payment's property code and
                // enquiry code and also has secure booking set.
                var property = velbeVoEntities.Properties.Where(x => x.prPropertyCode == item.pdPrCode && x.prEnCode == item.pdEnCode && x.prSecureBookingStatus == true)?.FirstOrDefault();
                userIDs = userIDs + "PaymentDetails.pdID." + item.pdID.ToString() + ".PaymentDetails.icCC." + (property != null ? "1" : "0");
            }
            LoggingManager.Info("Getting data from EmailSends");
            // The CC and BCC columns must equal the email exactly, so a field holding several
            // addresses matches only if its whole text equals this one email.
            foreach (var emailSend in velbeVoEntities.EmailSends.Where(x => x.seFrom == email || x.seDisplayTo == email || x.seCC == email || x.seTo == email || x.seBCC == email).ToList())
            {
                if (userIDs != "")
                    userIDs = userIDs + ",";
                userIDs = userIDs + "EmailSends.ID." + emailSend.ID.ToString();
            }
            return userIDs;
            
        }
        /// <summary>
        /// For each entry, inserts an EmailSends row built from the "GDPR Data Send Template" and
        /// then an attachment row naming the entry's file. If the template is missing, reading
        /// etTemplate throws, the error is logged and nothing is queued. A failure partway leaves
        /// the earlier entries saved.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public static void SendGDPRData(List<GDPRData> gDPRs)
        {
            try
            {
                if (gDPRs != null)
                {
                    string emailBody;
                    using (var velbeVoEntities = new velbeVoEntities())
                    {
                        var template = velbeVoEntities.EmailTemplates.Where(x => x.etCode == "GDPR Data Send Template").FirstOrDefault();
                        emailBody = template.etTemplate;
                        gDPRs.ForEach(x =>
                        {
                            var emailSend = new EmailSend()
                            {
                                seFrom = ConfigurationManager.AppSettings["email"],
                                seDisplayTo = x.Email,
                                seTo = x.Email,
                                seSubject = "GDPR Data",
                                seBody = emailBody.Replace("##Email##", x.Email).Replace("##User##", "User"),
                                seDateSent = DateTime.Now,
                                seAttachments = "1"
                            };
                            // Saving here comes before the attachment is built, so emailSend.ID
                            // holds the value stored with the row when it is copied into seID.
                            velbeVoEntities.EmailSends.Add(emailSend);
                            velbeVoEntities.SaveChanges();
                            LoggingManager.Info("Inserted data into email send table");

                            // Both the full-path and file-name columns receive the bare file name.
                            var emailSendAttachment = new EmailSendAttachment()
                            {
                                seID = emailSend.ID,
                                seAttachmentsFullPath = x.FileName,
                                seAttachmentsFileName = x.FileName
                            };
                            velbeVoEntities.EmailSendAttachments.Add(emailSendAttachment);
                            velbeVoEntities.SaveChanges();
                        });
                    }

                }
            }
            catch (Exception ex)
            {

                LoggingManager.Error(ex.Message);
            }
        }

            /// <summary>
            /// The role check runs outside the try, so its 401 reaches the caller. The emails are
            /// split on commas without trimming, so "a@x, b@y" looks up " b@y". Each email gets its
            /// own context, emails with no matching row are skipped, and the result is a JSON array
            /// of GDPRData. Any later exception is logged at info level and "true" is returned,
            /// even if files for earlier emails were already written.
            /// </summary>
            [AllowAnonymous]
        [HttpPost]
        public string GetGDPRData(string userEmails, string status)
        {
            if (!RoleCookie.IsOneOf(Request, "Admin", "SuperAdmin"))
            {
                throw new HttpException(401, "Unauthorized access");
            }
            try
            {
                string[] emails = userEmails.Split(',');
                List<GDPRData> GDPRs = new List<GDPRData>();
                foreach (var email in emails)
                {
                    using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                    {
                        // Sorting by descending ID before the filtered FirstOrDefault picks the
                        // matching row with the highest ID.
                        var res = velbeVoEntities.tbl_UserStatus?.OrderByDescending(x => x.ID).FirstOrDefault(x => x.Email == email && x.Status == status);

                        string velbevoResult = "<VelbevoData>";
                        string tasResult = "<TasData>";
                        string fivewinResult = "<FivewinData>";
                        if (res != null)
                        {
                            string velbeVoIDs = res.velbeVoUserID;
                            string tasIDs = res.TasUserID;
                            string fivewinIDs = res.FivewinUserID;
                           
                            var velbeVo = GetVelbevoInformation(velbeVoIDs);
                            var TAS = GetTASInformation(tasIDs);
                            var fivewin = GetFivewinInformation(fivewinIDs);

                            // A section is wrapped only when it has content, so an empty section
                            // is left out of the XML entirely.
                            if (!string.IsNullOrEmpty(velbeVo)) { 
                                velbeVo = velbevoResult + velbeVo + "</VelbevoData>";
                            }
                            if (!string.IsNullOrEmpty(TAS))
                            {
                                TAS = tasResult + TAS + "</TasData>";
                            }
                            if (!string.IsNullOrEmpty(fivewin))
                            {
                                fivewin = fivewinResult + fivewin + "</FivewinData>";
                            }
                            var result = "<?xml version='1.0' encoding='UTF-8'?><GDPR_Data><Email>" + email + "</Email>"+ velbeVo + TAS + fivewin +"</GDPR_Data>";
                            // Escapes every ampersand that does not begin one of the five
                            // predefined entities, so "A & B" becomes "A &amp; B" and "&lt;" is
                            // kept. A numeric reference such as "&#38;" becomes "&amp;#38;".
                            result = System.Text.RegularExpressions.Regex.Replace(result, "&(?!(amp|lt|gt|quot|apos);)", "&amp;");
                            MemoryStream stream = new MemoryStream();
                            // The document is written as indented UTF-16 into memory, read back as
                            // text, and then re-encoded as UTF-8 bytes for the file and the
                            // upload.
                            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode);
                            XmlDocument doc = new XmlDocument();
                            // With no resolver, loading resolves no external DTDs or entities.
                            doc.XmlResolver = null;
                            doc.LoadXml(result);
                            writer.Formatting = Formatting.Indented;
                                                
                            doc.WriteContentTo(writer);
                            writer.Flush();
                            stream.Flush();
                            stream.Position = 0;
                                                                            
                            StreamReader sr = new StreamReader(stream);
                            byte[] xmlbyte = Encoding.UTF8.GetBytes(sr.ReadToEnd());
                            // Only the part before "@" is used, with dots replaced, so "a.b@host"
                            // and row ID 42 give "GDPR_a_b_42.xml".
                            string filename = "GDPR_" + email.Split('@').First().Replace('.', '_');
                            string fileName = filename + "_" + res.ID + ".xml";
                            // The folder setting is joined by plain concatenation, so it must end
                            // with a path separator.
                            string fileFullPath = ConfigurationManager.AppSettings["ImagesFolder"] + fileName;
                            LoggingManager.Info(fileFullPath);
                            // The local write happens before the upload, so a failed upload leaves
                            // the file on disk while FileName stays unsaved.
                            System.IO.File.WriteAllBytes(fileFullPath, xmlbyte);
                            new BlobService().Upload(fileName, xmlbyte);
                            stream.Close();
                            writer.Close();
                            // Recording the file name on the status row is what SendGDPRData later
                            // uses through GDPRData.FileName.
                            res.FileName = fileName;
                            velbeVoEntities.SaveChanges();
                            // The returned path is built from a separate setting plus
                            // "emailattachments/", not from the folder the file was written to.
                            GDPRs.Add(new GDPRData() { Email = email,
                                FilePath = ConfigurationManager.AppSettings["ImagesLocalpath"] + "emailattachments/" + fileName,
                                FileName = fileName,
                                IsSelected = false
                            });
                        }

                    }

                }
                return new JavaScriptSerializer().Serialize(GDPRs);



            }
            catch (Exception e)
            {
                LoggingManager.Info(e.Message);
            }
            return "true";
        }

        /// <summary>
        /// For each comma-separated email, finds a status row with either of the two
        /// copy-requesting statuses. It builds an HTML body from the stored identifiers and queues
        /// one EmailSends row with a BCC taken from the GDPREmail setting. It always returns null.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public static string SendCopyOfInformation(string userEmails)
        {
            using (var velbeVoEntities = new velbeVoEntities())
            {
                string[] emails = userEmails.Split(',');
                foreach (var email in emails)
                {
                    // FirstOrDefault has no ordering here, so when several rows match, the query
                    // does not fix which one is used.
                    var res = velbeVoEntities.tbl_UserStatus.FirstOrDefault(x => x.Email == email && (x.Status== "Retain my Information AND Send me a copy" || x.Status== "Delete my Information but also send me a copy"));
                    string velbeVoResult = "<b>velbeVo Data</b></br>";
                    string tasResult = "<b>Tas Data</b></br>";
                    string fivewinResult = "<b>Fivewin Data</b></br>";
                    if (res != null)

                    {
                        string velbeVoIDs = res.velbeVoUserID;
                        string tasIDs = res.TasUserID;
                        string fivewinIDs = res.FivewinUserID;
                        string velbeVo = GetVelbevoInformation(velbeVoIDs);
                        string TAS = GetTASInformation(tasIDs);
                        string fivewin = GetFivewinInformation(fivewinIDs);
                        // Only null drops a section, so an empty string still gets its heading.
                        if (velbeVo != null)
                        {
                            velbeVo = velbeVoResult + velbeVo;
                        }
                        if (TAS != null)
                        {
                            TAS = tasResult + TAS;
                        }
                        if (fivewin != null)
                        {
                            fivewin = fivewinResult + fivewin;
                        }
                        string msg= "Dear User, </br>As per your request,following is the data that was found in our systems velbeVo,TAS and Fivewin with this email Id  " + res.Email+ "</br>please contact admin for further information</br>";
                        // Concatenating a null string adds nothing, so a null section simply
                        // disappears from the body.
                        string msgResult = velbeVo + TAS + fivewin;
                        var emailSend = new EmailSend()
                        {
                            seFrom = "noreply@mailhost.example",
                            seDisplayTo = res.Email,
                            seTo = res.Email,
                            seBCC = ConfigurationManager.AppSettings["GDPREmail"],
                            seSubject = "Data from all Systems",
                            seBody = msg+msgResult,
                            seDateSent = DateTime.Now
                        };
                        velbeVoEntities.EmailSends.Add(emailSend);


                    }
                    // Saving runs once per email, even when no row matched, so rows queued for
                    // earlier emails persist if a later email fails.
                    velbeVoEntities.SaveChanges();


                }

            }
            return null;
        }

    }
}
