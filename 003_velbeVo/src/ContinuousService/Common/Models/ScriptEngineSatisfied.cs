/*
 * Runs every child node in order for an if-satisfied block, wrapped in start and finish debug
 * logs. There is no catch, so an exception from one child stops the rest and reaches the caller.
 */
using System;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineSatisfied : ScriptEngineBaseNode
    {
        public ScriptEngineSatisfied(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode,saveAuditRecord)
        {
            
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            _logger.Debug("Started Executing If Satisfied Process.");
            foreach (var x in Children)
            {
                x.Execute(scriptContext);
            }
            _logger.Debug("Finished Executing If Satisfied Process.");
        }
    }
}
