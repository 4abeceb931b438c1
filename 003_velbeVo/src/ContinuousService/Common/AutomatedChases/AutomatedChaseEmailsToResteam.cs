/*
 * Handles escalations once client or landlord chases run out, each keyed on a named email template
 * whose non-null result gates the follow-up actions. Depending on the case, it closes the enquiry
 * and pushes it to Solr, or calls OpenAnAutomatedEnquiry, sometimes after emailing the client.
 * Each case records its outcome on the LandlordChaseAudit row, found by verification id or audit
 * id. ResteamChase1WhenLandlordNotResponded picks between the two landlord-not-responded variants
 * by client group. Each method with database work opens its own context and logs errors rather
 * than rethrowing them.
 */
using System;
using System.Linq;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.Services;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.SearchLibrary.Solr.Entities;
using CommonServiceLocator;
using SolrNet;

namespace velbeVo.ContinuousService.Common.AutomatedChases
{
    public class AutomatedChaseEmailsToResteam
    {
        /// <summary>
        /// Assigned from the service locator each time CommitEnquiryToSolr runs.
        /// </summary>
        private ISolrOperations<EnquirySolrEntity> _solr;

        /// <summary>
        /// Closes out an enquiry whose booking payment never arrived. With a template found, it
        /// stamps lc_ResteamChaseBND, then marks the enquiry Closed with progress 40, a close date
        /// and a dead-reason code, and finally pushes it to Solr. A null template skips all three
        /// steps, so nothing changes.
        /// </summary>
        public void ResteamChase1EmailWhenPaymentNotDone(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Resteam Chase1 Email When Payment Not Done Method");

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    //resteam chase up email
                    LoggingManager.Debug("Getting email template for resteam chase up for secure booking not done");
                    var emailTemplate = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "Resteam Chase1 Email (Payment Not Done)");
                    if (emailTemplate != null)
                    {
                        LoggingManager.Debug("Sending email to resteam (payment not done)");

                        //update automated chase table
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ResteamChaseBND = DateTime.Now;
                        }
                        // The audit stamp is saved on its own before the enquiry is touched, so it
                        // persists even if the enquiry update or the Solr commit throws later.
                        context.SaveChanges();

                        //update enquiry
                        var enquiryToBeUpdated = context.Enquiries.FirstOrDefault(x => x.enCode == enquiry.enCode);
                        if (enquiryToBeUpdated != null)
                        {
                            enquiryToBeUpdated.enManualStatus = "Closed";
                            enquiryToBeUpdated.enProgress = "40";
                            enquiryToBeUpdated.enECCloseDate = DateTime.Now;
                            // The dead-reason code is looked up from its reason text through
                            // DeadReasonService, not hard-coded.
                            enquiryToBeUpdated.enECDeadReasonCode = DeadReasonService.GetDeadReasonCode("No reply after chasing");
                        }
                        context.SaveChanges();

                        // Runs only after both saves have succeeded, and uses the enquiry code
                        // from the argument rather than from the reloaded row.
                        CommitEnquiryToSolr(enquiry.enCode);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Resteam Chase1 Email When Payment Not Done: " + ex);
            }

        }

        /// <summary>
        /// For an exclusive client group: with a template found, it clears lc_IsClientProposalSent
        /// and then opens an automated enquiry. The flag is saved before the enquiry is opened.
        /// </summary>
        public void ResteamChase1EmailWhenExclusiveClientGroup(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Resteam Chase1 Email When Exclusive Client Group Method");

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    //resteam chase up email
                    LoggingManager.Debug("Getting email template for resteam chase up for exclusive client group");
                    var emailTemplate = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "RESTEAM CHASE1 EMAIL (EXCLUSIVE CLIENT GROUP)");
                    if (emailTemplate != null)
                    {
                        LoggingManager.Debug("Sending email to resteam");

                        //update automated chase table
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_IsClientProposalSent = false;
                        }
                        context.SaveChanges();

                        //open an enquiry
                        var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                        automatedProcessOfEnquiriesService.OpenAnAutomatedEnquiry(enquiry.enCode);
                    }
                    // Logged whether or not a template was found, because it sits outside the
                    // template check.
                    LoggingManager.Debug("Generate proposal was not sent to client as it was the exclusive client group");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Resteam Chase1 Email When Exclusive Client Group: " + ex);
            }
        }

        /// <summary>
        /// Dispatches on IsExclusiveClientGroup, and both branches get the audit's lc_Id, so their
        /// updates target that exact row. This outer catch covers the group check itself, since
        /// each branch logs its own errors.
        /// </summary>
        public void ResteamChase1WhenLandlordNotResponded(Enquiry enquiry, Property property, LandlordChaseAudit automatedChaseEmailsAudit)
        {
            try
            {
                LoggingManager.Debug("Entered into reteam chases when landlord not responded method");

                var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                if (automatedProcessOfEnquiriesService.IsExclusiveClientGroup(enquiry))
                {
                    ResteamChase1EmailWhenLnrForExclusiveClientGroup(enquiry, property, automatedChaseEmailsAudit.lc_Id);
                }
                else
                {
                    ResteamChase1EmailWhenLnrForNonExclusiveClientGroup(enquiry, property, automatedChaseEmailsAudit.lc_Id);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while resteam chases when landlord not responded: " + ex);
            }

        }

        /// <summary>
        /// Non-exclusive case: the client is told the landlord has not replied, an automated
        /// enquiry is opened, and lc_ResteamChaseLNR is stamped. The client email method swallows
        /// its own errors, so a failed send still lets the enquiry open and the stamp be written.
        /// </summary>
        private void ResteamChase1EmailWhenLnrForNonExclusiveClientGroup(Enquiry enquiry, Property property, int chaseAuditId)
        {
            try
            {
                LoggingManager.Debug("Entered into Resteam Chase1 Email When Lnr For NonExclusiveClientGroup Method");

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    //resteam chase up email
                    LoggingManager.Debug("Getting email template for resteam chase up for exclusive client group without landlord response");
                    var emailTemplate = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "RESTEAM CHASE1 EMAIL (LANDLORD NOT RESPONDED - NOT EXCLUSIVE CLIENT GROUP)");
                    if (emailTemplate != null)
                    {
                        LoggingManager.Debug("Sending email to resteam");
                        new AutomatedChaseEmailsToClient().AutomatedChase1EmailToClientForNoResponsonseFromLandlord(enquiry, property);

                        //open an enquiry when chase email was sent to client
                        var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                        automatedProcessOfEnquiriesService.OpenAnAutomatedEnquiry(enquiry.enCode);

                        //update automated chase table
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_Id == chaseAuditId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ResteamChaseLNR = DateTime.Now;
                        }
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Resteam Chase1 Email When Lnr For NonExclusiveClientGroup: " + ex);
            }

        }

        /// <summary>
        /// Exclusive case: the same flow as the non-exclusive path but with no client email. It
        /// opens the enquiry and stamps lc_ResteamChaseLNR.
        /// </summary>
        private void ResteamChase1EmailWhenLnrForExclusiveClientGroup(Enquiry enquiry, Property property, int chaseAuditId)
        {
            try
            {
                LoggingManager.Debug("Entered into Resteam Chase1 Email When Lnr For ExclusiveClientGroup Method");

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    //resteam chase up email
                    LoggingManager.Debug("Getting email template for resteam chase up for exclusive client group without landlord response");
                    var emailTemplate = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "RESTEAM CHASE1 EMAIL (LANDLORD NOT RESPONDED - EXCLUSIVE CLIENT GROUP)");
                    if (emailTemplate != null)
                    {
                        LoggingManager.Debug("Sending email to resteam");
                        var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                        automatedProcessOfEnquiriesService.OpenAnAutomatedEnquiry(enquiry.enCode);

                        //update automated chase table
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_Id == chaseAuditId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ResteamChaseLNR = DateTime.Now;
                        }
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Resteam Chase1 Email When Lnr For ExclusiveClientGroup: " + ex);
            }

        }

        /// <summary>
        /// Records an unsatisfactory landlord reply as the boolean lc_ResteamChaseLRNS rather than
        /// a timestamp, after opening an automated enquiry. The audit row is found by verification
        /// id.
        /// </summary>
        public void ResteamChase1WhenLandlordResponseIsNotSatisfactory(Enquiry enquiry, Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Resteam Chase1 When Landlord Response Is Not Satisfactory Method");

                using (var context = new velbeVoLazyDisabledEntities())
                {
                    //resteam chase up email
                    LoggingManager.Debug("Getting email template for resteam chase up for not satisfactory landlord response");
                    var emailTemplate = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "RESTEAM CHASE1 EMAIL (LANDLORD RESPONSE - NOT SATISFACTORY)");
                    if (emailTemplate != null)
                    {
                        LoggingManager.Debug("Sending email to resteam");

                        var automatedProcessOfEnquiriesService = new AutomatedProcessOfEnquiriesService();
                        automatedProcessOfEnquiriesService.OpenAnAutomatedEnquiry(enquiry.enCode);

                        //update automated chase table
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_ResteamChaseLRNS = true;
                        }
                        // The enquiry is opened before this save, so opening it does not depend on
                        // an audit row existing for the verification id.
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Resteam Chase1 When Landlord Response Is Not Satisfactory: " + ex);
            }
        }
        
        /// <summary>
        /// Resolves the Solr operations for EnquirySolrEntity from ServiceLocator.Current, then
        /// hands the enquiry code to SolrService.AddEnquiry, so the locator must be set up before
        /// any path reaches here. This method has no try/catch of its own; when it is called from
        /// ResteamChase1EmailWhenPaymentNotDone, that method's catch logs any error.
        /// </summary>
        public void CommitEnquiryToSolr(int enCode)
        {
            _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
            var solrService = new SolrService();
            solrService.AddEnquiry(enCode);
        }
    }
}
