/*
 * Runs the child nodes of a run block, but only when the program's ProgramQueries row marks it
 * running and not paused. The row is looked up afresh on each call with a new data context, so a
 * pause takes effect on the next Execute. Each child runs in order inside its own try block.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using System;
using System.Linq;
using System.Xml;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineRun : ScriptEngineBaseNode
    {
        public ScriptEngineRun(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            _logger.Info("Entered into ScriptEngineRun");
            // When no row matches ProgramId, the method ends silently without running any child or
            // logging a reason.
            var programQuery = new velbeVo.Dal.Models.velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
            if (programQuery != null)
            {
                // The == true and != true comparisons make a null pqIsRunning count as not running
                // and a null pqIsPaused count as not paused.
                if (programQuery.pqIsRunning == true && programQuery.pqIsPaused != true)
                {
                    _logger.Info("Executing ScriptEngineRun for query id: " + programQuery.pqProgramId);
                    _logger.Debug("Started Executing the Script Engine Service - Run");
                    foreach (var x in Children.ToList())
                    {
                        try
                        {
                            _logger.Debug($"Started Executing the Child of Script Engine Service with Order Number :: {x.OrderNumber}");
                            x.Execute(scriptContext);
                            _logger.Debug($"Fininshed Executing the Child of Script Engine Service with Order Number :: {x.OrderNumber}");
                        }
                        catch (Exception ex)
                        {
                            // A failing child is logged and swallowed, so the children after it
                            // still run.
                            _logger.Error("Error occureed in ScriptEngineRun with exception: " + ex);
                        }
                    }
                    _logger.Debug("Fininshed Executing the Script Engine Service - Run");
                }
                else
                {
                    _logger.Info("Exiting from ScriptEngineRun as the query id: " + programQuery.pqProgramId + " is not in running state");
                }
            }


        }
    }
}
