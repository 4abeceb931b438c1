/*
 * Chases a landlord who has not answered an availability check, in two steps spaced four hours
 * apart. LandlordChases reads the audit's availability send date and chase stamps to pick the step
 * that is due. Each private send method reloads the audit row by its lc_Id, emails the landlord
 * from a template, and stamps lc_Chase1 or lc_Chase2 so the step is not repeated. Failures are
 * logged and swallowed.
 */
using System;
using System.Configuration;
using System.Linq;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Common;
using velbeVo.Dal;
using velbeVo.Dal.Models;

namespace velbeVo.ContinuousService.Common.AutomatedChases
{
    public class AutomatedChaseEmailsToLandlord
    {
        /// <summary>
        /// Example: an availability check sent at 10:00 makes chase 1 due after 14:00. If chase 1
        /// is stamped at 14:05, chase 2 is due after 18:05. A chase 1 stamp written in the current
        /// pass is under four hours old, so both chases never fire together.
        /// </summary>
        public void LandlordChases(Enquiry enquiry, Property property, LandlordChaseAudit automatedChaseEmailsAudit)
        {
            if (!automatedChaseEmailsAudit.lc_Chase1.HasValue 
                && automatedChaseEmailsAudit.lc_CheckAvailabilityDateSent.HasValue 
                && automatedChaseEmailsAudit.lc_CheckAvailabilityDateSent.Value.AddHours(4) < DateTime.Now)
            {
                AutomatedChase1EmailToLandlord(enquiry, property, automatedChaseEmailsAudit.lc_Id);
            }

            if (!automatedChaseEmailsAudit.lc_Chase2.HasValue 
                && automatedChaseEmailsAudit.lc_Chase1.HasValue 
                && automatedChaseEmailsAudit.lc_Chase1.Value.AddHours(4) < DateTime.Now)
            {
                AutomatedChase2EmailToLandlord(enquiry, property, automatedChaseEmailsAudit.lc_Id);
            }
        }

        /// <summary>
        /// A null template sends and stamps nothing, which leaves chase 2 due on the next pass.
        /// </summary>
        private void AutomatedChase2EmailToLandlord(Enquiry enquiry, Property property, int chaseAuditId)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase2 Email To Landlord Method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "AUTOMATED CHASE2 EMAIL TO LANDLORD");
                    if (landlordEmail != null)
                    {
                        //Send email to landlord
                        var landlordEmailId = string.IsNullOrWhiteSpace(landlordEmail.EmailAddress) ? ConfigurationManager.AppSettings["landlordEmail"] : landlordEmail.EmailAddress;
                        LoggingManager.Debug("Sending second chase email to landlord");
                        // The recipient is the template's EmailAddress, or the landlordEmail app
                        // setting when that address is null, empty or whitespace.
                        new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, landlordEmailId);

                        // The row is found by audit id rather than verification id. SaveChanges
                        // runs even if no row matches; then no stamp is written and the chase
                        // stays due.
                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_Id == chaseAuditId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_Chase2 = DateTime.Now;
                        }
                        context.SaveChanges();
                        LoggingManager.Debug("Updated second chase date time in audit record");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Automated Chase2 Email To Landlord: " + ex);
            }

        }

        /// <summary>
        /// Same flow as chase 2 but writes lc_Chase1. LandlordChases measures the four-hour wait
        /// for chase 2 from that stamp.
        /// </summary>
        private void AutomatedChase1EmailToLandlord(Enquiry enquiry, Property property, int chaseAuditId)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase1 Email To Landlord Method");
                using (var context = new velbeVoLazyDisabledEntities())
                {
                    var landlordEmail = new ResolveTemplates().GetTemplateBasedOnSource(enquiry, property, "AUTOMATED CHASE1 EMAIL TO LANDLORD");
                    if (landlordEmail != null)
                    {
                        //Send email to landlord
                        var landlordEmailId = string.IsNullOrWhiteSpace(landlordEmail.EmailAddress) ? ConfigurationManager.AppSettings["landlordEmail"] : landlordEmail.EmailAddress;
                        LoggingManager.Debug("Sending first chase email to landlord");
                        // Uses the same template-address-or-app-setting fallback for the recipient
                        // as chase 2.
                        new SendEmails().SendEmailToLandlordOrClient(enquiry, landlordEmail, landlordEmailId);

                        var chaseAuditToBeUpdated = context.LandlordChaseAudits.FirstOrDefault(x => x.lc_Id == chaseAuditId);
                        if (chaseAuditToBeUpdated != null)
                        {
                            chaseAuditToBeUpdated.lc_Chase1 = DateTime.Now;
                        }
                        context.SaveChanges();
                        LoggingManager.Debug("Updated first chase date time in audit record");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending Automated Chase1 Email To Landlord: " + ex);
            }

        }
    }

}
