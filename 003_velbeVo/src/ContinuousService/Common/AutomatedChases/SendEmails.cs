/*
 * Records outgoing emails as EmailSend rows in the database, not by talking to a mail server. Each
 * public method builds one row from an enquiry and a resolved LandlordEmail, taking the body and
 * subject from its EmailTemplate, and saves it in its own short-lived context. Both methods put
 * the enquiry code in front of the subject. Exceptions are logged and swallowed, so callers cannot
 * tell whether a row was written.
 */
using velbeVo.Common;
using System;
using velbeVo.Dal.Models;
using velbeVo.ContinuousService.Common.Entities;
using System.Configuration;
using System.Data.Entity.Validation;
using velbeVo.Dal;
namespace velbeVo.ContinuousService.Common.AutomatedChases
{
    public class SendEmails
    {
        /// <summary>
        /// send email to resteam incase there is not response from source/chser
        /// </summary>
        /// <param name="enquiry"></param>
        /// <param name="template"></param>
        /// <param name="isBcc"></param>
        public void SendEmailToResteam(Enquiry enquiry, LandlordEmail template, string toAddress, bool isBcc)
        {
            try
            {
                LoggingManager.Debug("Entered into Send Email To Resteam Method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // The sender comes from the FromAddressForAssigneeEmail app setting, and the
                    // display and actual recipient are the same address. For example, enCode 123
                    // with template subject "Chase" gives the subject "ENQ: #<123># Chase".
                    EmailSend dbEmailSend = new EmailSend
                    {
                        seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        seDisplayTo = toAddress,
                        seTo = toAddress,
                        seSubject = "ENQ: #<" + enquiry.enCode.ToString() + "># " + template.EmailTemplate.etSubject,
                        seBody = template.EmailTemplate.etTemplate,
                        seEnquiryRef = enquiry.enCode,
                        seDateSent = DateTime.Now,

                    };

                    // The BCC is the same configured sender address, so the sender receives a
                    // copy.
                    if (isBcc == true)
                    {
                        dbEmailSend.seBCC = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"];
                    }

                    db.EmailSends.Add(dbEmailSend);
                    // Any save failure, validation errors included, is caught below and only
                    // logged, so the method still returns normally.
                    db.SaveChanges();
                }
            }
            catch (Exception err)
            {
                LoggingManager.Error("Error occured while sending email to resteam: " + err?.ToString());
            }
        }

        /// <summary>
        /// send email to landlord or client
        /// </summary>
        /// <param name="enquiry"></param>
        /// <param name="template"></param>
        /// <param name="toEmailAddress"></param>
        public void SendEmailToLandlordOrClient(Enquiry enquiry, LandlordEmail template, string toEmailAddress)
        {
            try
            {
                LoggingManager.Debug("Entered into Send Email To Landlord Or Client Method");
                using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                {
                    // A null, empty or whitespace-only address writes no row and only logs an
                    // error.
                    if (!string.IsNullOrWhiteSpace(toEmailAddress))
                    {
                        EmailSend dbEmailSend = new EmailSend
                        {
                            seFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                            seDisplayTo = toEmailAddress,
                            seTo = toEmailAddress,
                            seSubject = "ENQ: #<" + enquiry.enCode.ToString() + "># " + template.EmailTemplate.etSubject,
                            seBody = template.EmailTemplate.etTemplate,
                            seEnquiryRef = enquiry.enCode,
                            seDateSent = DateTime.Now,

                        };
                        // Exact, case-sensitive string equality. An address that differs from
                        // enCDEmailAddress only in case or spacing is treated as a landlord, so it
                        // gets no proposal BCC and no subject tag.
                        if (enquiry.enCDEmailAddress == toEmailAddress)
                        {
                            // Replaces no earlier BCC, because this method never sets one before
                            // this point.
                            dbEmailSend.seBCC = ConfigurationManager.AppSettings["ClientProposalBCC"];
                            // The tag is put before the "ENQ:" prefix, so the subject starts
                            // "[velbevo client proposal] ENQ: #<ref>#".
                            dbEmailSend.seSubject = "[velbevo client proposal] " + dbEmailSend.seSubject;

                        }

                        db.EmailSends.Add(dbEmailSend);
                        db.SaveChanges();
                    }
                    else
                    {
                        LoggingManager.Error("To email address is empty or incorrect: " + toEmailAddress);
                    }

                }
            }
            catch (Exception err)
            {
                // Nothing is rethrown, so a failed send shows up only in the log.
                LoggingManager.Error("Error occured while sending email to landlord or client: " + err?.ToString());
            }

        }
    }
}
