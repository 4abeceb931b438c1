/*
 * Writes a single field chosen by a script onto one of the records held in the script context,
 * then saves it. tableName picks the record: the current enquiry, the landlord chase audit, the
 * property, a guest service notification or the current email. columnName picks the field. Most
 * fields are stamped with DateTime.Now, and the rest take valueTobeUpdated in one of three ways:
 * as it is, parsed as a boolean, or resolved by ResolutionService and then parsed as a number or
 * date. Every branch except guest services saves through the shared scriptContext.VelbeVoEntities,
 * and any exception is logged and swallowed, so callers get no signal of failure.
 */
using velbeVo.Dal.Models;
using log4net;
using System;
using System.Linq;

namespace velbeVo.ContinuousService.Common.Services
{
    /// <summary>
    /// Update Service
    /// </summary>
    public class UpdateService
    {
        /// <summary>
        /// Update Service
        /// </summary>
        /// <param name="scriptContext"></param>
        /// <param name="saveAuditRecord"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <param name="valueTobeUpdated"></param>
        public void UpdateEnquiryStatus(ScriptEngine.ScriptContext scriptContext, Action<string, int> saveAuditRecord, string tableName, string columnName, string valueTobeUpdated)
        {
            // Used only by the GuestServices branch, where it is set from the booking code before
            // the lookup.
            int fivewinId;
            ILog log = log4net.LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Debug("Entered into UpdateService Method");
                //enquiry table update
                if (tableName == "Enquiry")
                {
                    // The table checks are separate ifs rather than else-ifs, but a string equals
                    // at most one name, so at most one branch runs; an unknown tableName changes
                    // and saves nothing.
                    log.Info("updating for Enquiry table");
                    log.Info("updating column - " + columnName);

                    #region update enquiry table fields
                    // Both ManualStatus and enManualStatus write enManualStatus with the raw
                    // value, without resolving it.
                    if (columnName == "ManualStatus")
                    {
                        log.Info("updating ManualStatus column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enManualStatus = valueTobeUpdated;
                    }
                    else if (columnName == "enProgress")
                    {
                        log.Info("updating enProgress column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        // ResolutionService resolves valueTobeUpdated against this script context,
                        // and the resolved text is what gets stored, unlike the manual status
                        // branches.
                        ScriptEngine.ResolutionService rs = new ScriptEngine.ResolutionService(scriptContext);
                        scriptContext.CurrentEnquiry.enProgress = rs.Resolve(valueTobeUpdated);
                    }
                    else if (columnName == "enEDIsAutomatedEnquiry")
                    {
                        log.Info("updating enEDIsAutomatedEnquiry column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        // bool.Parse accepts only "true" or "false" in any letter case, with
                        // surrounding spaces allowed. A value such as "1" or "" throws
                        // FormatException, which reaches the outer catch and skips the save.
                        scriptContext.CurrentEnquiry.enEDIsAutomatedEnquiry = bool.Parse(valueTobeUpdated);
                    }
                    else if (columnName == "enECCloseDate")
                    {
                        log.Info("updating enECCloseDate column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        // The passed value is ignored, and the close date is the local time at the
                        // moment of the call; the same holds for every branch below that assigns
                        // DateTime.Now.
                        scriptContext.CurrentEnquiry.enECCloseDate = DateTime.Now;
                    }
                    else if (columnName == "enECDeadReasonCode")
                    {
                        log.Info("updating enECDeadReasonCode field value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        ScriptEngine.ResolutionService rs = new ScriptEngine.ResolutionService(scriptContext);
                        // The resolved text must be an integer string: a resolved "4" stores 4,
                        // while "four" throws FormatException and nothing is saved.
                        scriptContext.CurrentEnquiry.enECDeadReasonCode = int.Parse(rs.Resolve(valueTobeUpdated));
                    }
                    else if (columnName == "enManualStatus")
                    {
                        log.Info("updating enManualStatus column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enManualStatus = valueTobeUpdated;
                    }
                    else if (columnName == "enEDDateNextAction")
                    {
                        log.Info("updating enEDDateNextAction column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        ScriptEngine.ResolutionService rs = new ScriptEngine.ResolutionService(scriptContext);
                        // DateTime.Parse uses the current culture, so the same resolved text can
                        // give a different day and month order under different regional settings.
                        scriptContext.CurrentEnquiry.enEDDateNextAction = DateTime.Parse(rs.Resolve(valueTobeUpdated));
                    }
                    else if (columnName == "PreArrivalSentDate")
                    {
                        log.Info("Updating enPreArrSent column for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enPreArrSent = DateTime.Now;
                    }
                    else if (columnName == "PostArrivalSentDate")
                    {
                        log.Info("Updating enPostArrSent column for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enPostArrSent = DateTime.Now;
                    }
                    else if (columnName == "PreDeptSentDate")
                    {
                        log.Info("Updating enPreDeptsent column for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enPreDeptSent = DateTime.Now;
                    }
                    else if (columnName == "PostDeptSentDate")
                    {
                        log.Info("Updating enPostDeptSent column for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enPostDeptSent = DateTime.Now;
                    }
                    else if (columnName == "PreDept1SentDate")
                    {
                        log.Info("Updating PreDept1SentDate column for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.CurrentEnquiry.enPreDeptSent1 = DateTime.Now;
                    }
                    else
                    { 
                        // An unrecognised column throws before SaveChanges, so nothing is saved
                        // and the outer catch only logs the column name.
                        throw new NotSupportedException(columnName);
                    }
                    #endregion

                    // Saving comes before the CommitEnquiryToSolr call, so the enquiry code is
                    // passed on only after the save succeeds; a failed save skips that call.
                    scriptContext.VelbeVoEntities.SaveChanges();
                    new AutomatedChases.AutomatedChaseEmailsToResteam().CommitEnquiryToSolr(scriptContext.CurrentEnquiry.enCode);
                }
                //LandlordChaseAudit table update
                if (tableName == "LandlordChaseAudit")
                {
                    log.Info("updating for LandlordChaseAudit table");
                    log.Info("updating column - " + columnName);

                    #region base on column name values for LandlordChaseAudit table
                    if (columnName == "lc_ResteamChaseBND")
                    {
                        log.Info("updating lc_ResteamChaseBND column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        // Reads scriptContext.LandlordChaseAudit directly; if it is null, the
                        // NullReferenceException goes to the outer catch and nothing is saved.
                        scriptContext.LandlordChaseAudit.lc_ResteamChaseBND = DateTime.Now;
                    }
                    else if (columnName == "lc_Chase1")
                    {
                        log.Info("updating lc_Chase1 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_Chase1 = DateTime.Now;
                    }
                    else if (columnName == "lc_Chase2")
                    {
                        log.Info("updating lc_Chase2 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_Chase2 = DateTime.Now;
                    }
                    else if (columnName == "lc_Chase3")
                    {
                        log.Info("updating lc_Chase3 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_Chase3 = DateTime.Now;
                    }
                    else if (columnName == "lc_CheckAvailabilityDateSent")
                    {
                        log.Info("updating lc_CheckAvailabilityDateSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_CheckAvailabilityDateSent = DateTime.Now;
                    }
                    else if (columnName == "lc_ClientProposalDateSent")
                    {
                        log.Info("updating lc_ClientProposalDateSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_ClientProposalDateSent = DateTime.Now;
                    }
                    else if (columnName == "lc_ClientProposalChase1")
                    {
                        log.Info("updating lc_ClientProposalChase1 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_ClientProposalChase1 = DateTime.Now;
                    }
                    else if (columnName == "lc_IsClientProposalSent")
                    {
                        log.Info("updating lc_IsClientProposalSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        // The three boolean columns in this table use bool.Parse, with the same
                        // rules as enEDIsAutomatedEnquiry.
                        scriptContext.LandlordChaseAudit.lc_IsClientProposalSent = bool.Parse(valueTobeUpdated);
                    }
                    else if (columnName == "lc_IsPaymentDone")
                    {
                        log.Info("updating lc_IsPaymentDone column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_IsPaymentDone = bool.Parse(valueTobeUpdated);
                    }
                    else if (columnName == "lc_ClientProposalChase2")
                    {
                        log.Info("updating lc_ClientProposalChase2 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_ClientProposalChase2 = DateTime.Now;
                    }
                    else if (columnName == "lc_ResteamChaseLNR")
                    {
                        log.Info("updating lc_ResteamChaseLNR column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_ResteamChaseLNR = DateTime.Now;
                    }
                    else if (columnName == "lc_ResteamChaseLRNS")
                    {
                        log.Info("updating lc_ResteamChaseLRNS column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.LandlordChaseAudit.lc_ResteamChaseLRNS = bool.Parse(valueTobeUpdated);
                    }
                    else
                    {
                        // As in the enquiry table, an unknown column throws here and the save is
                        // skipped.
                        throw new NotSupportedException(columnName);
                    } 
                    #endregion

                    scriptContext.VelbeVoEntities.SaveChanges();
                }
                //property table update
                if (tableName == "Properties")
                {
                    log.Info("updating database field value for Properties table");
                    #region add objects for properties table
                    // These are independent ifs with no final else, so an unknown column changes
                    // nothing, but SaveChanges still runs.
                    if (columnName == "FormSentDateTime")
                    {
                        log.Info("updating the field value prProposalDateSent for enquiry" + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.Property.prProposalDateSent = DateTime.Now;
                    }
                    if (columnName == "Chase1SentDateTime")
                    {
                        log.Info("updating the field value prProposalDateSent for enquiry" + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.Property.prProposalChase1DateSent = DateTime.Now;
                    }
                    if (columnName == "Chase2SentDateTime")
                    {
                        log.Info("updating the field value prProposalDateSent for enquiry" + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.Property.prProposalChase2DateSent = DateTime.Now;
                    }
                    #endregion

                    scriptContext.VelbeVoEntities.SaveChanges();
                }
                //guest services update
                if (tableName == "GuestServices")
                {
                    log.Info("Updating database field value for guest services table");
                    // A new context is created here instead of using
                    // scriptContext.VelbeVoEntities. The notification loaded or added below is
                    // tracked by this context, so it must be saved with _context.SaveChanges.
                    velbeVoEntities _context = new velbeVoEntities();
                    // With no BookingDetails, the null-conditional yields null and Convert.ToInt32
                    // turns it into 0, so the lookup and any new record use fivewin id 0.
                    fivewinId = Convert.ToInt32(scriptContext.BookingDetails?.BookingCode);

                    #region add objects for guest services table
                    // One notification row is kept per enquiry code and fivewin id, and the row
                    // found or created is also stored on scriptContext.GuestServiceNotification.
                    scriptContext.GuestServiceNotification = _context.GuestServiceNotifications.FirstOrDefault(x => x.GsnEnquiryId == scriptContext.CurrentEnquiry.enCode && x.GsnFivewinId == fivewinId);
                    if (scriptContext.GuestServiceNotification == null)
                    {
                        var gn = new GuestServiceNotification
                        {
                            GsnEnquiryId = scriptContext.CurrentEnquiry.enCode,
                            GsnFivewinId = fivewinId,
                        };
                        _context.GuestServiceNotifications.Add(gn);
                        // The new row is saved at once, before any column is stamped, so it stays
                        // in place even if a later step fails, and its GsnId is logged afterwards.
                        _context.SaveChanges();
                        scriptContext.GuestServiceNotification = gn;
                        log.Info("updating guest service record: " + scriptContext.GuestServiceNotification.GsnId.ToString());
                    }
                    // Only these five column names change anything; any other name still leaves a
                    // newly created row in place.
                    if (columnName == "PreArrivalSentDate")
                    {
                        log.Info("updating GsnPreArrSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.GuestServiceNotification.GsnPreArrSent = DateTime.Now;
                    }
                    if (columnName == "PostArrivalSentDate")
                    {
                        log.Info("updating GsnPostArrSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.GuestServiceNotification.GsnPostArrSent = DateTime.Now;
                    }
                    if (columnName == "PreDeptSentDate")
                    {
                        log.Info("updating GsnPreDeptSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.GuestServiceNotification.GsnPreDeptSent = DateTime.Now;
                    }
                    if (columnName == "PreDept1SentDate")
                    {
                        log.Info("updating GsnPreDeptSent1 column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.GuestServiceNotification.GsnPreDeptSent1 = DateTime.Now;
                    }
                    if (columnName == "PostDeptSentDate")
                    {
                        log.Info("updating GsnPostDeptSent column value for enquiry " + scriptContext.CurrentEnquiry.enCode.ToString());
                        scriptContext.GuestServiceNotification.GsnPostDeptSent = DateTime.Now;
                    }
                    #endregion

                    // Saves the stamp through the same context that loaded or added the row.
                    _context.SaveChanges();


                }
                //Email table update
                if (tableName == "Emails")
                {
                    log.Info("updating for Emails table");
                    log.Info("updating column - " + columnName);

                    #region update emails table fields
                    if (columnName == "IsAutoResponded")
                    {
                        // The value logged is the flag as it was before this change.
                        log.Info("updating Autoresponded column value for Emails " + scriptContext.CurrentEmail.IsAutoResponded.ToString());
                        // The match is exact and case-sensitive: "1" and "True" give true, while
                        // "true", "yes" or any other text give false.
                        if (valueTobeUpdated == "1" || valueTobeUpdated == "True")
                        {
                            scriptContext.CurrentEmail.IsAutoResponded = true;
                        }
                        else
                        {
                            scriptContext.CurrentEmail.IsAutoResponded =false;
                        }
                    }
                    #endregion
                    scriptContext.VelbeVoEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // A parse failure or unknown column leaves only this log line. If the failure came
                // from SaveChanges, the value already assigned stays on the in-memory entity.
                log.Error("Error occured in ScriptEngineUpdateService method: " + ex);
            }
        }
    }

}
