/*
 * Updates one column of one table for the current script context when the program is running. It
 * hands the TableName, ColumnName and ValueToBeUpdated attributes to
 * UpdateService.UpdateEnquiryStatus, together with the audit delegate from the base node. The
 * program's running state is reread from ProgramQueries on each call, and every exception is
 * logged and swallowed.
 */
using log4net;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System;
using System.Linq;

using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineUpdate : ScriptEngineBaseNode
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string ValueToBeUpdated { get; set; }

        /// <summary>
        /// Any of the three attributes that is absent stays null and is passed to the update
        /// service as null.
        /// </summary>
        public ScriptEngineUpdate(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["TableName"] != null)
            {
                TableName = xmlNode.Attributes["TableName"].Value;
            }

            if (xmlNode.Attributes?["ColumnName"] != null)
            {
                ColumnName = xmlNode.Attributes["ColumnName"].Value;
            }

            if (xmlNode.Attributes?["ValueToBeUpdated"] != null)
            {
                ValueToBeUpdated = xmlNode.Attributes["ValueToBeUpdated"].Value;
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                _logger.Info("Entered into ScriptEngineUpdate method");
                var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                // With no ProgramQueries row for ProgramId, nothing is updated and nothing is
                // logged.
                if (programQuery != null)
                {
                    // A null pqIsRunning counts as not running and a null pqIsPaused as not
                    // paused, as in the other running-state checks.
                    if (programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                    {
                        var updateService = new Services.UpdateService();
                        updateService.UpdateEnquiryStatus(scriptContext, SaveAuditRecord, TableName, ColumnName, ValueToBeUpdated);
                        _logger.Debug("Fininshed Executing the Script Engine Update Table.");
                    }
                    else
                    {
                        _logger.Info("Exiting from ScriptEngineUpdate as the program query with id: " + programQuery.pqProgramId + " is not in running state");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("error occurred in ScriptEngineUpdate with exception: " + ex);
            }
        }
    }
}
