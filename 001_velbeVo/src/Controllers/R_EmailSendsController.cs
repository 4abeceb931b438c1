using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Models;
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;

namespace velbeVo.Controllers
{
    /// <summary>
    /// Every action in this controller requires an authenticated caller.
    /// </summary>
    [Authorize]
    public class R_EmailSendsController : ApiController
    {
        /// <summary>
        /// The context made here is disposed before the constructor returns, so this setting
        /// affects no other action. Each action opens and disposes its own context.
        /// </summary>
        public R_EmailSendsController()
        {
            using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                velbeVoEntities.Configuration.LazyLoadingEnabled = false;
            }
        }

        // GET: api/R_EmailSends
        public List<EmailSend> GetEmailSends()
        {
            try
            {
                LoggingManager.Info("Get EmailSends List");
                // Returns every row, with no filter or limit. A failure is logged and turned into
                // a 500.
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    return velbeVoEntities.EmailSends.ToList();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
            return null;
        }

        // GET: api/R_EmailSends/5
        [ResponseType(typeof(EmailSend))]
        public IHttpActionResult GetEmailSend(int id)
        {
            try
            {
                LoggingManager.Info("Get EmailSend of id: " + id);
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    EmailSend emailSend = velbeVoEntities.EmailSends.Find(id);
                    if (emailSend == null)
                    {
                        return NotFound();
                    }
                    return Ok(emailSend);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        // PUT: api/R_EmailSends/5
        [ResponseType(typeof(void))]
        public IHttpActionResult PutEmailSend(int id, EmailSend emailSend)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The route id must match the body's ID. A mismatch returns 400 before the database is
            // touched.
            if (id != emailSend.ID)
            {
                return BadRequest();
            }
            try
            {
                LoggingManager.Info("Save EmailSend of id: " + id);
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    // Marking the whole entity Modified writes every mapped column. Fields the
                    // caller leaves out are stored as their default values.
                    velbeVoEntities.Entry(emailSend).State = EntityState.Modified;
                    velbeVoEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any save failure for a row that no longer exists is reported as 404, not 500.
                if (!EmailSendExists(id))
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

        // POST: api/R_EmailSends
        [ResponseType(typeof(EmailSend))]
        public async Task<IHttpActionResult> PostEmailSend(EmailViewModel emailViewModel, string userCode, string priority, bool isLinkSent, string templateType)
        {
            // Stays empty when templateType matches none of the four values below. The tracking
            // record then has an empty description.
            var status = "";
            var emailSend = emailViewModel.emailRecord;
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            try
            {
                LoggingManager.Info($"Entered into Post EmailSend for enquiry {emailSend.seEnquiryRef} with userCode {userCode}");
                LoggingManager.Info($"TemplateType: {templateType} with subject {emailSend.seSubject} at {DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss")}");
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    try
                    {

                        // Only tags with status "L" are substituted.
                        var tags = velbeVoEntities.GenericTemplatetags.Where(x => x.gtStatus == "L").ToList();
                        // Finds tokens such as "##Name##", including the empty "####". A token
                        // with no matching tag stays in the body. Replace rewrites every
                        // occurrence, so a repeated token is harmless. A null body throws here,
                        // and the request ends as a 500.
                        var listHtmlTag = (from Match m in Regex.Matches(emailSend.seBody, "##\\w*##")
                                           select m.Value).ToList();
                        foreach (var tag in listHtmlTag)
                        {
                            var result = tags.FirstOrDefault(x => x.gtTagName == tag);
                            if (result != null)
                            {
                                emailSend.seBody = emailSend.seBody.Replace(tag, result.gtHtml);
                            }
                        }

                        // The template type comparisons below are exact and case-sensitive.
                        if (templateType == "Check Availability")
                        {
                            LoggingManager.Info($"Template type in PostEmailSend method is: {templateType}");
                            status = userCode + " sent check availability email to landlord";
                        }

                        if (templateType == "Generate Proposal")
                        {
                            LoggingManager.Info($"Template type in PostEmailSend method is: {templateType}");
                            // A proposal always replaces any BCC the caller sent with the
                            // configured value.
                            emailSend.seBCC = ConfigurationManager.AppSettings["ClientProposalBCC"];
                            emailSend.seSubject = $"[velbevo client proposal] {emailSend.seSubject}";
                            status = userCode + " sent generate proposal email to client";
                        }

                        if (templateType == "Emails Tab")
                        {
                            LoggingManager.Info($"Template type in PostEmailSend method is: {templateType}");
                            status = userCode + " sent email from emails tab";
                        }

                        if (templateType == "Book Now")
                        {
                            LoggingManager.Info($"Template type in PostEmailSend method is: {templateType}");
                            status = userCode + " sent link to client";
                        }

                        if (!String.IsNullOrEmpty(emailSend.seTo))
                        {
                            LoggingManager.Info($"EmailSend To value is: {emailSend.seTo}");
                            // Turns ";" separators into ",", e.g. "a;b" becomes "a,b".
                            emailSend.seTo = emailSend.seTo.Replace(";", ",");
                        }

                        if (!String.IsNullOrEmpty(emailSend.seCC))
                        {
                            LoggingManager.Info($"EmailSend Cc value is: {emailSend.seCC}");
                            emailSend.seCC = emailSend.seCC.Replace(";", ",");
                        }

                        // seAttachments holds a count as text. It is raised by one for the
                        // generated proposal document, e.g. "2" becomes "3", and empty becomes
                        // "1". A missing setting reads as false. A non-numeric count throws before
                        // anything is saved.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["SendTemplateAsAttachment"]) && templateType == "Generate Proposal")
                        {
                            emailSend.seAttachments = (!String.IsNullOrEmpty((emailSend.seAttachments))) ? (Convert.ToInt32(emailSend.seAttachments) + 1).ToString() : "1";
                        }

                        // Saved first so that emailSend.ID is assigned. The attachment rows, the
                        // copy and the generated file below all use it.
                        velbeVoEntities.EmailSends.Add(emailSend);
                        await velbeVoEntities.SaveChangesAsync();

                        if (emailViewModel.parentMailAttachmentBlobPaths != null && emailViewModel.parentMailAttachmentBlobPaths.Any())
                        {
                            // Each blob path is stored as both the full path and the file name.
                            // The rows are saved one at a time.
                            emailViewModel.parentMailAttachmentBlobPaths.ForEach((attachment) =>
                            {
                                velbeVoEntities.EmailSendAttachments.Add(new EmailSendAttachment()
                                {
                                    seID = emailSend.ID,
                                    seAttachmentsFullPath = attachment,
                                    seAttachmentsFileName = attachment
                                });
                                velbeVoEntities.SaveChanges();
                            });
                        }

                        //If Check Availability email then send a copy to the supply chain mailbox
                        if (priority == "M" && templateType == "Check Availability")
                        {
                            // ToObject gives a separate object with the same values as the email.
                            // ID is reset to 0 so the store assigns a new key on insert.
                            var supplyChainCopy = (EmailSend)velbeVoEntities.Entry(emailSend).CurrentValues.ToObject();
                            supplyChainCopy.ID = 0;
                            supplyChainCopy.seTo = "supplychain@company.example";
                            supplyChainCopy.seDisplayTo = "supplychain@company.example";
                            velbeVoEntities.EmailSends.Add(supplyChainCopy);
                            await velbeVoEntities.SaveChangesAsync();
                        }

                        // With no matching enquiry, the progress update and the reindex are
                        // skipped. The tracking record is still written.
                        var enquiry = velbeVoEntities.Enquiries.FirstOrDefault(x => x.enCode == emailSend.seEnquiryRef);
                        if (enquiry != null)
                        {
                            // These enquiry changes are committed together with the tracking
                            // record at the next save.
                            enquiry.enProgress = "30";
                            enquiry.enEDDateLastActioned = DateTime.Now;
                            // The next action is due two hours from now, in server local time.
                            enquiry.enEDDateNextAction = DateTime.Now.AddHours(2);
                            if (isLinkSent)
                            {
                                enquiry.enManualStatus = "Link Sent";
                            }

                            if (templateType == "Generate Proposal")
                            {
                                if (enquiry.enEDIsAutomatedEnquiry == true)
                                {
                                    enquiry.enEDIsAutomatedEnquiry = false;
                                }
                            }
                        }

                        // The date and the time are stored separately. The time is an "HH:mm"
                        // string, e.g. "14:05".
                        TrackingRecord trackingRecord = new TrackingRecord
                        {
                            trenCode = emailSend.seEnquiryRef,
                            trDateStamp = DateTime.Today,
                            trTimeStamp = DateTime.Now.ToString("HH:mm"),
                            trUserCode = userCode,
                            trEmailID = emailSend.seDisplayTo,
                            trDescription = status,
                            trStatus = "L"
                        };

                        velbeVoEntities.TrackingRecords.Add(trackingRecord);
                        await velbeVoEntities.SaveChangesAsync();

                        // This runs after the email and tracking records are committed. A failure
                        // here returns 500 with those records already saved.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["SendTemplateAsAttachment"]) && templateType == "Generate Proposal")
                        {
                            using (var stream = new MemoryStream())
                            {
                                var body = emailSend.seBody;
                                using (var document = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                                {
                                    var mainPart = document.MainDocumentPart;

                                    // A newly created package has no main part. An empty body is
                                    // added so the converter has somewhere to append content.
                                    if (mainPart == null)
                                    {
                                        mainPart = document.AddMainDocumentPart();
                                        new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body()).Save(mainPart);
                                    }

                                    var converter = new NotesFor.HtmlToOpenXml.HtmlConverter(mainPart);

                                    body = body.Replace("E6E9F2", "FFFFFF"); //color code 'E6E9F2' is to setup html Div background color to White
                                    body = body.Replace("222222", "FFFFFF"); //color code '222222' is to setup black color font to White
                                    converter.ParseHtml(body);

                                    mainPart.Document.Save();
                                }

                                // The document is disposed before the stream is read, because the
                                // package parts are only fully written to the stream on dispose.
                                var attachment = new EmailSendAttachment();
                                attachment.seID = emailSend.ID;
                                // The name comes from the email ID, e.g. ID 42 gives
                                // "Attachment_42.docx".
                                SaveFile("Attachment_" + emailSend.ID.ToString(), stream.ToArray(), attachment);
                                velbeVoEntities.EmailSendAttachments.Add(attachment);
                                await velbeVoEntities.SaveChangesAsync();
                            }
                        }

                        //Update enquiry On Solr
                        if (enquiry != null)
                        {
                            // Reindexing runs only after every save, so the index sees the
                            // committed enquiry.
                            new SolrService().AddEnquiry(enquiry.enCode);
                        }

                        return CreatedAtRoute("DefaultApi", new { id = emailSend.ID }, emailSend);
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.Error(ex);
                        return InternalServerError();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return InternalServerError();
            }
            return null;
        }

        /// <summary>
        /// Fills the attachment's path fields, writes the bytes under the site's velbeVoImages
        /// folder and uploads the same name to blob storage. Writing to an existing name replaces
        /// that file.
        /// </summary>
        private void SaveFile(string fileName, byte[] file, EmailSendAttachment attachment)
        {
            string folderPath = "emailattachments";
            // Each character that is invalid in a file name becomes a space. "&" becomes "and",
            // e.g. "a&b" becomes "aandb".
            fileName = Regex.Replace(fileName, "[" + Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]", " ");
            fileName = fileName.Replace("&", "and");

            fileName = fileName + ".docx";

            var relative = "~/velbeVoImages/" + folderPath + "/" + fileName;


            attachment.seAttachmentsRelativePath = relative;
            attachment.seAttachmentsFileName = fileName;
            // The full path holds the bare file name, the same value as the file name.
            attachment.seAttachmentsFullPath = fileName;

            if (System.IO.File.Exists(relative))
            {
                System.IO.File.Delete(relative);
            }
            // Under Mono HostingEnvironment.MapPath needs the request's HttpContext, which is gone after the awaits above.
            System.IO.File.WriteAllBytes(Path.Combine(HttpRuntime.AppDomainAppPath, relative.TrimStart('~', '/')), file);
            new BlobService().Upload(fileName, file);
        }

        // DELETE: api/R_EmailSends/5
        [ResponseType(typeof(EmailSend))]
        public IHttpActionResult DeleteEmailSend(int id)
        {
            try
            {
                LoggingManager.Info("Delete EmailSend of id: " + id);
                using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                {
                    EmailSend emailSend = velbeVoEntities.EmailSends.Find(id);
                    if (emailSend == null)
                    {
                        return NotFound();
                    }

                    velbeVoEntities.EmailSends.Remove(emailSend);
                    velbeVoEntities.SaveChanges();

                    return Ok(emailSend);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// The context disposed here is the one created just above. The base disposal runs whether
        /// or not disposing is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                if (disposing)
                {
                    velbeVoEntities.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        private bool EmailSendExists(int id)
        {
            using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
            {

                // Uses its own context because the action's context is already disposed when this
                // is called.
                return velbeVoEntities.EmailSends.Count(e => e.ID == id) > 0;
            }
        }
    }
}
