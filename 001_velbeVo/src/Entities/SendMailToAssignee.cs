/*
 * Builds a notification for the user assigned to an enquiry and stores it as a new EmailSends row.
 * It finds the enquiry by the tracking record's enquiry code and takes the assignee template for
 * that enquiry's source. When that source has none, it uses a default-source template, then fills
 * the placeholders. A row is written only when the assignee name is non-blank and that user has an
 * email address. Every exception is logged and swallowed.
 */
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using System;
using System.Linq;
using System.Web;

namespace velbeVo.Entities
{
    public class SendMailToAssignee
    {
        public static void SendAnEmailToAssignee(TrackingRecord trackingRecord)
        {
            try
            {
                LoggingManager.Info("Send AnEmail ToAssignee");
                // One context serves all the lookups and the single SaveChanges that commits the
                // new row.
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    EmailSend emailsend = new EmailSend();
                    var enquiry = context.Enquiries.FirstOrDefault(x => x.enCode == trackingRecord.trenCode);
                    string assigneeName = "";
                    string templateText = "";
                    // With no matching enquiry, soCode stays 0 and assigneeName stays empty, so
                    // the template lookup still runs but no email row is written.
                    int? soCode = 0;
                    if (enquiry != null)
                    {
                        assigneeName = enquiry.enEDUserAssigned;
                        soCode = enquiry.enEDSourceCode;
                    }
                    // This lookup needs the type text to match exactly; the fallback below
                    // compares after ToUpper and Trim, and accepts either the DEFAULT source id or
                    // source code 0.
                    var getEmailTemplate = context.EmailTemplates.FirstOrDefault(x => x.etSoCode == soCode && x.etTemplateType == "ASSIGNEE EMAIL");
                    if (getEmailTemplate == null)
                    {
                        var soDefaultCode = SourceService.GetSourceId("DEFAULT");
                        templateText = context.EmailTemplates.FirstOrDefault(x => (x.etSoCode == soDefaultCode || x.etSoCode == 0) && x.etTemplateType.ToUpper().Trim() == "ASSIGNEE EMAIL")?.etTemplate.Replace("##AssignedUser##", assigneeName);
                        // If no default template exists either, templateText stays null, the
                        // placeholders are skipped and the stored body would be null.
                        if (templateText != null)
                        {
                            templateText = templateText.Replace("##Description##", trackingRecord.trDescription);
                            templateText = templateText.Replace("##EnquiryRef##", trackingRecord.trenCode.ToString());
                            // The MMM part follows the current thread culture, so the month
                            // abbreviation depends on that culture.
                            templateText = templateText.Replace("##DateSent##", System.DateTime.Now.ToString("dd-MMM-yyyy"));
                        }
                    }
                    else
                    {
                        templateText = getEmailTemplate.etTemplate.Replace("##AssignedUser##", assigneeName);
                        templateText = templateText.Replace("##Description##", trackingRecord.trDescription);
                        templateText = templateText.Replace("##EnquiryRef##", trackingRecord.trenCode.ToString());
                        templateText = templateText.Replace("##DateSent##", System.DateTime.Now.ToString("dd-MMM-yyyy"));
                    }
                    // The assignee name is matched against usCode to find the recipient's address;
                    // a blank name or a user without an address stores nothing.
                    if (!NullOrWhiteSpace.IsNullOrWhiteSpace(assigneeName))
                    {
                        var assigneeDetails = context.Users.FirstOrDefault(x => x.usCode == assigneeName);
                        string to = assigneeDetails?.usEmailAddress;
                        if (!NullOrWhiteSpace.IsNullOrWhiteSpace(to))
                        {
                            emailsend.seSubject = trackingRecord.trDescription;
                            emailsend.seBody = templateText;
                            emailsend.seEnquiryRef = Convert.ToInt32(trackingRecord.trenCode);
                            emailsend.seDateSent = DateTime.Now;
                            emailsend.seFrom = "velbevo@mail.example";
                            emailsend.seDisplayTo = to;
                            emailsend.seTo = to;
                            context.EmailSends.Add(emailsend);
                            context.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no exception and no sign that nothing
                // was stored.
                LoggingManager.Error(ex);
            }
        }
    }
}
