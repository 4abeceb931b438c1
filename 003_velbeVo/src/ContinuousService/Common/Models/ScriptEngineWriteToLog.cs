using System;
using System.Linq;
using System.Xml;
using log4net;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;

namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Script node that logs a column change to "ScriptsLog" and adds a ProgramAudit row, but only
    /// while the program's query is running and not paused.
    /// </summary>
    public class ScriptEngineWriteToLog : ScriptEngineBaseNode
    {
        private string ColumnName { get; set; }
        private string ColumnBeforeUpdate { get; set; }
        private string UpdatedColumnValue { get; set; }
        /// <summary>
        /// Each attribute is optional. A missing one leaves its property null, which appears as
        /// empty text in the message.
        /// </summary>
        public ScriptEngineWriteToLog(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["ColumnBeforeUpdate"] != null)
            { ColumnBeforeUpdate = xmlNode.Attributes["ColumnBeforeUpdate"].Value; }

            if (xmlNode.Attributes?["UpdatedColumnValue"] != null)
            { UpdatedColumnValue = xmlNode.Attributes["UpdatedColumnValue"].Value; }

            if (xmlNode.Attributes?["ColumnName"] != null)
            { ColumnName = xmlNode.Attributes["ColumnName"].Value; }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("Entered into ScriptEngine WriteToLog");
                var resolutionService = new ResolutionService(scriptContext);
                var valueBeforeUpdate = resolutionService.Resolve(ColumnBeforeUpdate);
                // The marker is overwritten on the property itself, so if this node executes again
                // it reuses the first run's time.
                if (UpdatedColumnValue == "$CurrentDate$")
                {
                    UpdatedColumnValue = DateTime.Now.ToString();
                }
                // This is read through a new context, separate from scriptContext.VelbeVoEntities
                // where the audit is saved. If no row matches, nothing is logged or saved.
                var query = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                if (query != null)
                {
                    // A null running flag counts as not running, and a null paused flag counts as
                    // not paused.
                    if (query.pqIsRunning == true && query.pqIsPaused != true)
                    {
                        string message;
                        logger.Info("started executing ScriptEngineWriteToLog");
                        ProgramAudit programAudit;
                        // Only a single space means no prior value and drops the "from" part. An
                        // empty or null resolved value still takes the "from" form.
                        if (valueBeforeUpdate == " ")
                        {
                            // The default is written back to the context, so later nodes also see
                            // "Auto User".
                            if (scriptContext.LoggedInUser == null)
                            {
                                scriptContext.LoggedInUser = "Auto User";
                            }
                            // The log message carries a time, while the audit description omits it
                            // because paCreatedDate stores it.
                            message = scriptContext.LoggedInUser.ToUpper() + " has updated the column " + ColumnName + " to " + UpdatedColumnValue +
                                      " for enquiry " + scriptContext.CurrentEnquiry.enCode + " at " + DateTime.Now;
                            programAudit = new ProgramAudit()
                            {
                                paDescription = scriptContext.LoggedInUser.ToUpper() + " has updated the column " + ColumnName + " to " + UpdatedColumnValue +
                                                " for enquiry " + scriptContext.CurrentEnquiry.enCode,
                                paCreatedDate = DateTime.Now,
                                paProgramId = scriptContext.ProgramId
                            };
                            scriptContext.Message = message;
                            scriptContext.VelbeVoEntities.ProgramAudits.Add(programAudit);
                            // Saving the shared context also commits any pending changes made by
                            // earlier nodes.
                            scriptContext.VelbeVoEntities.SaveChanges();
                            logger.Info(message);

                        }
                        else
                        {
                            if (scriptContext.LoggedInUser == null)
                            {
                                scriptContext.LoggedInUser = "Auto User";
                            }
                            message = scriptContext.LoggedInUser.ToUpper() + " has updated the column " + ColumnName + " from " + valueBeforeUpdate + " to " +
                                      UpdatedColumnValue + " for enquiry " + scriptContext.CurrentEnquiry.enCode + " at " + DateTime.Now;
                            programAudit = new ProgramAudit()
                            {
                                paDescription = scriptContext.LoggedInUser.ToUpper() + " has updated the column " + ColumnName + " from " + valueBeforeUpdate + " to " +
                                                UpdatedColumnValue + " for enquiry " + scriptContext.CurrentEnquiry.enCode,
                                paCreatedDate = DateTime.Now,
                                paProgramId = scriptContext.ProgramId
                            };
                            scriptContext.Message = message;
                            scriptContext.VelbeVoEntities.ProgramAudits.Add(programAudit);
                            scriptContext.VelbeVoEntities.SaveChanges();
                            logger.Info(message);
                        }
                    }
                    else
                        logger.Info("Exiting from ScriptEngineWriteToLog as the query id: " + query.pqProgramId + " is not in running state");
                }
            }
            catch (Exception e)
            {
                // An error stops only this node. It is logged and not rethrown.
                logger.Error("Error occurred in ScriptEngineWriteToLog with exception: " + e);
            }
        }
    }
}
