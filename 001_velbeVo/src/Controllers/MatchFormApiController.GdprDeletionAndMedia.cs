using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using velbeVo.Common;
using velbeVo.Entities;
using System.IO;
using System.Web.Mvc;
using velbeVo.Dal.Models;
using System.Configuration;

namespace velbeVo.Controllers
{
    [AllowAnonymous]
    public partial class MatchFormApiController : Controller
    {
        private static readonly object Obj = new object();
        /// <summary>
        /// These are server-side script, handler and configuration types. The comparer ignores
        /// case, so ".ASPX" is rejected too.
        /// </summary>
        private static readonly HashSet<string> BlockedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".aspx", ".asp", ".ashx", ".asmx", ".axd", ".asax", ".ascx", ".cshtml", ".vbhtml", ".config",
            ".svc", ".soap", ".rem", ".master", ".cer", ".cdx", ".shtml", ".shtm", ".stm", ".php", ".jsp",
            ".xamlx", ".skin", ".browser", ".sitemap", ".resx", ".licx", ".webinfo", ".htaccess"
        };
        public class Html
        {
            internal Html(string title, IEnumerable<IGrouping<string, Tuple<string, string>>> chapters)
            {
                Title = title;
                Chapters = chapters;
                LoggingManager.Info(chapters.ToString());
            }
            internal string Title { get; }
            internal IEnumerable<IGrouping<string, Tuple<string, string>>> Chapters { get; }
        }

        public class BookingDetails
        {
            public string FieldName { get; set; }
            public string FieldValue { get; set; }
        }

        public class GDPRData
        {
            public string Email { get; set; }
            public string FileName { get; set; }
            public string FilePath { get; set; }
            public bool? IsSelected { get; set; }
        }
        /// <summary>
        /// Deletes the information to delete.
        /// </summary>
        /// <param name="velbevoIds">The velbevo ids.</param>
        /// <param name="randomString">The random string.</param>
        [AllowAnonymous]
        public static void GetVelbevoInformationToDelete(string velbevoIds, string randomString)
        {
            try
            {
                // Anonymises records in place rather than deleting them. Only the fields assigned
                // below are overwritten, and every email keeps its domain part through
                // ReplaceMail.
                using (var context = new velbeVoEntities())
                {
                    // EF's CommandTimeout is in seconds; the long value allows each lookup and
                    // save to run for a long time on large tables.
                    context.Database.CommandTimeout = 1000;
                    LoggingManager.Info("velbevoIds " + velbevoIds);
                    // Each comma-separated row is routed by Contains, so the table tag may sit
                    // anywhere in the row and the first matching branch wins. Rows that match no
                    // branch are skipped silently.
                    foreach (var row in velbevoIds.Split(','))
                    {
                        if (row.Contains("Users.usID"))
                        {
                            // The key is the third dot-separated segment, so every row needs at
                            // least three segments. A shorter row throws, and the throw ends the
                            // whole loop.
                            var usIdSplit = row.Split('.');
                            var usId = usIdSplit[2];

                            // Matching is on the text of the key, so "007" does not find a row
                            // whose key is 7.
                            var user = context.Users.FirstOrDefault(x => x.usID.ToString() == usId);

                            if (user != null)
                            {
                                var partOfString = "User" + randomString;
                                user.usFirstName = partOfString;
                                user.usLastName = partOfString + ".lastname";
                                user.usPassword = partOfString + ".password";
                                user.usEmailAddress = partOfString + ReplaceMail(user.usEmailAddress);
                                user.usTelephone1 = partOfString + ".telephone1";
                                // Each record is saved on its own, so rows processed earlier stay
                                // anonymised if a later row fails.
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("Enquiries.enCode"))
                        {
                            var enCodeSplit = row.Split('.');
                            var code = enCodeSplit[2];

                            var enquiryRecord = context.Enquiries.FirstOrDefault(x => x.enCode.ToString() == code);

                            // Index 5 is read only when the enquiry exists, because &&
                            // short-circuits. A matching row with fewer than six dot-separated
                            // segments then throws, the exception is rethrown, and no later rows
                            // in the list are processed. Only rows whose sixth segment is "0" are
                            // anonymised.
                            if (enquiryRecord != null && enCodeSplit[5] == "0")
                            {
                                var partOfString = "Enquiry" + randomString;
                                enquiryRecord.enCDFirstName = partOfString;
                                enquiryRecord.enCDMiddleName = partOfString + ".middlename";
                                enquiryRecord.enCDLastName = partOfString + ".lastname";
                                enquiryRecord.enCDCompanyName = partOfString + ".companyname";
                                enquiryRecord.enCDTelephone1 = partOfString + ".telephone1";
                                enquiryRecord.enCDSkype = partOfString + ".skype";
                                enquiryRecord.enCDEmailAddress = partOfString + 
                                                                 ReplaceMail(enquiryRecord.enCDEmailAddress);
                                enquiryRecord.enCDAddress1 = partOfString + ".address1";
                                enquiryRecord.enCDAddress2 = partOfString + ".address2";
                                enquiryRecord.enCDAddress3 = partOfString + ".address2";
                                enquiryRecord.enCDPostCode = partOfString + ".address3";
                                enquiryRecord.enTRFirstName = partOfString + ".travellerfirstname";
                                enquiryRecord.enTRMiddleName = partOfString + ".travellermiddlename";
                                enquiryRecord.enTRLastName = partOfString + ".travellerlastname";
                                enquiryRecord.enTRTelephone1 = partOfString + ".travellertelephone1";
                                enquiryRecord.enTRSkype = partOfString + ".travllerskype";
                                enquiryRecord.enTRAddress1 = partOfString + ".travellerladddress1";
                                enquiryRecord.enTRAddress2 = partOfString + ".travellerladddress2";
                                enquiryRecord.enTRAddress3 = partOfString + ".travellerladddress3";
                                enquiryRecord.enTRPostCode = partOfString + ".travellerlpostcode";
                                enquiryRecord.enEDCityName = partOfString + ".cityname";
                                enquiryRecord.enED1FirstName = partOfString + ".guestfirstname";
                                enquiryRecord.enED1LastName = partOfString + ".guestlastname";
                                enquiryRecord.enED1EmailAddress = partOfString +
                                                                  ReplaceMail(enquiryRecord.enED1EmailAddress);
                                enquiryRecord.enED1Relationship = partOfString + ".guestrelation";
                                enquiryRecord.enED2FirstName = partOfString + ".otherguestfirstname";
                                enquiryRecord.enED2LastName = partOfString + ".otherguestlastname";
                                enquiryRecord.enED2EmailAddress = partOfString +
                                                                  ReplaceMail(enquiryRecord.enED2EmailAddress);
                                enquiryRecord.enED2Relationship = partOfString + ".othrgstrelation";
                                enquiryRecord.enTREmailAddress = partOfString +
                                                                 ReplaceMail(enquiryRecord.enTREmailAddress);
                                enquiryRecord.enCDTitle = partOfString + ".cdtitle";
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("Clients.clCode"))
                        {
                            var cCodeSplit = row.Split('.');
                            var ccode = cCodeSplit[2];

                            var client = context.Clients.FirstOrDefault(x => x.clCode.ToString() == ccode);

                            if (client != null)
                            {
                                var partOfString = "Client" + randomString;
                                client.clFirstName = partOfString;
                                client.clLastName = partOfString + ".lastname";
                                client.clMiddleName = partOfString + ".middlename";
                                client.clCompanyName = partOfString + ".companyname";
                                client.clAddress1 = partOfString + ".address1";
                                client.clAddress2 = partOfString + ".address2";
                                client.clAddress3 = partOfString + ".address3";
                                client.clAddress4 = partOfString + ".address4";
                                client.clAddress5 = partOfString + ".address5";
                                client.clPostCode = partOfString + ".postcode";
                                client.clTelephone1 = partOfString + ".telephone1";
                                client.clTelephone2 = partOfString + ".telephone2";
                                client.clTelephone3 = partOfString + ".telephone3";
                                client.clFaxNo = partOfString + ".fax";
                                client.clEmailAddress = partOfString + ReplaceMail(client.clEmailAddress);
                                client.clWholeName = partOfString + ".Wholename";
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("Travellers.trCode"))
                        {
                            var trCodeSplit = row.Split('.');
                            var tcode = trCodeSplit[2];

                            var therecord = context.Travellers.FirstOrDefault(x => x.trCode.ToString() == tcode);

                            if (therecord != null)
                            {
                                var partOfString = "Traveller" + randomString;
                                therecord.trFirstName = partOfString;
                                therecord.trLastName = partOfString + ".lastname";
                                therecord.trMiddleName = partOfString + ".middlename";
                                therecord.trCompanyName = partOfString + ".companyname";
                                therecord.trAddress1 = partOfString + ".address1";
                                therecord.trAddress2 = partOfString + ".address2";
                                therecord.trAddress3 = partOfString + ".address3";
                                therecord.trAddress4 = partOfString + ".address4";
                                therecord.trAddress5 = partOfString + ".address5";
                                therecord.trPostCode = partOfString + ".postcode";
                                therecord.trTelephone1 = partOfString + ".telephone1";
                                therecord.trTelephone2 = partOfString + ".telephone2";
                                therecord.trTelephone3 = partOfString + ".telephone3";
                                therecord.trFaxNo = partOfString + ".fax";
                                therecord.trEmailAddress = partOfString + ReplaceMail(therecord.trEmailAddress);
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("EmailApartmentVerification.ID"))
                        {
                            var clCodeSplit = row.Split('.');
                            var landid = clCodeSplit[2];
                            var client =
                                context.EmailApartmentVerifications.FirstOrDefault(x => x.ID.ToString() == landid);
                            if (client != null)
                            {
                                var partOfString = "Traveller" + randomString;
                                client.avLandLordEmailAddress = partOfString + ReplaceMail(client.avLandLordEmailAddress);
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("Emails.ID"))
                        {
                            var clCodeSplit = row.Split('.');
                            var emailid = clCodeSplit[2];
                            var record = context.Emails.FirstOrDefault(x => x.ID.ToString() == emailid);
                        }
                        else if (row.Contains("TrackingRecords.trCode"))
                        {
                            var trackingSplit = row.Split('.');
                            var trackingcode = trackingSplit[2];
                            var trackingRecord =
                                context.TrackingRecords.FirstOrDefault(x => x.trCode.ToString() == trackingcode);
                        }
                        else if (row.Contains("QuerySchedule.qs_ID"))
                        {
                            var querySplit = row.Split('.');
                            var query = querySplit[2];
                            var queryRecord = context.QueriesSchedules.FirstOrDefault(x => x.qs_ID.ToString() == query);
                        }
                        else if (row.Contains("ClientGroups.cgCode"))
                        {
                            var cgCodeSplit = row.Split('.');
                            var clientCode = cgCodeSplit[2];

                            var clientGroup =
                                context.ClientGroups.FirstOrDefault(x => x.cgCode.ToString() == clientCode);

                            if (clientGroup != null)
                            {
                                var partOfString = "ClientGroup" + randomString;
                                clientGroup.cgFirstName = partOfString;
                                clientGroup.cgLastName = partOfString + ".lastname";
                                clientGroup.cgMiddleName = partOfString + ".middlename";
                                clientGroup.cgAddress1 = partOfString + ".address1";
                                clientGroup.cgAddress2 = partOfString + ".address2";
                                clientGroup.cgAddress3 = partOfString + ".address3";
                                clientGroup.cgAddress4 = partOfString + ".address4";
                                clientGroup.cgAddress5 = partOfString + ".address5";
                                clientGroup.cgPoCode = partOfString + ".postcode";
                                clientGroup.cgTelephone1 = partOfString + ".telephone1";
                                clientGroup.cgTelephone2 = partOfString + ".telephone2";
                                clientGroup.cgTelephone3 = partOfString + ".telephone3";
                                clientGroup.cgFaxNo = partOfString + ".fax";
                                clientGroup.cgEmailAddress = partOfString + ReplaceMail(clientGroup.cgEmailAddress);
                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("PaymentDetails.pdID"))
                        {
                            var paymentSplit = row.Split('.');
                            var paymentId = paymentSplit[2];

                            var paymnetRecord = context.PaymentDetails.FirstOrDefault(x => x.pdID.ToString() == paymentId);

                            // The same sixth-segment rule applies here: the payment is changed
                            // only when that segment is "0", and a row too short to have one
                            // aborts the rest of the list.
                            if (paymnetRecord != null && paymentSplit[5] == "0")
                            {
                                var partOfString = "Payments" + randomString;

                                paymnetRecord.pdTrEmailAddress = partOfString + ReplaceMail(paymnetRecord.pdTrEmailAddress);
                                paymnetRecord.pdTrContactNumber = partOfString + ".contnumber";
                                paymnetRecord.pdTrFlightDetails = partOfString + ".flight";
                                paymnetRecord.pdTrArrivalTime = partOfString + ".arrival";
                                paymnetRecord.pdOtherGuestNames = partOfString + ".guestnames";
                                paymnetRecord.pdCardHolderName = partOfString + ".cardholdername";
                                paymnetRecord.pdCardHolderAddress = partOfString + ".cardholderaddress";

                                context.SaveChanges();
                            }
                        }
                        else if (row.Contains("EmailSends.ID"))
                        {
                            var esCodeSplit = row.Split('.');
                            var emailId = esCodeSplit[2];
                            var emailSend = context.EmailSends.FirstOrDefault(x => x.ID.ToString() == emailId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The bare throw keeps the original stack trace for
                // the caller.
                LoggingManager.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores one value per field name for the enquiry. If enqRef is zero or negative, it only
        /// logs and writes nothing. Exceptions are logged and swallowed, so pairs saved before a
        /// failure remain. When a field name appears twice in the list, the later value overwrites
        /// the earlier one.
        /// </summary>
        private static void UpsertClientVariableValues(List<BookingForm> newFieldPairs, int enqRef)
        {
            try
            {
                using (var context = new velbeVoEntities())
                {
                    LoggingManager.Info("Entered into UpsertClientVariableValues Method for enquiry reference: " + enqRef);
                    if (enqRef > 0)
                    {
                        foreach (var fieldPair in newFieldPairs)
                        {
                            var existingPair =
                                context.ClientVariables.FirstOrDefault(
                                    p => p.cvFieldName == fieldPair.FieldName && p.cvStatus == "L");

                            // Field definitions are shared across enquiries and matched only with
                            // status "L". A new one gets a tag made from its name, e.g. "Arrival"
                            // gives "##Arrival##".
                            if (existingPair == null)
                            {
                                var clientVariable = new ClientVariable
                                {
                                    cvFieldName = fieldPair.FieldName,
                                    cvStatus = "L",
                                    cvDescription = fieldPair.FieldName,
                                    cvTag = "##" + fieldPair.FieldName + "##"
                                };

                                context.ClientVariables.Add(clientVariable);
                                // The save happens here so the new definition has its cvId before
                                // that value is used as cvdRefId below.
                                context.SaveChanges();

                                existingPair = clientVariable;
                            }

                            // There is at most one value per (enquiry, definition) pair. The value
                            // is updated when found and inserted otherwise.
                            var existingValue =
                                context.ClientVariableDetails.FirstOrDefault(
                                    p => p.cvdEnquiryId == enqRef && p.cvdRefId == existingPair.cvId);

                            if (existingValue != null)
                            {
                                existingValue.cvdFieldValue = fieldPair.FieldValue;

                                context.SaveChanges();
                            }
                            else
                            {
                                var cvDetail = new ClientVariableDetail
                                {
                                    cvdEnquiryId = enqRef,
                                    cvdFieldValue = fieldPair.FieldValue,
                                    cvdRefId = existingPair.cvId
                                };

                                context.ClientVariableDetails.Add(cvDetail);
                                context.SaveChanges();
                            }
                        }
                    }
                    else
                    {
                        LoggingManager.Error("Error occured while accessing the enquiry ref number");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred in UpsertClientVariableValues with exception: " + ex);
            }
        }

        /// <summary>
        /// Gets the tas information to delete.
        /// </summary>
        /// <param name="tasIds">The tas ids.</param>
        /// <param name="randomString">The random string.</param>
        private static void GetTASInformationToDelete(string tasIds, string randomString)
        {
            try
            {
                LoggingManager.Info("Entered into GetTASInformation Method");
                // The base URL and token come from appSettings. A missing key yields null, which
                // makes the request creation throw, and that throw is caught below.
                var url = ConfigurationManager.AppSettings["TasUrl"];
                var token = ConfigurationManager.AppSettings["Token"];

                // The ids and random string travel only in the query string; the POST body stays
                // empty.
                var httpWebRequest =
                    (HttpWebRequest)WebRequest.Create(url + "/UserData/" +
                                                      "GetTasInformationToDelete?" + "tasIds=" + tasIds + "&" +
                                                      "randomString=" + randomString);

                httpWebRequest.Headers.Add("Token", token);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                // Opening and closing the request stream sends the empty body before the response
                // is requested.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The response body is read and discarded, so only the absence of an exception
                    // marks success.
                    streamReader.ReadToEnd();
                    LoggingManager.Info("Exited from GetTASInformationToDelete Method");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Debug level only and not rethrown, so the caller
                // continues as if the call succeeded.
                LoggingManager.Debug("Exception occured while getting TAS Information" + ex.Message);
            }
        }

        /// <summary>
        /// Gets the fivewin information to delete.
        /// </summary>
        /// <param name="fivewinids">The fivewinids.</param>
        /// <param name="randomString">The random string.</param>
        private static void GetFivewinInformationToDelete(string fivewinids, string randomString)
        {
            try
            {
                LoggingManager.Info("Entered into GetFivewinInformation Method");
                var url = ConfigurationManager.AppSettings["FivewinUrl"];
                var token = ConfigurationManager.AppSettings["Token"];

                // This builds the same empty-body POST as the TAS call, with the ids in the query
                // string.
                var httpWebRequest =
                    (HttpWebRequest)WebRequest.Create(url + "/FivewinApi/" +
                                                      "GetFivewinInformationToDelete?" + "fivewinids=" + fivewinids + "&" +
                                                      "randomString=" + randomString);

                httpWebRequest.Headers.Add("Token", token);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var httpResponse = (HttpWebResponse) httpWebRequest.GetResponse())
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = JsonConvert.DeserializeObject<FivewinResponseEntity>(streamReader.ReadToEnd());
                    LoggingManager.Info("Exited from GetFivewinInformationToDelete Method");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here as well, so the caller never sees a failed
                // call.
                LoggingManager.Error(ex);
            }
        }
        /// <summary>
        /// Saves the media object.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="folderName">Name of the folder.</param>
        [AllowAnonymous]
        [HttpPost]
        public string SaveMediaObject(string filename, string folderName)
        {
            try
            {

                LoggingManager.Info("Entered into SaveMediaObject API Method");
                // Only the first uploaded file is read. With no file in the request this throws,
                // and the action returns null.
                var inputStream = System.Web.HttpContext.Current.Request.Files[0].InputStream;
                var fileLength = inputStream.Length;
                var br = new BinaryReader(inputStream);
                var contentBytes = br.ReadBytes((Int32)fileLength);
                // folderName and filename are joined as given. MapImagePath rejects the result if
                // it leaves the image folder or has a blocked extension.
                var path = "~/velbeVoImages/" + folderName + "/" + filename;
                System.IO.File.WriteAllBytes(MapImagePath(path), contentBytes);
                // The disk write comes first. If the blob upload then fails, the file stays on
                // disk and the action still returns null.
                new BlobService().Upload(filename, contentBytes);
                // The blob is named by filename alone, without folderName, so equal names in
                // different folders share one blob name.
                return path;
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while saving the file" + ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Saves the multiple media objects.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        [AllowAnonymous]
        [System.Web.Mvc.HttpPost]
        public string SaveMultipleMediaObjects(string folderName, int emailId)
        {
            try
            {
                LoggingManager.Info("Entered into SaveMultipleMediaObjects API Method");
                var filesName = "";
                if (System.Web.HttpContext.Current.Request.Files.Count > 0)
                {
                    for (int i = 0; i < System.Web.HttpContext.Current.Request.Files.Count; i++)
                    {
                        var file = System.Web.HttpContext.Current.Request.Files[i];
                        // Path.GetFileName drops any directory part sent by the client. An emailId
                        // of 0 means no prefix; otherwise emailId 42 and "a.pdf" give "42_a.pdf".
                        var fileName = ((emailId == 0) ? "" : emailId + "_") + Path.GetFileName(file.FileName);
                        var inputStream = System.Web.HttpContext.Current.Request.Files[i].InputStream;
                        var fileLength = inputStream.Length;
                        var br = new BinaryReader(inputStream);
                        var contentBytes = br.ReadBytes((Int32)fileLength);
                        var path = "~/velbeVoImages/" + folderName + "/" + fileName;
                        System.IO.File.WriteAllBytes(MapImagePath(path), contentBytes);
                        new BlobService().Upload(fileName, contentBytes);
                        // Builds a comma-joined list of saved names, e.g. "42_a.pdf,42_b.png". The
                        // result is "" when the request has no files.
                        filesName += (i > 0) ? "," + fileName : fileName;
                        LoggingManager.Info("Saved file " + fileName);
                    }
                }

                LoggingManager.Debug("Files Count " + System.Web.HttpContext.Current.Request.Files.Count + " file names " + filesName);
                return filesName;
                
            }
            catch (Exception ex)
            {
                // A failure partway through returns null even though the earlier files are already
                // on disk and in blob storage.
                LoggingManager.Error("Error occured while saving the file" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Maps an app-relative path under "~/velbeVoImages/" to a physical path. It throws
        /// InvalidOperationException for a blocked extension or for any path that resolves outside
        /// that folder.
        /// </summary>
        private static string MapImagePath(string path)
        {
            var server = System.Web.HttpContext.Current.Server;
            var basePath = Path.GetFullPath(server.MapPath("~/velbeVoImages/"))
                               .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(server.MapPath(path));
            // The extension is taken from the resolved path and compared without regard to case
            // through the set's comparer. A rejected name throws before any bytes are written, and
            // both upload actions turn the exception into a null result.
            if (BlockedExtensions.Contains(Path.GetExtension(fullPath)))
            {
                throw new InvalidOperationException("File type is not allowed.");
            }
            // The base path is normalised to end in exactly one separator, so this prefix test
            // compares whole folder names; without it a sibling folder such as "velbeVoImagesOld"
            // would also pass. GetFullPath has already collapsed any ".." segments coming from
            // folderName or filename, so the test sees the real destination.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("File path is outside the image folder.");
            }

            return fullPath;
        }

        public static string ReplaceMail(string email)
        {
            if (email != null)
            {
                try
                {
                    // With no "@", IndexOf returns -1 and Remove throws. The exception is caught
                    // and logged, and the method falls through to return "", so the caller stores
                    // the prefix alone.
                    var position = email.IndexOf("@");
                    email = email.Remove(0, position);
                    return email;
                }
                catch (Exception ex)
                {
                    LoggingManager.Error(ex.Message);
                }
            }

            return "";
        }
    }
}
