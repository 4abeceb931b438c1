/*
 * Runs the automated handling of enquiries flagged as automated: each one is matched to a
 * property, a check-availability email goes to the landlord once, and later passes read the
 * landlord's response and the chase audit to pick the next follow-up. Progress is kept in the
 * database. An EmailApartmentVerification row records that the email was sent, and a
 * LandlordChaseAudit row, joined to it by verification id, holds the chase and proposal timestamps
 * and flags. Each method opens its own context, so entities loaded in one call are not tracked by
 * another. Errors are logged and swallowed inside each method, so one failing enquiry does not
 * stop the loop over the rest.
 */
using velbeVo.Common;
using velbeVo.ContinuousService.Common.AutomatedChases;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using System;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;

namespace velbeVo.ContinuousService.Common.Services
{
    /// <summary>
    /// Stateless apart from the database. Repeated calls of ProcessAutomatedEnquiries re-evaluate
    /// every flagged enquiry, and the audit fields decide which step runs on each pass.
    /// </summary>
    public class AutomatedProcessOfEnquiriesService
    {
        /// <summary>
        /// Entry point for one pass over all automated enquiries. It does nothing beyond logging
        /// unless the AutomatedProcess setting is enabled.
        /// </summary>
        public void ProcessAutomatedEnquiries()
        {
            try
            {
                LoggingManager.Debug("Entered into Get Automated Enquiries Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // An exact, case-sensitive string comparison. A missing setting (null), "True"
                    // or "1" all count as off.
                    if (ConfigurationManager.AppSettings["AutomatedProcess"] == "true")
                    {
                        // Ordered by enCode descending, so the highest codes are handled first.
                        // ToList loads the whole list before the loop, and each iteration then
                        // works in its own context.
                        var enqList = db.Enquiries.Where(x => x.enEDIsAutomatedEnquiry == true).OrderByDescending(x => x.enCode).ToList();
                        if (enqList.Any())
                        {
                            LoggingManager.Debug("Automated Enquiries Count: " + enqList.Count);
                            foreach (var enquiry in enqList)
                            {
                                CheckForCheckAvailabilityEmailToLandlord(enquiry);
                            }
                        }
                    }
                    else
                    {
                        LoggingManager.Debug("Automated process is set to OFF");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while getting automated enquiries: " + ex);
            }
        }

        /// <summary>
        /// Links an enquiry to its property and to any existing verification row, then hands both
        /// to SendCheckAvailabilityEmailToLandlord. A null verification there means no
        /// check-availability email has been recorded yet.
        /// </summary>
        private void CheckForCheckAvailabilityEmailToLandlord(Enquiry enquiry)
        {
            try
            {
                LoggingManager.Debug("Entered into Check For Check Availability Email To Landlord Method");
                LoggingManager.Debug("Enquiry reference: " + enquiry.enCode);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // FirstOrDefault with no ordering, so if several properties carry this enquiry
                    // code, only one is handled per pass.
                    var property = db.Properties.FirstOrDefault(x => x.prEnCode == enquiry.enCode);
                    if(property != null)
                    {
                        LoggingManager.Debug("Property Id: " + property.prPropertyCode);
                        // Matches on both enquiry code and property code. A verification for the
                        // same enquiry but another property does not count.
                        var verificationAudit = db.EmailApartmentVerifications.FirstOrDefault(x =>
                                   x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);
                        LoggingManager.Debug("Checking for Check Availability Sent or not");
                        SendCheckAvailabilityEmailToLandlord(enquiry, verificationAudit, property);
                    }
                    else
                    {
                        LoggingManager.Debug("No property for the enquiry " + enquiry.enCode);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while checking for check availability email to landlord: " + ex);

            }

        }

        /// <summary>
        /// Decides between the first send and the response check. templateId is used only on the
        /// send path, where it is passed on to template resolution.
        /// </summary>
        public void SendCheckAvailabilityEmailToLandlord(Enquiry enquiry, EmailApartmentVerification verificationAudit, Dal.Models.Property property, int? templateId = null)
        {
            try
            {
                LoggingManager.Debug("Entered into Send Check Availability Email To Landlord Method");
                if (verificationAudit == null)
                {
                    CheckAvailabilityEmailToLandlord(enquiry, property, templateId);
                }
                else
                {
                    LoggingManager.Debug("Check availability was already sent to the landlord with enqref: " + enquiry.enCode + " and with property ref: " + property.prPropertyCode);
                    CheckForLandlordResponseToCheckAvailabilityEmail(enquiry, property, verificationAudit.ID);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending check availability email to landlord: " + ex);
            }
        }

        /// <summary>
        /// This method has no catch of its own. Exceptions from template resolution or sending
        /// reach the catch in SendCheckAvailabilityEmailToLandlord.
        /// </summary>
        private void CheckAvailabilityEmailToLandlord(Enquiry enquiry, Dal.Models.Property property, int? templateId = null)
        {
            var templateSelector = new ResolveTemplates();
            var template = templateSelector.GetTemplateBasedOnSource(enquiry, property, "CHECK AVAILABILITY", templateId);
            // No template means nothing is sent and nothing is recorded, so the enquiry takes this
            // path again on the next pass.
            if (template != null)
            {
                // The template's own address wins. The landlordEmail app setting is used only when
                // that address is null, empty or whitespace.
                var landlordEmail = string.IsNullOrWhiteSpace(template.EmailAddress) ?
                    ConfigurationManager.AppSettings["landlordEmail"] : template.EmailAddress;
                var emailService = new SendEmails();
                emailService.SendEmailToLandlordOrClient(enquiry, template, landlordEmail);
                // The email is sent before its verification row is written. If the insert fails,
                // null comes back, no audit is created, and the next pass finds no verification
                // and sends again.
                int? verificationAuditId = PostEmailApartmentVerification(enquiry, landlordEmail, template, property);
                if(verificationAuditId != null)
                    InsertLandlordChaseAudit(verificationAuditId);
            }
        }

        /// <summary>
        /// Creates the chase audit that every later step looks up by lc_VerificationId. The
        /// timestamp is local DateTime.Now, the same clock that the chase windows elsewhere compare
        /// against.
        /// </summary>
        private void InsertLandlordChaseAudit(int? verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Insert Landlord Chase Audit Method");
                LoggingManager.Debug("Verification Id: " + verificationId);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var landlordChaseAudit = new LandlordChaseAudit
                    {
                        lc_VerificationId = verificationId,
                        lc_CheckAvailabilityDateSent = DateTime.Now
                    };
                    db.LandlordChaseAudits.Add(landlordChaseAudit);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while inserting landlord chase audit record: " + ex);
            }
        }

        /// <summary>
        /// Treats the landlord as having responded only when the chase audit exists,
        /// prHasLandLordUpdated is true, and lc_ResteamChaseLRNS is not true. Every other case,
        /// including an audit that is missing, goes to the landlord chase path.
        /// </summary>
        private void CheckForLandlordResponseToCheckAvailabilityEmail(Enquiry enquiry, Dal.Models.Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Check For Landlord Response To Check Availability Email Method");
                LoggingManager.Debug("Enquiry reference: " + enquiry.enCode);
                LoggingManager.Debug("Property reference: " + property.prPropertyCode);
                // The property flags come from the entity loaded at the start of this enquiry's
                // handling, not from this method's context.
                LoggingManager.Debug("Has landlord responded: " + property.prHasLandLordUpdated);

                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var landlordChaseAudit = db.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                    // Nullable comparisons: "== true" is false for null and "!= true" is true for
                    // null. An unset update flag therefore counts as not responded, and an unset
                    // LRNS flag counts as not yet chased.
                    if (landlordChaseAudit != null && property.prHasLandLordUpdated == true && landlordChaseAudit.lc_ResteamChaseLRNS != true)
                    {
                        LoggingManager.Debug("Check availability was already sent to the landlord with enqref: " + enquiry.enCode + " and with property ref: " + property.prPropertyCode);
                        LoggingManager.Debug("Checking whether the landlord response is satisfied/not");
                        // Every character other than digits and the decimal point is stripped before
                        // parsing. "10%" becomes 10 and passes; "8%" becomes 8 and fails. "8.5%" becomes
                        // 8.5 and passes. A value with no digits makes decimal.Parse throw. The catch
                        // below logs it, and neither branch runs on that pass.
                        if (property.prCommissionIncludedUpdated == true && decimal.Parse(Regex.Replace(property.prCommissionIncluded, "[^\\d.]", ""), System.Globalization.CultureInfo.InvariantCulture) > 8
                            && (ApartmentTypeService.GetApartmentType(enquiry.enEDApartmentTypeCode) == property.prApartmentType))
                        {
                            // Reached only when the commission flag is true, the parsed commission
                            // is strictly above 8, and the apartment type resolved from the
                            // enquiry's type code equals the property's type.
                            LoggingManager.Debug("Satisfied with landlord response");
                            CheckConditionsForGenerateProposal(enquiry, property, verificationId);
                        }
                        else
                        {
                            // Any failed condition lands here, including a commission of exactly
                            // 8, an unset prCommissionIncludedUpdated flag, or a type mismatch.
                            LoggingManager.Debug("Not satisfies with landlord response");
                            new AutomatedChaseEmailsToResteam().ResteamChase1WhenLandlordResponseIsNotSatisfactory(enquiry, property, verificationId);
                        }
                    }
                    else
                    {
                        LoggingManager.Debug("Landlord not responded to the sent check availability email with enquiry reference: " + enquiry.enCode + " and with property ref: " + property.prPropertyCode);
                        AutomatedChaseEmailToLandlord(enquiry, property);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while checking for landlord response to check availability email: " + ex);
            }
        }

        /// <summary>
        /// Acts only when the chase audit exists and prAvailabilityStatus is true. Once all three
        /// client proposal timestamps are set, it either escalates an unpaid booking to the team or
        /// opens a paid one. Until then it delegates to the client chase sequence.
        /// </summary>
        private void CheckConditionsForGenerateProposal(Enquiry enquiry, Dal.Models.Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Check Conditions For Generate Proposal Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var landlordChaseAudit = db.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                    if (landlordChaseAudit != null)
                    {
                        if (property.prAvailabilityStatus == true)
                        {
                            // All three must be non-null. With any of them still null, the client
                            // chase logic decides which proposal email or chase is next.
                            if (landlordChaseAudit.lc_ClientProposalDateSent != null
                                && landlordChaseAudit.lc_ClientProposalChase1 != null
                                && landlordChaseAudit.lc_ClientProposalChase2 != null)
                            {
                                LoggingManager.Debug("Generate proposal and client chase ups were already sent to client: " + enquiry.enCDEmailAddress + "With enquiry ref: " + enquiry.enCode + " and with property ref: " + property.ID);
                                if (property.prSecureBookingStatus != true)
                                {
                                    // Example: if chase 2 was stamped Monday at 10:00, the team
                                    // chase is first sent on a pass after Wednesday 10:00. Value
                                    // is safe here because the null check above already ran.
                                    if (landlordChaseAudit.lc_ClientProposalChase2.Value.AddHours(48) < DateTime.Now)
                                    {
                                        // lc_ResteamChaseBND being set stops the team chase from
                                        // repeating on later passes.
                                        if (landlordChaseAudit.lc_ResteamChaseBND == null)
                                        {
                                            new AutomatedChaseEmailsToResteam().ResteamChase1EmailWhenPaymentNotDone(enquiry, property, verificationId);
                                        }
                                    }
                                }

                                // Complements the check above: null or false counts as not
                                // secured, and only true reaches this branch.
                                if (property.prSecureBookingStatus == true)
                                {
                                    // lc_IsPaymentDone is set just below, so the enquiry is opened
                                    // once per audit row.
                                    if (landlordChaseAudit.lc_IsPaymentDone == null)
                                    {
                                        // OpenAnAutomatedEnquiry logs and swallows its own errors,
                                        // so the payment flag is saved even if opening the enquiry
                                        // failed.
                                        OpenAnAutomatedEnquiry(enquiry.enCode);
                                        landlordChaseAudit.lc_IsPaymentDone = true;
                                        db.SaveChanges();
                                        LoggingManager.Debug("Booking was already done");
                                    }
                                }
                            }
                            else
                            {
                                // Receives the audit entity tracked by this method's context.
                                new AutomatedChaseEmailsToClient().ClientChases(enquiry, property, verificationId, landlordChaseAudit);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while checking conditions for generate proposal: " + ex);
            }
        }

        /// <summary>
        /// Clearing enEDIsAutomatedEnquiry removes the enquiry from ProcessAutomatedEnquiries'
        /// query on later passes.
        /// </summary>
        public void OpenAnAutomatedEnquiry(int enCode)
        {
            try
            {
                LoggingManager.Debug("Entered into Open An Automated Enquiry Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var enquiry = db.Enquiries.FirstOrDefault(x => x.enCode == enCode);
                    if (enquiry != null)
                    {
                        enquiry.enEDIsAutomatedEnquiry = (false);
                    }

                    // Runs even when no enquiry matched enCode, and the Solr commit for that code
                    // follows either way.
                    db.SaveChanges();
                    new AutomatedChaseEmailsToResteam().CommitEnquiryToSolr(enCode);
                    LoggingManager.Debug("Opening the enquiry");
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while Opening An Automated Enquiry: " + ex);
            }
        }

        /// <summary>
        /// If the client is not in an exclusive group, it sends the proposal email. If the client
        /// is exclusive, it raises a team chase, but only while lc_IsClientProposalSent is still
        /// null. Nothing happens without a chase audit.
        /// </summary>
        public void CheckForExclusiveClientGroup(Enquiry enquiry, Dal.Models.Property property, int verificationId)
        {
            try
            {
                LoggingManager.Debug("Entered into Check For Exclusive Client Group conditions Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Debug("Checking for existing client");
                    var landlordChaseAudit = db.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == verificationId);
                    // The outer if has no braces, so the whole if/else-if below is its body. The
                    // else-if pairs with the exclusive-group test.
                    if (landlordChaseAudit != null)
                        if (!IsExclusiveClientGroup(enquiry))
                        {
                            new AutomatedChaseEmailsToClient().SendGenerateProposalEmailToClient(enquiry, property, verificationId);
                        }
                        else if (landlordChaseAudit.lc_IsClientProposalSent == null)
                            {
                                new AutomatedChaseEmailsToResteam().ResteamChase1EmailWhenExclusiveClientGroup(enquiry, property, verificationId);
                            }
                            
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while checking for exclusive client group conditions: " + ex);
            }
        }

        /// <summary>
        /// Returns true only when a matching client exists whose client group is flagged exclusive.
        /// It returns false when there is no match and when any exception occurs.
        /// </summary>
        public bool IsExclusiveClientGroup(Enquiry enquiry)
        {
            bool isExclusiveClientGroup = false;
            try
            {
                LoggingManager.Debug("Entered into Is Exclusive Client Group Method");
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    // Contains gives substring matching on all three fields. For example, an
                    // enquiry first name "Ann" matches a client "Anna". Only the first matching
                    // client is checked.
                    var isExistedClient = db.Clients.FirstOrDefault(x => x.clFirstName.Contains(enquiry.enCDFirstName) && x.clLastName.Contains(enquiry.enCDLastName) && x.clEmailAddress.Contains(enquiry.enCDEmailAddress));
                    if (isExistedClient != null)
                    {
                        LoggingManager.Debug("Client Exists");
                        LoggingManager.Debug("Checking for existing client group");
                        // The group must match the client's clClientGroup code and have the
                        // exclusive flag set to true. A null flag does not count.
                        var existedClientGroup = db.ClientGroups.FirstOrDefault(x => x.cgCode == isExistedClient.clClientGroup && x.cgIsExclusiveClientGroup == true);
                        if (existedClientGroup != null)
                            isExclusiveClientGroup = true;
                    }

                }
            }
            catch (Exception ex)
            {
                // A failed lookup falls through to false, so CheckForExclusiveClientGroup then
                // sends the proposal email directly to the client.
                LoggingManager.Error("Error occured while checking for exclusive client group : " + ex);
            }

            return isExclusiveClientGroup;
        }

        /// <summary>
        /// Reached only after a verification row was found for this enquiry and property. It
        /// reloads that row to get its id for the chase audit lookup.
        /// </summary>
        private void AutomatedChaseEmailToLandlord(Enquiry enquiry, Dal.Models.Property property)
        {
            try
            {
                LoggingManager.Debug("Entered into Automated Chase Email To Landlord Method");
                LoggingManager.Debug("Enquiry reference: " + enquiry.enCode);
                LoggingManager.Debug("Property reference: " + property.prPropertyCode);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var emailApartmentVerificationAudit = db.EmailApartmentVerifications.FirstOrDefault(x =>
                                   x.avEnquiryRef == enquiry.enCode && x.avPropertyId == property.prPropertyCode);
                    var landlordChaseAudit = db.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId ==
                   emailApartmentVerificationAudit.ID);
                    // With no chase audit row, for example when the audit insert failed after the
                    // send, no landlord chase happens.
                    if (landlordChaseAudit != null)
                    {
                        LoggingManager.Debug("Checking conditions for automated chase audits");
                        // Once both chases are stamped, further landlord chasing stops here and
                        // only the team escalation below remains.
                        if (landlordChaseAudit.lc_Chase1 != null && landlordChaseAudit.lc_Chase2 != null)
                        {
                            LoggingManager.Debug("Automated chase emails were already sent to landlord for enquiry with enquiry ref: " + enquiry.enCode
                                + " and with property reference" + property.prPropertyCode);
                            if (property.prHasLandLordUpdated != true)
                            {
                                // Example: chase 2 stamped at 14:00 makes the team chase eligible
                                // on the first pass after 18:00.
                                if (landlordChaseAudit.lc_Chase2.Value.AddHours(4) < DateTime.Now)
                                {
                                    // A set lc_ResteamChaseLNR keeps this escalation from being
                                    // sent more than once.
                                    if (landlordChaseAudit.lc_ResteamChaseLNR == null)
                                    {
                                        new AutomatedChaseEmailsToResteam().ResteamChase1WhenLandlordNotResponded(enquiry, property, landlordChaseAudit);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Passes the audit entity loaded in this method's context.
                            new AutomatedChaseEmailsToLandlord().LandlordChases(enquiry, property, landlordChaseAudit);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while sending automated chase email to landlord: " + ex);
            }
        }

        /// <summary>
        /// Writes the record that marks a check-availability email as sent, for this enquiry and
        /// property pair. It returns the new row's id, or null if anything fails.
        /// </summary>
        private static int? PostEmailApartmentVerification(Enquiry enquiry, string landlordEmail, LandlordEmail template, Dal.Models.Property property)
        {
            try
            {
                LoggingManager.Debug("Entered into Post Email Apartment Verification Method");
                LoggingManager.Debug("Enquiry reference: " + enquiry.enCode);
                LoggingManager.Debug("Property Id: " + property.prPropertyCode);
                using (var db = new velbeVoLazyDisabledEntities())
                {
                    var emailApartmentVerificationAudit = new EmailApartmentVerification
                    {
                        avFrom = ConfigurationManager.AppSettings["FromAddressForAssigneeEmail"],
                        avDisplayTo = landlordEmail,
                        avTo = landlordEmail,
                        avSubject = "ENQ: #<" + enquiry.enCode + ">#" + " " + template.EmailTemplate.etSubject,
                        avEnquiryRef = enquiry.enCode,
                        avDraft = 0,
                        avActionRequired = 1,
                        avDateSent = DateTime.Now,
                        avPageName = template.PageName,
                        avDateFrom = DateTime.Now,
                        avDateTo = DateTime.Now,
                        avDateHeldUntil = DateTime.Now,
                        avDayRate = "Day Rate to be inserted",
                        avCancellationPolicy = "Cancellation Policy to be inserted",
                        avComments = "",
                        avPropertyId = property.prPropertyCode,
                        avPropertyName = property.prName,
                        avTCAccepted = 0,
                        avLandLordEmailAddress = landlordEmail
                    };
                    db.EmailApartmentVerifications.Add(emailApartmentVerificationAudit);
                    db.SaveChanges();
                    // The id is filled in by Entity Framework during SaveChanges, so it is read
                    // only after the save.
                    return emailApartmentVerificationAudit.ID;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occured while inserting email apartment verification record: " + ex);
            }

            // Reached only after an exception. The caller treats null as a signal to skip the
            // chase audit insert.
            return null;
        }

        
    }
}
