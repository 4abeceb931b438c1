/*
 * Carries out a script step that adds outgoing mail rows to the EmailSends table for the enquiry
 * being processed, and holds static helpers that other code can call to add alert rows the same
 * way. Execute resolves the node's XML attributes against the script context and checks that the
 * program query is running and not paused. It then builds a template through TemplateService and
 * hands it to SendEmail, and separately stores the blacklist listing when the template type asks
 * for it. SendEmail picks the sender and checks the recipient against the blacklist, then either
 * stores the mail with audit records or stores an alert row for manual handling. Errors are caught
 * and logged inside each sending method rather than rethrown; only Execute and SendEmail also pass
 * them to the audit callback.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Validation;
using System.Linq;
using System.Xml;

using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.WindowsService.Services;

using log4net;


namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineSendMail : ScriptEngineCondition
    {
        /// <summary>
        /// These hold the raw attribute text, or null when an attribute is absent; Execute passes
        /// each through ResolutionService before use rather than using them as written.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string TemplateType { get; set; }
        public string TemplateLanguage { get; set; }
        public string TemplateName { get; set; }
        public string TemplateSource { get; set; }

        /// <summary>
        /// The node and audit callback go to the base constructor first. The null-conditional on
        /// Attributes also covers nodes that have no attribute collection, leaving every property
        /// null.
        /// </summary>
        public ScriptEngineSendMail(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["From"] != null)
                From = xmlNode.Attributes["From"].Value;

            if (xmlNode.Attributes?["To"] != null)
                To = xmlNode.Attributes["To"].Value;

            if (xmlNode.Attributes?["Cc"] != null)
                Cc = xmlNode.Attributes["Cc"].Value;

            if (xmlNode.Attributes?["Bcc"] != null)
                Bcc = xmlNode.Attributes["Bcc"].Value;

            if (xmlNode.Attributes?["TemplateType"] != null)
                TemplateType = xmlNode.Attributes["TemplateType"].Value;

            if (xmlNode.Attributes?["TemplateLanguage"] != null)
                TemplateLanguage = xmlNode.Attributes["TemplateLanguage"].Value;

            if (xmlNode.Attributes?["TemplateName"] != null)
                TemplateName = xmlNode.Attributes["TemplateName"].Value;

            if (xmlNode.Attributes?["TemplateSource"] != null)
                TemplateSource = xmlNode.Attributes["TemplateSource"].Value;
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("Started Executing send email in scripts");

            try
            {
                // A new ResolutionService is built for each field, all over the same
                // scriptContext. All eight are resolved before the running check, so a resolution
                // error is caught and audited below even for a program that is not running.
                string resolvedFrom = new ResolutionService(scriptContext).Resolve(From);
                string resolvedTo = new ResolutionService(scriptContext).Resolve(To);
                string resolvedCc = new ResolutionService(scriptContext).Resolve(Cc);
                string resolvedBcc = new ResolutionService(scriptContext).Resolve(Bcc);
                string resolvedTemplateType = new ResolutionService(scriptContext).Resolve(TemplateType);
                string resolvedTemplateName = new ResolutionService(scriptContext).Resolve(TemplateName);
                string resolvedTemplateLanguage = new ResolutionService(scriptContext).Resolve(TemplateLanguage);
                string resolvedTemplateSource = new ResolutionService(scriptContext).Resolve(TemplateSource);

                // A fresh entity context looks up the program query; when no row matches the
                // program id, Execute does nothing further and logs nothing.
                var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                if (programQuery != null)
                {
                    // Both flags are nullable: running must be exactly true, while a paused value
                    // of null or false counts as not paused. For example, pqIsRunning true with
                    // pqIsPaused null proceeds, but pqIsRunning null goes to the else branch.
                    if (programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                    {
                        // A non-null FilteredEnquiries gates the mail, but the mail is built for
                        // CurrentEnquiry; SendEmail skips quietly if CurrentEnquiry or the
                        // resolved template is null.
                        if (scriptContext.FilteredEnquiries != null)
                        {
                            log.Info("templateType is: " + resolvedTemplateType);
                            var template = new TemplateService().Resolve(resolvedTemplateType, resolvedTemplateLanguage, resolvedTemplateName, resolvedTemplateSource, scriptContext.CurrentEnquiry, scriptContext.Property, scriptContext);
                            SendEmail(resolvedFrom, resolvedTo, template, scriptContext.CurrentEnquiry, SaveAuditRecord, scriptContext.ProgramId, resolvedCc, resolvedBcc);
                        }

                        // This check is independent of the branch above and compares
                        // case-sensitively. With a type of exactly "Blacklist emails" and filtered
                        // enquiries present, both SendEmail and SendBlackListEmail run.
                        if (resolvedTemplateType == "Blacklist emails")
                        {
                            SendBlackListEmail(resolvedTo, SaveAuditRecord, scriptContext.ProgramId);
                        }

                        log.Debug("Finished Send Email Method");
                    }
                    else
                    {
                        log.Info("Exiting from ScriptEngineSendMail as query with id: " + programQuery.pqProgramId + " is not in running state");
                    }
                }

            }
            catch (Exception ex)
            {
                // The full exception with its stack trace goes to the log, while the audit record
                // carries only the message.
                log.Error("Error occurred while sending email and the exception is " + ex);
                var message = "Error occurred while sending email the exception is " + ex.Message;
                SaveAuditRecord(message, scriptContext.ProgramId);
            }
        }

        /// <summary>
        /// Stores at most one EmailSend row per call, chosen by the checks below. It reports
        /// through saveAuditRecord only on success, on a blacklisted recipient, or on an exception;
        /// the null, blank, invalid-address and empty-body paths write no audit record.
        /// </summary>
        public static void SendEmail(string fromEmailAddress, string toAddress, EmailTemplate template, Enquiry currentEnquiry, Action<string, int> saveAuditRecord, int programId, string ccAddress, string bccAdderess)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Debug("Entered into script engine Send Email Method");

                // One context, disposed when this block ends, serves the blacklist lookup and
                // every row added in this method.
                using (velbeVoEntities context = new velbeVoLazyDisabledEntities())
                {
                    if (currentEnquiry != null && template != null)
                    {
                        log.Debug("toAddress : " + toAddress);
                        if (!string.IsNullOrWhiteSpace(toAddress))
                        {
                            // Only the presence of an '@' is checked, so any text containing one,
                            // such as "x@", goes on to the blacklist check.
                            if (toAddress.Contains('@'))
                            {
                                log.Debug("Entered into EmailSend");
                                log.Info("checking whether to address is in the list of blacked emails");
                                bool isBlackedEmail = context.EmailsBlackLists.Where(x => x.blStatus == "L").Select(x => x.blEmail).ToList().Contains(toAddress, StringComparer.OrdinalIgnoreCase);
                                log.Info("isBlackedEmail: " + isBlackedEmail);
                                log.Info("Template type is: " + template.etTemplateType);

                                if (!isBlackedEmail)
                                {
                                    log.Info("toAddress is not a blacked email");
                                    var emailSubject = template.etSubject;
                                    log.Info("Subject in scriptengine emailsend is: " + emailSubject);

                                        // An explicit from address wins. Otherwise a "Guest
                                        // Services" template, in any case, uses the no-reply
                                        // address, and anything else uses the default sender and
                                        // gets the enquiry tag in the subject. For example, enCode
                                        // 1234 and subject "Welcome" give "ENQ: #<1234># Welcome".
                                        string fromAddress;

                                     if (!string.IsNullOrEmpty(fromEmailAddress))
                                     {
                                        log.Info("FROM Address email from script is: " + fromEmailAddress + " for enquiry " + currentEnquiry.enCode);
                                        fromAddress = fromEmailAddress;

                                    }
                                    else if (string.Equals(template.etTemplateType, "Guest Services", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        fromAddress = AppSettings.StrNoReplyEmail;
                                        log.Info("fromAddress value is: " + fromAddress);

                                    }
                                    else
                                    {
                                        fromAddress = AppSettings.StrDefaultFromEmailAddress;
                                        emailSubject = "ENQ: #<" + currentEnquiry.enCode + "># " + emailSubject;
                                        log.Info("fromAddress value is: " + fromAddress + " with subject " + emailSubject);

                                    }

                                    // An empty template body is not sent to the recipient. The row
                                    // goes to the FivewinNotificationMail address with BCC from
                                    // ClientGroupsMailBcc and no Cc, and no audit record is
                                    // written for it.
                                    if (string.IsNullOrEmpty(template.etTemplate))
                                    {
                                        var emailSend = new EmailSend
                                        {
                                            seSubject = emailSubject,
                                            seBody = "Message body was too short please process manually. velbeVo enquiry reference - " + currentEnquiry.enCode + "\n" + template.etTemplate,
                                            seEnquiryRef = currentEnquiry.enCode,
                                            seDateSent = DateTime.Now,
                                            seFrom = fromAddress,
                                            seDisplayTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                                            seTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                                            seBCC = ConfigurationManager.AppSettings["ClientGroupsMailBcc"]
                                        };
                                        context.EmailSends.Add(emailSend);
                                        context.SaveChanges();
                                    }
                                    else
                                    {
                                        // The resolved recipients go on the row as given. The
                                        // audit calls below come after the save, so they are made
                                        // only once SaveChanges returns without error.
                                        var emailSend = new EmailSend
                                        {
                                            seSubject = emailSubject,
                                            seBody = template.etTemplate,
                                            seEnquiryRef = currentEnquiry.enCode,
                                            seDateSent = DateTime.Now,
                                            seFrom = fromAddress,
                                            seDisplayTo = toAddress,
                                            seTo = toAddress,
                                            seCC = ccAddress,
                                            seBCC = bccAdderess
                                        };
                                        log.Info("Email Send From - " + emailSend.seFrom + ", Sent To - " + emailSend.seTo + ", Enquiry reference = " + currentEnquiry.enCode);

                                        context.EmailSends.Add(emailSend);
                                        context.SaveChanges();

                                        log.Debug("Email was sent successfully to " + toAddress);
                                        var message = "Email was sent successfully to " + toAddress + " for the enquiry ref: " + currentEnquiry.enCode;
                                        saveAuditRecord(message, programId);

                                        // Cc and Bcc each get their own audit line only when
                                        // non-blank, so one successful call writes one to three
                                        // audit records.
                                        if (!string.IsNullOrWhiteSpace(ccAddress))
                                        {
                                            log.Debug("CC Email was sent successfully to " + ccAddress);
                                            var ccMessage = "Cc Email was sent successfully to " + ccAddress + " for the enquiry ref: " + currentEnquiry.enCode;
                                            saveAuditRecord(ccMessage, programId);
                                        }

                                        if (!string.IsNullOrWhiteSpace(bccAdderess))
                                        {
                                            log.Debug("Email Bcc was sent successfully to " + bccAdderess);
                                            var bccMessage = "Bcc Email was sent successfully to " + bccAdderess + " for the enquiry ref: " + currentEnquiry.enCode;
                                            saveAuditRecord(bccMessage, programId);
                                        }
                                    }
                                }
                                else
                                {
                                    // A blacklisted recipient gets no row of its own. Instead the
                                    // case is audited, an alert row goes to the ScriptToAddress
                                    // setting, and the enquiry's automated flag is cleared.
                                    log.Info("email " + toAddress + "is in blacked emails list");
                                    var emailMessage = "Email  " + toAddress + " is in blacked emails list. So mail hasn't send and opening the enqref: " + currentEnquiry.enCode;
                                    saveAuditRecord(emailMessage, programId);
                                    var alertEmail = new EmailSend
                                    {
                                        seFrom = AppSettings.StrDefaultFromEmailAddress,
                                        seTo = ConfigurationManager.AppSettings["ScriptToAddress"],
                                        seDisplayTo = ConfigurationManager.AppSettings["ScriptToAddress"],
                                        seBCC = ConfigurationManager.AppSettings["ScriptBCCMail"],
                                        seSubject = "Enq: #<" + currentEnquiry.enCode + ">#",
                                        seBody = "Please process the enquiry ref: #" + currentEnquiry.enCode + " manually as the email address " + toAddress + " is blacklisted"
                                    };
                                    context.EmailSends.Add(alertEmail);

                                    // The flag is changed on the enquiry object passed in; the
                                    // SaveChanges that follows is called on this method's own
                                    // context.
                                    currentEnquiry.enEDIsAutomatedEnquiry = false;
                                    context.SaveChanges();
                                }
                            }
                            else
                            {
                                // When the address has no '@', the mail is still kept for manual
                                // handling: an alert row to the notification address carries the
                                // bad address followed by the full template body.
                                log.Info("ToAddress is invalid" + toAddress);
                                var alertEmail = new EmailSend
                                {
                                    seFrom = AppSettings.StrDefaultFromEmailAddress,
                                    seTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                                    seDisplayTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                                    seBCC = ConfigurationManager.AppSettings["ClientGroupsMailBcc"],
                                    seSubject = template.etSubject,
                                    seBody = "Unable to send mail to - " + toAddress + ". Please process the mail manually \n"
                                             + template.etTemplate
                                };
                                context.EmailSends.Add(alertEmail);
                                context.SaveChanges();

                            }
                        }
                        else
                        {
                            // A blank To only logs; it produces no row and no audit record.
                            log.Info("toAddress field is empty in scripts SendEmail method for enquiry ref: " + currentEnquiry.enCode);
                        }
                    }
                    else
                    {
                        log.Info("enquiry or template is null");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one in SaveChanges, is logged with the full exception and
                // audited with its message; nothing is rethrown to Execute.
                log.Error("Error occurred while sending email to : " + toAddress + "and the exception is " + ex);

                var message = "Error occurred while sending email to : " + toAddress + " and the exception is " + ex.Message;
                saveAuditRecord(message, programId);
            }
        }


        /// <summary>
        /// Execute has already checked the running state, so this method only confirms that the
        /// program query row exists. It then stores one row addressed to toAddress whose body is
        /// the full blacklist listing, and audits only on success.
        /// </summary>
        private static void SendBlackListEmail(string toAddress, Action<string, int> saveAuditRecord, int programId)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into SendBlackList");

            try
            {
                using (velbeVoEntities context = new velbeVoLazyDisabledEntities())
                {

                    var programQuery = context.ProgramQueries.FirstOrDefault(x => x.pqProgramId == programId);
                    if (programQuery != null)
                    {
                        log.Debug("toAddress : " + toAddress);
                        if (!string.IsNullOrWhiteSpace(toAddress))
                        {
                            log.Debug("Entered into EmailSend in SendBlackList method");
                            var emailSubject = "Blacklist emails";
                            // GetBlacklistedEmails opens its own context, separate from the one
                            // used here.
                            var blackListEmails = GetBlacklistedEmails();
                            var emailSend = new EmailSend
                            {
                                seSubject = emailSubject,
                                seBody = blackListEmails,
                                seDateSent = DateTime.Now,
                                seFrom = AppSettings.StrDefaultFromEmailAddress,
                                seDisplayTo = toAddress,
                                seTo = toAddress
                            };
                            log.Info("Email Send From - " + emailSend.seFrom + ", Sent To - " + emailSend.seTo);

                            context.EmailSends.Add(emailSend);
                            context.SaveChanges();

                            log.Debug("Email was sent successfully to " + toAddress);

                            var message = "List of Blacklist emails was sent successfully to " + toAddress;
                            saveAuditRecord(message, programId);

                        }
                        else
                        {
                            log.Info("toAddress field is empty in scripts SendBlackList method");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged only; unlike SendEmail, this method writes no audit
                // record.
                log.Error("Error occured in SendBlackList with exception: " + ex);
            }
        }

        public static string GetBlacklistedEmails()
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into GetBlacklistedEmails");
            using (velbeVoEntities context = new velbeVoEntities())
            {
                string emailsBody = "Here's the list of mails that are added to blacklist<br/><br/>";
                int count = 1;
                List<EmailsBlackList> emailBlackList = context.EmailsBlackLists.ToList();
                log.Info("Blacklisted emails count: " + emailBlackList.Count);

                foreach (var email in emailBlackList)
                {
                    emailsBody += count + ". " + email.blEmail + " with status " + email.blStatus + "<br/>";
                    count++;
                }
                return emailsBody;
            }
        }

        /// <summary>
        /// Stores an alert row saying the enquiry's enECFiveStarRef value is invalid, and stamps
        /// enFivewinReminder on CurrentEnquiry with the local time. scriptContext.VelbeVoEntities
        /// is saved before the local context that holds the alert row. A null CurrentEnquiry does
        /// nothing, and errors are only logged.
        /// </summary>
        public static void SendFivewinNotificationMail(ScriptContext scriptContext)
        {
            var log = LogManager.GetLogger("ScriptsLog");

            try
            {
                var context = new velbeVoEntities();
                if (scriptContext.CurrentEnquiry != null)
                {
                    log.Info("entered into SendFivewinNotificationMail for enquiry: " + scriptContext.CurrentEnquiry.enCode);
                    var emailSend = new EmailSend
                    {
                        seSubject = "Fivewin Notification mail",
                        seBody = "Invalid Fivestar Ref - " + scriptContext.CurrentEnquiry.enECFiveStarRef + " for velbeVo Enquiry #" + scriptContext.CurrentEnquiry.enCode + ". Please update enquiry with valid Fivestar reference value.",
                        seDateSent = DateTime.Now,
                        seFrom = AppSettings.StrDefaultFromEmailAddress,
                        seDisplayTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                        seTo = ConfigurationManager.AppSettings["FivewinNotificationMail"],
                        seBCC = ConfigurationManager.AppSettings["ClientGroupsMailBcc"],
                        seEnquiryRef = scriptContext.CurrentEnquiry.enCode,

                    };
                    context.EmailSends.Add(emailSend);

                    scriptContext.CurrentEnquiry.enFivewinReminder = DateTime.Now;

                    scriptContext.VelbeVoEntities.SaveChanges();
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occurred in SendFivewinNotificationMail with exception: " + ex);
            }
        }

        /// <summary>
        /// Stores one alert row addressed to the ClientGroupsMailBcc setting. A null propertyId
        /// adds nothing after "property id ", because concatenating a null int? yields an empty
        /// string. Errors are only logged.
        /// </summary>
        public static void SendApiNotificationMail(int? propertyId)
        {
            var log = LogManager.GetLogger("ScriptsLog");

            try
            {
                var context = new velbeVoEntities();
                var emailSend = new EmailSend
                {
                    seSubject = "API Notification mail",
                    seBody = "Unable to get details with property id " + propertyId,
                    seDateSent = DateTime.Now,
                    seFrom = AppSettings.StrDefaultFromEmailAddress,
                    seDisplayTo = ConfigurationManager.AppSettings["ClientGroupsMailBcc"],
                    seTo = ConfigurationManager.AppSettings["ClientGroupsMailBcc"],

                };
                context.EmailSends.Add(emailSend);
                context.SaveChanges();

            }
            catch (Exception ex)
            {
                log.Error("Error occurred in SendFivewinNotificationMail with exception: " + ex);
            }
        }

    }
}
