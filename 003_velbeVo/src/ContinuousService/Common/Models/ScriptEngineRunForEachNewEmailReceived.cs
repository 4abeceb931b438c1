/*
 * Drives a script run over newly received emails, gated by a Token attribute that must match the
 * ScriptToken app setting. When it matches, every filter child runs first to fill the context's
 * filtered email and enquiry lists. Then each remaining child runs once per filtered email, with
 * CurrentEmail and CurrentEnquiry set for that email. A missing or mismatched token writes an
 * audit record through ScriptEngineService and runs no children. Errors are logged per email and
 * per child, so one failure does not end the run.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineRunForEachNewEmailReceived : ScriptEngineBaseNode
    {
        /// <summary>
        /// Stays null when the XML has no Token attribute, and Execute then refuses the run.
        /// </summary>
        public string Token { get; set; }
        public ScriptEngineRunForEachNewEmailReceived(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            // The null-conditional handles nodes that have no attribute collection at all, which
            // is the case for XmlNode instances that are not elements.
            if (xmlNode.Attributes?["Token"] != null)
            {
                Token = xmlNode.Attributes["Token"].Value;
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var logger = log4net.LogManager.GetLogger("ScriptsLog");
            logger.Debug("Started Executing the Script Engine Service - Run");
            // Defaults the user name so the audit messages below have a name to include.
            if(scriptContext.LoggedInUser==null)
            {
                scriptContext.LoggedInUser = "Auto User";
            }
            // Filter children are picked out by type and run before every other child, whatever
            // their position in Children.
            List<IScriptEngineNode> filterNodes = Children.Where(x => x is ScriptEngineFilters).ToList();
            if (!string.IsNullOrEmpty(Token))
            {
                try
                {
                    logger.Info("checking token value in ScriptEngineRunForEachEnquiry method");
                    // If the ScriptToken setting is absent, AppSettings returns null, which a
                    // non-empty Token never equals, so the run is refused.
                    if (Token == System.Configuration.ConfigurationManager.AppSettings["ScriptToken"])
                    {
                        foreach (var child in filterNodes)
                        {
                            logger.Debug(string.Format("Started Executing Filtering - the Child of Script Engine Service with Order Number :: {0}", child.OrderNumber));
                            child.Execute(scriptContext);
                            logger.Debug(string.Format("Fininshed Executing Filtering - the Child of Script Engine Service with Order Number :: {0}", child.OrderNumber));
                        }

                        // Non-filter children run in Children order, and each one loops over all
                        // filtered emails before the next child starts. The email loop is nested
                        // inside the child loop, not the other way round.
                        foreach (var child in Children.Where(x => !(x is ScriptEngineFilters)).ToList())
                        {
                            try
                            {
                                logger.Debug(string.Format("Started Executing the Child of Script Engine Service with Order Number :: {0}", child.OrderNumber));
                                // FilteredEnquiries must be non-null here; otherwise this line
                                // throws and the catch below skips the whole child.
                                logger.Debug("Total enquiries count = " + scriptContext.FilteredEnquiries.Count);
                                // Used only for the Tracker log, and it restarts at zero for each
                                // child.
                                int i = 0;
                                // With a null or empty FilteredEmails the child never runs; only a
                                // message is logged.
                                if (scriptContext.FilteredEmails != null && scriptContext.FilteredEmails.Count != 0)
                                {
                                    foreach (var currentEmail in scriptContext.FilteredEmails)
                                    {
                                        try
                                        {
                                            logger.Info("Filtered email is: " + currentEmail.ID);
                                            scriptContext.CurrentEmail = currentEmail;
                                            // CurrentEnquiry becomes null when no enquiry in
                                            // AllEnquiries has the email's velbeVoEnquiryID. The
                                            // child still runs in that case.
                                            scriptContext.CurrentEnquiry =
                                        scriptContext.AllEnquiries.FirstOrDefault(x => x.enCode == scriptContext.CurrentEmail.velbeVoEnquiryID);

                                            // i++ logs the zero-based position, so three emails
                                            // log as 0/3, 1/3 and 2/3.
                                            logger.Debug("Tracker=>" + i++ + "/" + scriptContext.FilteredEmails.Count + "=>Running the script engine in the context of Email with ID - " + currentEmail.ID);
                                            logger.Info("started executing the script " + scriptContext.ProgramName + " for Email with ID  " + currentEmail.ID + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                            child.Execute(scriptContext);
                                            logger.Info("finished executing the script " + scriptContext.ProgramName + " for email with ID " + scriptContext.CurrentEmail.ID + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error("Error occurred for the filtered email with id " + currentEmail.ID + " with exception: " + ex);
                                            // Skips only this email; the same child carries on
                                            // with the next one.
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    logger.Info("No New Emails Received In Weekend.");
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Error occurred in ScriptEngineRunForEachNewEmailReceived with exception: " + ex);
                                // Moves on to the next child, and continue also skips this child's
                                // finished log line.
                                continue;
                            }
                            logger.Debug(string.Format("Fininshed Executing the Child of Script Engine Service with Order Number :: {0}", child.OrderNumber));
                        }
                        logger.Debug("Fininshed Executing the Script Engine Service - Run");
                    }
                    else
                    {
                        logger.Info("Invalid token value in ScriptEngineRunForEachNewEmailReceived method by " + scriptContext.LoggedInUser);
                        // The audit record is tagged with the running program's ID.
                        ScriptEngineService.SaveAuditRecord("Invalid token value is provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers the filter phase. A filter child that throws ends the
                    // whole run here, unlike failures for a single email or child.
                    logger.Error("exception occurred in ScriptEngineRunForEachNewEmailReceived method: " + ex);
                }
            }
            else
            {
                logger.Info("Token value is not provided in ScriptEngineRunForEachNewEmailReceived by " + scriptContext.LoggedInUser);
                ScriptEngineService.SaveAuditRecord("Token value is not provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
            }
        }
    }
}
