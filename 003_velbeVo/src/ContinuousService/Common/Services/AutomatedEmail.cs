/*
 * For each enquiry the database reports as needing action, this picks an "ASSIGNEE EMAIL" template
 * whose source matches the enquiry's source and fills its placeholders. It then records an
 * outgoing email for the assigned user or a fixed team address, marks the enquiry as urgent and
 * re-indexes it in Solr. SendAutomatedEmail runs the whole batch on one database context, with
 * each enquiry in its own try block. On failure, the pending tracked changes are detached so the
 * next enquiry's SaveChanges does not persist them. VelbevoSolrSearch separately asks
 * EnquirySolrService to index enquiries.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal.Models;
using velbeVo.SearchLibrary.Solr.Entities;
using velbeVo.SearchLibrary.Solr.Services;
using velbeVo.Dal.Services;
using velbeVo.WindowsService.Services;
using CommonServiceLocator;
using SolrNet;
using System;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;

namespace velbeVo.ContinuousService.Common.Services
{
    public class AutomatedEmail
    {

        /// <summary>
        /// Set from the service locator just before each Solr step in both methods.
        /// </summary>
        private ISolrOperations<EnquirySolrEntity> _solr;

        public void SendAutomatedEmail()
        {
            try
            {
                LoggingManager.Debug("Entered into SendAutomatedEmail Method");

                // One context serves the entire batch, so its change tracker collects every
                // enquiry's edits; the per-enquiry catch below depends on this shared tracker.
                using (var db = new velbeVo.Dal.velbeVoLazyDisabledEntities())
                {
                    // Materialised up front so the loop's later queries and SaveChanges calls on
                    // the same context do not run while this result is still being read.
                    var actionRequiredEnquiries = db.GetActionRequiredEnquiries().ToList();
                    
                    LoggingManager.Debug("Enquiry Details Count is " + actionRequiredEnquiries.Count.ToString());
                    
                    foreach (var enquiry in actionRequiredEnquiries)
                    {
                        try
                        {
                            LoggingManager.Debug("Enquiry Reference " + enquiry.enCode.ToString());
                            var EmailTemplateDescription = "";
                            // Upper-cased so the comparisons with template source names below
                            // ignore case; an empty name skips template matching entirely and
                            // leads to the DEFAULT fallback.
                            var SourceName = SourceService.GetSourceName(enquiry.enEDSourceCode).ToUpper();
                            // Template types are compared after upper-casing and trimming, so
                            // stored values such as " assignee email" still qualify.
                            var EmailTemplateDetails = db.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == "ASSIGNEE EMAIL").ToList();

                            bool breakFlag = false;
                            // Only live templates (status "L") with a source code take part. An
                            // exact source match wins and stops the loop. A partial match is kept
                            // but the loop continues, so a later partial match overwrites it and a
                            // later exact match replaces it.
                            foreach (EmailTemplate etd in EmailTemplateDetails)
                            {
                                if (etd.etSoCode != null && SourceName != "" && etd.etStatus == "L")
                                {
                                    string temp = SourceService.GetSourceName(etd.etSoCode).ToUpper();
                                    // The template's source name is used as a regex pattern, so
                                    // characters such as "." or "+" in it act as regex operators
                                    // rather than literal text.
                                    Regex reg = new Regex(@temp);
                                    Match m = reg.Match(SourceName);

                                    // The roles are swapped here: the enquiry's source name,
                                    // anchored with ^ and $, is the pattern and the template's
                                    // name is the input. Example: template "AB" with enquiry "ABC"
                                    // fails this test ("^ABC$" on "AB") but succeeds at m, because
                                    // "AB" occurs in "ABC".
                                    if (Regex.Match(temp, "^" + SourceName + "$").Success)
                                    {
                                        LoggingManager.Debug("Source exact Match Success");
                                        EmailTemplateDescription = etd.etTemplate;
                                        breakFlag = true;
                                    }
                                    else if (m.Success)
                                    {
                                        LoggingManager.Debug("Source Match Success");
                                        EmailTemplateDescription = etd.etTemplate;
                                    }
                                }
                                if (breakFlag == true)
                                {
                                    break;
                                }
                            }

                            // Stays empty when no user is assigned, and becomes null when the user
                            // code has no matching Users row; either way the email goes to the
                            // team address.
                            string EmailID = "";
                            string user = enquiry.enEDUserAssigned;
                            if (!string.IsNullOrWhiteSpace(user))
                            {
                                EmailID = db.Users.FirstOrDefault(x => x.usCode == user)?.usEmailAddress;
                            }

                            // A matching source template was found. When no user is assigned,
                            // EmailID is still empty, so the salutation resolves to "Res".
                            if (!String.IsNullOrWhiteSpace(EmailTemplateDescription))
                            {
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##Salutation##", !string.IsNullOrWhiteSpace(enquiry.enEDUserAssigned) ? enquiry.enEDUserAssigned : (!string.IsNullOrWhiteSpace(EmailID) ? enquiry.enEDUserAssigned : "Res"));
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryRef##", enquiry.enCode.ToString());
                                // Slashes are removed from the contact name, and a null name
                                // becomes an empty string.
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##LeadPassengerName##", enquiry.enPrimaryContactName?.Replace("/", "") ?? "");
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##CompanyName##", enquiry.enCDCompanyName);
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryCity##", CityService.GetCityName(enquiry.enEDCityCode));
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryCountry##", CountryService.GetCountryName(enquiry.enEDCountryCode));
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##ArrivalDate##", velbeVo.Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDateOfArrival));
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##Nights##", enquiry.enEDNights.HasValue ? enquiry.enEDNights.ToString() : "");
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##TimeOfArrival##", enquiry.enEDTimeOfArrival);
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##TotalPassengers##", enquiry.enEDTotalPassengers);
                                // Builds a link to the enquiry's details tab under the configured
                                // base URL, e.g. enquiry 123 gives base + "/#/Details-Tab/123".
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##VelbevoUrl##", AppSettings.StreTrakUrl + "/#/Details-Tab/" + enquiry.enCode.ToString());
                                // Both date placeholders use the server's local clock and current
                                // culture formats.
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                                EmailTemplateDescription = EmailTemplateDescription.Replace("##TodayShort##", DateTime.Now.ToShortDateString());
                            }
                            else
                            {
                                // No source-specific template applied, so the live template tied
                                // to the source named "DEFAULT" is used. If none exists, the body
                                // stays null and the email below is still created with it.
                                int? soDefaultCode = SourceService.GetSourceId("DEFAULT");
                                EmailTemplateDescription = db.EmailTemplates.FirstOrDefault(x => x.etSoCode == (soDefaultCode) && x.etTemplateType.ToUpper() == "ASSIGNEE EMAIL" && x.etStatus == "L")?.etTemplate;

                                if (!String.IsNullOrWhiteSpace(EmailTemplateDescription))
                                {
                                    // Same substitutions as the branch above; a placeholder added
                                    // or changed in one branch has to be changed in the other too.
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##Salutation##", !string.IsNullOrWhiteSpace(enquiry.enEDUserAssigned) ? enquiry.enEDUserAssigned : (!string.IsNullOrWhiteSpace(EmailID) ? enquiry.enEDUserAssigned : "Res"));
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryRef##", enquiry.enCode.ToString());
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##LeadPassengerName##", enquiry.enPrimaryContactName?.Replace("/", "") ?? "");
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##CompanyName##", enquiry.enCDCompanyName);
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryCity##", CityService.GetCityName(enquiry.enEDCityCode));
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##EnquiryCountry##", CountryService.GetCountryName(enquiry.enEDCountryCode));
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##ArrivalDate##", velbeVo.Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDateOfArrival));
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##Nights##", enquiry.enEDNights.HasValue ? enquiry.enEDNights.ToString() : "");
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##TimeOfArrival##", enquiry.enEDTimeOfArrival);
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##TotalPassengers##", enquiry.enEDTotalPassengers);
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##VelbevoUrl##", AppSettings.StreTrakUrl + "/#/Details-Tab/" + enquiry.enCode.ToString());
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##TodayLong##", DateTime.Now.ToLongDateString());
                                    EmailTemplateDescription = EmailTemplateDescription.Replace("##TodayShort##", DateTime.Now.ToShortDateString());
                                }
                            }

                            // The arrival value is turned into text and parsed back with the
                            // current culture. A missing arrival value yields an empty string,
                            // which makes Parse throw. The inner catch then skips this enquiry
                            // before any email row is added.
                            DateTime arrivalDate = DateTime.Parse(enquiry.enEDDateOfArrival.ToString());
                            // The assignee receives the email only when both a user code and a
                            // resolved address exist; otherwise it goes to the team address.
                            if (!string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(EmailID))
                            {
                                //Send Email to Assignee                                
                                LoggingManager.Debug("Entered into EmailSend");
                                // The subject reads "EnquiryRef: #<code>#, Arrival Date:
                                // dd-MMM-yyyy" followed by the time of arrival text, e.g. code 123
                                // gives "EnquiryRef: #<123>#, Arrival Date: ..." with the date in
                                // that pattern.
                                var emailSend = new EmailSend()
                                {
                                    seSubject = "EnquiryRef: #<" + enquiry.enCode.ToString() + ">#, Arrival Date: " + arrivalDate.ToString("dd-MMM-yyyy") + " " + enquiry.enEDTimeOfArrival,
                                    seBody = EmailTemplateDescription,
                                    seEnquiryRef = enquiry.enCode,
                                    seDateSent = DateTime.Now,
                                    seFrom = AppSettings.StrDefaultFromEmailAddress,
                                    seDisplayTo = EmailID,
                                    seTo = EmailID
                                };
                                // The email is committed as an EmailSend row before the status
                                // update, so a failure later in this iteration leaves the email
                                // row saved.
                                db.EmailSends.Add(emailSend);
                                db.SaveChanges();
                                LoggingManager.Debug("Email was sent successfully to the Assignee " + user);
                            }
                            else
                            {
                                //Send Email to Resteam
                                LoggingManager.Debug("Entered into EmailSend");
                                var emailSend = new EmailSend()
                                {
                                    seSubject = "EnquiryRef: #<" + enquiry.enCode.ToString() + ">#, Arrival Date: " + arrivalDate.ToString("dd-MMM-yyyy") + " " + enquiry.enEDTimeOfArrival,
                                    seBody = EmailTemplateDescription,
                                    seEnquiryRef = enquiry.enCode,
                                    seDateSent = DateTime.Now,
                                    seFrom = AppSettings.StrDefaultFromEmailAddress,
                                    seDisplayTo = "res@reservations.example",
                                    seTo = "res@reservations.example"
                                };
                                // Same early commit as the assignee branch; the team email and the
                                // assignee email are never both created for one enquiry.
                                db.EmailSends.Add(emailSend);
                                db.SaveChanges();
                                LoggingManager.Debug("Email was sent successfully to the Resteam");
                            }
                                                       

                            // The enquiry is fetched again from the Enquiries set so the status
                            // change is made on an entity this context tracks and saves.
                            var dbEnquiry = db.Enquiries.FirstOrDefault(x => x.enCode == enquiry.enCode);
                            if (dbEnquiry != null)
                            {
                                dbEnquiry.enManualStatus = "Urgent Action Required";
                                // Progress is stored as the string "70", not as a number.
                                dbEnquiry.enProgress = "70";
                                db.SaveChanges();
                                LoggingManager.Debug("Manual status updated successfully");
                                // Runs after the status save so the Solr document built for this
                                // enquiry can carry the new manual status and progress.
                                _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                                new SolrService().AddEnquiry(enquiry.enCode);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one enquiry is logged and the loop moves on to the
                            // next one.
                            LoggingManager.Error("Error occured in enquiry foreach: " + ex);
                            // Changes still pending from this enquiry are dropped so later saves
                            // in the batch do not carry them.
                            foreach (var entry in db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                            {
                                entry.State = EntityState.Detached;
                            }
                        }
                    }
                    LoggingManager.Debug("Exited from SendAutomatedEmail Method");
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-enquiry block, such as creating the
                // context or loading the enquiry list; the rest of the batch is then not
                // processed.
                LoggingManager.Error("Error occured: " + ex);
            }
        }
        /// <summary>
        /// Independent of SendAutomatedEmail: it resolves the Solr operations and asks
        /// EnquirySolrService to index enquiries, passing null as the argument.
        /// </summary>
        public void VelbevoSolrSearch()
        {
            LoggingManager.Debug("Entered into VelbevoSolrSearch Method");

            _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();

            new EnquirySolrService().IndexEnquiries(null);

            LoggingManager.Debug("Exited from VelbevoSolrSearch Method");
        }
    }
}
