/*
 * Drives the client side of an enquiry's proposal chase cycle from a LandlordChaseAudit row.
 * ClientChases is the entry point: it reads the audit's timestamps and the property's
 * secure-booking flag and decides which step is due. SendGenerateProposalEmailToClient stamps the
 * proposal send date that starts the clock. AutomatedChase1EmailToClient and
 * AutomatedChase2EmailToClient each send a templated email and stamp their own audit column, and
 * that stamp both gates the next step and stops the step repeating. Every send method opens its
 * own database context, looks the audit row up again, and logs failures rather than rethrowing
 * them.
 */
using System;
using System.Linq;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.Services;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.ContinuousService.Common.AutomatedChases
{
    public class AutomatedChaseEmailsToClient
    {
        /// <summary>
        /// Example: a proposal sent at 09:00 makes chase 1 due after 21:00. If chase 1 goes at
        /// 22:00, chase 2 is due after 22:00 two days later, as long as the property is still not
        /// securely booked.
        /// </summary>
        public void ClientChases(Enquiry enquiry, Property property, int verificationId, LandlordChaseAudit chaseAudit)
        {
            // This check runs on every pass until the audit carries a proposal send date.
            if(!chaseAudit.lc_ClientProposalDateSent.HasValue)
            {
                var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                automatedProcessOfEnquiriesService.CheckForExclusiveClientGroup(enquiry, property, verificationId);
            }

            // prSecureBookingStatus is nullable, and both null and false count as not yet booked,
            // so the chases continue until it is explicitly true.
            if (property.prSecureBookingStatus != true)
            {
                // Chase 1 needs a proposal stamped more than 12 hours ago and no chase 1 stamp
                // yet. The stamp written by AutomatedChase1EmailToClient is what stops it
                // repeating.
                if (!chaseAudit.lc_ClientProposalChase1.HasValue && chaseAudit.lc_ClientProposalDateSent.HasValue && chaseAudit.lc_ClientProposalDateSent.Value.AddHours(12) < DateTime.Now)
                {
                    AutomatedChase1EmailToClient(enquiry, property, verificationId);
                }
            }

            if (property.prSecureBookingStatus != true)
            {
                // Chase 2 is timed from the chase 1 stamp rather than the proposal date, and that
                // stamp must be over 48 hours old. A chase 1 stamp written in this same pass is
                // never that old, so the two chases cannot fire together.
                if (!chaseAudit.lc_ClientProposalChase2.HasValue && chaseAudit.lc_ClientProposalChase1.HasValue && chaseAudit.lc_ClientProposalChase1.Value.AddHours(48) < DateTime.Now)
                {
                    AutomatedChase2EmailToClient(enquiry, property, verificationId);
                }
            }

            // Booked case: a proposal exists and the property is securely booked, so the enquiry
            // is opened and lc_IsPaymentDone is set. A null or false payment flag both qualify,
            // and once true is saved this branch stops matching.
            if (chaseAudit.lc_ClientProposalDateSent.HasValue && property.prSecureBookingStatus == true && chaseAudit.lc_IsPaymentDone != true)
            {
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                    automatedProcessOfEnquiriesService.OpenAnAutomatedEnquiry(enquiry.enCode);

                    var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                    if (chaseAuditToBeUpdated != null)
                    {
                        chaseAuditToBeUpdated.lc_IsPaymentDone = true;
                    }
                    // SaveChanges runs even when no audit row matches the verification id. In that
                    // case nothing is written and this branch stays eligible on later passes.
                    context.SaveChanges();
                    LoggingManager.Debug("Booking was already done");
                }
            }            
        }

        /// <summary>
        /// Sends the second client chase and stamps lc_ClientProposalChase2. A null template means
        /// nothing is sent or stamped, so the step stays due and is retried on the next pass.
        /// </summary>
        private void  AutomatedChase2EmailToClient(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase2 Email To Client Method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "AUTOMATED CHASE2 EMAIL TO CLIENT");
                    if (landlordEmail != null)
                    {
                        LoggingManager.Debug("Sending generate proposal chase 2 email to client: "+ enquiry.enCDEmailAddress);
                        new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, enquiry.enCDEmailAddress);

                        LoggingManager.Debug("Verification Id: "+ verificationId);
                        // The row is reloaded by verification id in this method's own context,
                        // because only the id is passed in. The send comes first, so the stamp is
                        // written only after SendEmailToLandlordOrClient returns without throwing.
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits
                                                    .FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ClientProposalChase2 = DateTime.Now;
                        }
                        context.SaveChanges();
                        LoggingManager.Debug("Chase audit record for generate proposal chase2 updated");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Automated Chase2 Email To Client: " + ex);
            }
        }

        /// <summary>
        /// Sends the proposal email and records lc_ClientProposalDateSent and
        /// lc_IsClientProposalSent. That date is the anchor for the 12-hour chase 1 wait in
        /// ClientChases. Unlike the chase methods, SaveChanges runs only when the audit row is
        /// found.
        /// </summary>
        public void SendGenerateProposalEmailToClient(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Send Generate Proposal Email To Client Method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Debug("Client group Exists");
                    var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "GENERATE PROPOSAL");
                    if (landlordEmail != null)
                    {
                        LoggingManager.Debug("Sending generate proposal email to client email: "+ enquiry.enCDEmailAddress);
                        new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, enquiry.enCDEmailAddress);

                        LoggingManager.Debug("Verification Id: "+ verificationId);

                        var chaseAuditToBeUpdated = context.LandlordChaseAudits
                                                    .FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ClientProposalDateSent = DateTime.Now;
                            chaseAuditToBeUpdated.lc_IsClientProposalSent = true;
                            context.SaveChanges();
                        }
                        LoggingManager.Debug("Chase audit record for generate proposal updated");

                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Generate Proposal Email To Client: " + ex);
            }

        }

        /// <summary>
        /// Sends the landlord-not-responsive email to the client without touching any audit record,
        /// so guarding against repeats is left to the caller. Errors are logged, not thrown, so a
        /// failure here does not stop the caller's later steps.
        /// </summary>
        public void AutomatedChase1EmailToClientForNoResponsonseFromLandlord(Enquiry enquiry, Property property)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase1 Email To Client For No Responsonse From Landlord Method");
                var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "AUTOMATED CHASE1 EMAIL TO CLIENT (LANDLORD NOT RESPONSIVE)");
                if (landlordEmail != null)
                {
                    LoggingManager.Debug("Sending Automated Chase1 Email To Client For No Responsonse From Landlord: "+ enquiry.enCDEmailAddress);
                    new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, enquiry.enCDEmailAddress);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Automated Chase1 Email To Client For No Responsonse From Landlord : " + ex);
            }
        }

        /// <summary>
        /// Sends the first client chase and stamps lc_ClientProposalChase1. That stamp blocks a
        /// repeat and also starts the 48-hour wait for chase 2.
        /// </summary>
        public void AutomatedChase1EmailToClient(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase1 Email To Client Method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "AUTOMATED CHASE1 EMAIL TO CLIENT");
                    if (landlordEmail != null)
                    {
                        LoggingManager.Debug("Sending generate proposal chase 1 email to client: "+ enquiry.enCDEmailAddress);
                        new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, enquiry.enCDEmailAddress);

                        LoggingManager.Debug("Verification Id: "+ verificationId);
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits
                                                    .FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if(chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ClientProposalChase1 = DateTime.Now;
                        }
                        context.SaveChanges();
                        LoggingManager.Debug("Chase audit record for generate proposal chase1 updated");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Automated Chase1 Email To Client: " + ex);
            }

        }
    }
}
