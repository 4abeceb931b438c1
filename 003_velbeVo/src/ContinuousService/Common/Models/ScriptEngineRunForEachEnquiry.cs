/*
 * Runs a script's per-enquiry block. It checks the node's Token attribute against the ScriptToken
 * app setting, runs its filter children first, then runs every other child once for each enquiry
 * in scriptContext.FilteredEnquiries. Before each run it loads that enquiry's property, apartment
 * verification and landlord chase audit into the shared ScriptContext, which the child reads.
 * Children are processed one after another, so the first non-filter child sees all enquiries
 * before the second starts. A missing or wrong token writes an audit record instead, and nothing
 * runs.
 */
using log4net;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System;
using System.Configuration;
using System.Linq;

using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineRunForEachEnquiry : ScriptEngineBaseNode
    {
        /// <summary>
        /// Read from the Token attribute; it stays null when the attribute is absent, which Execute
        /// treats the same as an empty token.
        /// </summary>
        public string Token { get; set; }
        public ScriptEngineRunForEachEnquiry(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["Token"] != null)
            {
                Token = xmlNode.Attributes["Token"].Value;
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
        
            _logger.Debug("Started Executing the Script Engine Service - Run");

            // The default user name is what appears in the audit messages written when the token
            // is missing or wrong.
            if (scriptContext.LoggedInUser == null)
            {
                scriptContext.LoggedInUser = "Auto User";
            }
            // The is test also picks up subclasses of ScriptEngineFilters, so those run once here
            // rather than once per enquiry.
            var filterNodes = Children.Where(x => (x is ScriptEngineFilters)).ToList();
            if (!string.IsNullOrEmpty(Token))
            {
                try
                {
                    _logger.Info("checking token value in ScriptEngineRunForEachEnquiry method");
                    // This is an exact, case-sensitive string comparison. If the setting is
                    // missing it reads as null and any non-empty token fails.
                    if (Token == ConfigurationManager.AppSettings["ScriptToken"])
                    {
                        // Filters run before FilteredEnquiries is read below. An exception here
                        // goes to the outer catch and skips every per-enquiry run.
                        foreach (var x in filterNodes)
                        {
                            _logger.Debug($"Started Executing Filtering - the Child of Script Engine Service with Order Number :: {x.OrderNumber}");
                            x.Execute(scriptContext);
                            _logger.Debug($"Fininshed Executing Filtering - the Child of Script Engine Service with Order Number :: {x.OrderNumber}");
                        }

                        var otherNodes = Children.Where(x => !(x is ScriptEngineFilters)).ToList();
                        _logger.Info("running script engine for fetched enquiries");
                        // The outer loop is per child and the inner loop per enquiry: with
                        // children A and B and enquiries E1 and E2, the order is A-E1, A-E2, B-E1,
                        // B-E2.
                        foreach (var member in otherNodes)
                        {
                            try
                            {
                                _logger.Debug($"Started Executing the Child of Script Engine Service with Order Number :: {member.OrderNumber}");
                                // If FilteredEnquiries is null, Count throws and the catch for
                                // this child logs it, then the next child is tried.
                                _logger.Debug("Total enquiries count = " + scriptContext.FilteredEnquiries.Count);
                                // Tracker restarts for each child and is post-incremented inside
                                // the log line, so three enquiries log 0/3, 1/3 and 2/3.
                                var tracker = 0;

                                foreach (var filteredEnquiry in scriptContext.FilteredEnquiries)
                                {
                                    try
                                    {
                                        _logger.Info("Filtered enquiry is: " + filteredEnquiry.enCode);
                                        // CurrentEnquiry and the lookups below are written into
                                        // the shared context that member.Execute reads.
                                        scriptContext.CurrentEnquiry = filteredEnquiry;
                                        _logger.Debug("Tracker=>" + tracker++ + "/" + scriptContext.FilteredEnquiries.Count + "=>" + "Running the script engine in the context of Enquiry - " + filteredEnquiry.enCode);
                                        _logger.Info("started executing the script " + scriptContext.ProgramName + " for enquiry ref " + filteredEnquiry.enCode + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                        // The actions-tab path narrows the lookups to one property
                                        // via PropertyId and skips the running-state check done in
                                        // the other branch.
                                        if (scriptContext.PropertyId != 0 && scriptContext.IsActionTabScript)
                                        {
                                            _logger.Info("Executing filtered enquiry " + filteredEnquiry.enCode + " from actions tab");
                                            // FirstOrDefault leaves Property null when the enquiry
                                            // has no matching property; the log line uses ?. for
                                            // that case.
                                            scriptContext.Property = scriptContext.VelbeVoEntities.Properties.FirstOrDefault(x => x.prEnCode == filteredEnquiry.enCode && x.prPropertyCode == scriptContext.PropertyId);

                                            _logger.Info("executing the property " + scriptContext.Property?.prName + " from actions tab for enquiry " + filteredEnquiry.enCode);
                                            scriptContext.EmailApartmentVerification = scriptContext.VelbeVoEntities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == filteredEnquiry.enCode && x.avPropertyId == scriptContext.PropertyId);
                                            // LandlordChaseAudit is only looked up when a verification
                                            // is found; otherwise it is cleared for this enquiry.
                                            if (scriptContext.EmailApartmentVerification != null)
                                                scriptContext.LandlordChaseAudit = scriptContext.VelbeVoEntities.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == scriptContext.EmailApartmentVerification.ID);
                                            else
                                                scriptContext.LandlordChaseAudit = null;
                                        }
                                        else
                                        {
                                            // A new data context is made for each enquiry, so
                                            // pausing the program stops the enquiries that remain
                                            // in this run.
                                            var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                                            // When no row matches ProgramId, neither the lookups
                                            // nor the skip happen, so member.Execute runs with the
                                            // Property, verification and audit left in the context
                                            // from the previous enquiry.
                                            if (programQuery != null)
                                            {
                                                // When the program is not running or is paused, the
                                                // context lookups and member.Execute below are
                                                // skipped for this enquiry.
                                                if (programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                                                {
                                                    scriptContext.Property = scriptContext.VelbeVoEntities.Properties.FirstOrDefault(x => x.prEnCode == filteredEnquiry.enCode);
                                                    _logger.Info("executing enquiry " + filteredEnquiry.enCode + " for property " + scriptContext.Property?.prName);
                                                    scriptContext.EmailApartmentVerification = scriptContext.VelbeVoEntities.EmailApartmentVerifications.FirstOrDefault(x => x.avEnquiryRef == filteredEnquiry.enCode);
                                                    if (scriptContext.EmailApartmentVerification != null)
                                                        scriptContext.LandlordChaseAudit = scriptContext.VelbeVoEntities.LandlordChaseAudits.FirstOrDefault(x => x.lc_VerificationId == scriptContext.EmailApartmentVerification.ID);
                                                    else
                                                        scriptContext.LandlordChaseAudit = null;
                                                }
                                                else
                                                {
                                                    _logger.Info("Exiting from ScriptEngineRunForEachEnquiry as the program query with id: " + programQuery.pqProgramId + " is not in running state");
                                                    // continue moves on to the next enquiry rather than
                                                    // leaving the method, so every remaining enquiry is
                                                    // checked and logged the same way.
                                                    continue;
                                                }
                                            }
                                        }
                                        member.Execute(scriptContext);
                                        _logger.Info("finished executing the script " + scriptContext.ProgramName + " for enquiry " + scriptContext.CurrentEnquiry.enCode + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure for one enquiry is logged and the loop goes on
                                        // to the next enquiry.
                                        _logger.Error("Error occurred for the filtered enquiry " + filteredEnquiry.enCode + " with exception: " + ex);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Error occurred in ScriptEngineRunForEachEnquiry with exception: " + ex);
                            }

                            _logger.Debug($"Fininshed Executing the Child of Script Engine Service with Order Number :: {member.OrderNumber}");
                        }
                        _logger.Debug("Fininshed Executing the Script Engine Service - Run");
                    }
                    else
                    {
                        _logger.Info("Invalid token value in ScriptEngineRunForEachEnquiry method by " + scriptContext.LoggedInUser);
                        // Uses the static ScriptEngineService.SaveAuditRecord rather than the
                        // delegate passed to the constructor.
                        ScriptEngine.ScriptEngineService.SaveAuditRecord("Invalid token value is provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
                    }
                }

                catch (Exception ex)
                {
                    _logger.Error("exception occurred in ScriptEngineRunForEachEnquiry method: " + ex);
                }
            }
            else
            {
                _logger.Info("Token value is not provided in ScriptEngineRunForEachEnquiry by " + scriptContext.LoggedInUser);
                // An empty string counts as not provided, the same as a missing attribute.
                ScriptEngine.ScriptEngineService.SaveAuditRecord("Token value is not provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
            }

        }
    }
}
