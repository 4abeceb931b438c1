/*
 * Adds a line to an enquiry's actions history as a TrackingRecord row, driven by the node's Action
 * and Value attributes. Execute requires both attributes, a running and unpaused program query,
 * and a current enquiry. It then builds a sentence naming the user, action, script and a UTC time
 * and passes it to WriteToActionsTab. WriteToActionsTab is static, so it can also store any
 * prepared text, saving it with the enquiry code, user code and local date and time. Both methods
 * log and swallow their errors.
 */
using System;
using System.Linq;
using System.Xml;

using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.WindowsService.Services;


using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineWriteToActionsTab : ScriptEngineBaseNode
    {
        /// <summary>
        /// These are taken from the XML as written and are not passed through ResolutionService, so
        /// Value is compared literally below.
        /// </summary>
        private string Action { get; set; }
        private string Value { get; set; }

        public ScriptEngineWriteToActionsTab(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["Action"] != null)
                Action = xmlNode.Attributes["Action"].Value;

            if (xmlNode.Attributes?["Value"] != null)
                Value = xmlNode.Attributes["Value"].Value;
        }

        public override void Execute(ScriptContext scriptContext)
        {

            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("entered into ScriptEngineWriteToActionsTab");
            try
            {
                // If either Action or Value is blank, the node does nothing and logs no reason.
                if (!string.IsNullOrWhiteSpace(Action) && !string.IsNullOrWhiteSpace(Value))
                {
                    log.Info("Column is: " + Action);
                    log.Info("Value is: " + Value);

                    var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                    // A missing query row skips the node; otherwise pqIsRunning must be exactly
                    // true and pqIsPaused null or false.
                    if (programQuery != null && programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                    {
                        if (scriptContext.CurrentEnquiry != null)
                        {
                            log.Info("entered into ScriptEngineWriteToActionsTab with encode: " + scriptContext.CurrentEnquiry.enCode);

                            if (scriptContext.LoggedInUser == null)
                            {
                                // The default is written back to the shared context, so later
                                // nodes and WriteToActionsTab see "Auto User" too.
                                scriptContext.LoggedInUser = "Auto User";
                            }
                            log.Info("logged in user is: " + scriptContext.LoggedInUser);

                            // The "$CurrentDate$" marker switches the wording to "has sent". The
                            // configured Value is kept, so every run of this node uses that wording.
                            if (Value == "$CurrentDate$")
                            {
                                log.Info("value in writeToActionsTab is: " + Value);
                                // With the default user, Action "Brochure" and program "Welcome",
                                // this gives "AUTO USER has sent Brochure through script - Welcome
                                // at" followed by the dd MMM yyyy HH:mm:ss time and "UTC".
                                var resolvedActions = scriptContext.LoggedInUser.ToUpper() + " has sent " + Action + " through script - " + scriptContext.ProgramName + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC";
                                log.Info("action is: " + resolvedActions);
                                WriteToActionsTab(resolvedActions, scriptContext);
                            }
                            else
                            {
                                log.Info("value in writeToActionsTab is: " + Value);
                                // For Action "Status" and Value "Closed", the text reads "... has
                                // updated Status to Closed through script - ...", with the user
                                // name upper-cased.
                                var resolvedActions = scriptContext.LoggedInUser.ToUpper() + " has updated " + Action + " to " + Value + " through script - " + scriptContext.ProgramName + " at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss") + " UTC";
                                log.Info("action is: " + resolvedActions);
                                WriteToActionsTab(resolvedActions, scriptContext);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error occurred in ScriptEngineWriteToActionsTab with exception: " + ex);
            }
        }

        /// <summary>
        /// scriptContext.CurrentEnquiry and LoggedInUser must be set, as Execute ensures; otherwise
        /// the resulting exception is caught and logged and no row is written. trDateStamp and
        /// trTimeStamp use local time to the minute, while Execute's sentence carries a UTC time,
        /// so the two can differ by the UTC offset.
        /// </summary>
        public static void WriteToActionsTab(string action, ScriptContext scriptContext)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Info("Entered into WriteToActionsTab");
            try
            {
                if (!string.IsNullOrWhiteSpace(action))
                {
                    log.Info("Action tab entry is: " + action);

                    using (var context = new velbeVoEntities())
                    {
                        log.Info("loggedin user is: " + scriptContext.LoggedInUser);
                        var trackingRecord = new TrackingRecord
                        {
                            trenCode = scriptContext.CurrentEnquiry.enCode,
                            trStatus = "L",
                            trDateStamp = DateTime.Today,
                            trTimeStamp = DateTime.Now.ToString("HH:mm"),
                            trUserCode = scriptContext.LoggedInUser.ToUpper(),
                            trDescription = action
                        };

                        context.TrackingRecords.Add(trackingRecord);
                        context.SaveChanges();
                        log.Info("Saved tracking entry for Actions tab");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("error occurred in WriteToActionsTab method with exception: " + ex);
            }
        }
    }
}
