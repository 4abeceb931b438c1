/*
 * Runs another named program's stored query from inside a script, but only while the current
 * program is running and not paused. The query name comes from the first ScriptEngineQueryName
 * child. That name selects an active program, whose pgRun flag is set and saved before its query
 * is run with the same ScriptContext, then cleared. Any exception is logged and swallowed.
 */
using System;
using System.Linq;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineExecuteScript : ScriptEngineBaseNode
    {
        public ScriptEngineExecuteScript(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            try
            {
                _log.Info("Entered into ScriptEngineExecuteScript method");
                var db = new velbeVoEntities();

                // Looks up the state of the current program, not the one to be run.
                var programQueries = db.ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                // The run goes ahead only when the running flag is exactly true and the paused
                // flag is not true.
                if (programQueries != null && programQueries.pqIsRunning == true && programQueries.pqIsPaused != true)
                {
                    var queryNameNode = Children.Where(x => x is ScriptEngineQueryName)
                    .Cast<ScriptEngineQueryName>().FirstOrDefault();
                    // Surrounding whitespace is removed before the name is matched.
                    var queryName = queryNameNode?.OperandValue.Trim();
                    if (queryName != null)
                    {
                        _log.Info("Query name is not null and its value is: " + queryName);
                        _log.Info("getting query from queryname");
                        // The name match ignores case and skips inactive programs. The first match
                        // wins.
                        var program = db.Programs.FirstOrDefault(x => x.pgProgramName.ToUpper() == queryName.ToUpper() && x.pgIsActive == true);
                        if (program != null)
                        {
                            // The flag is saved before the nested run, so it is set in the
                            // database while that run is in progress.
                            program.pgRun = true;
                            db.SaveChanges();
                            var query = db.ProgramQueries.FirstOrDefault(x => x.pqProgramId == program.pgId);
                            _log.Info("Id value from programqueries is: " + program.pgId);
                            if (query != null)
                            {
                                var service = new ScriptEngineService();
                                // The nested query gets this same ScriptContext, so anything it
                                // changes there stays visible to the caller.
                                service.ExecuteAutomatedJobs(query.pqQuery, scriptContext);
                                program.pgRun = false;
                                db.SaveChanges();
                            }
                            
                        }
                        else
                        {
                            _log.Info("Invalid query name");
                        }
                    }
                    else
                    {
                        _log.Info("query name is null");
                    }
                    _log.Info("exiting from ScriptEngineExecuteScript method");
                }
                else if (programQueries != null)
                    _log.Info("Exiting from ScriptEngineExecuteScript as the query: " + programQueries.pqProgramId + " is not in running state");
            }
            catch (Exception e)
            {
                _log.Error("Error occurred in ScriptEngineExecuteScript method with exception: " + e);
            }
        }
    }
}
