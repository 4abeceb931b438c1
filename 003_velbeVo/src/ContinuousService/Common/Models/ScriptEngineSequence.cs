/*
 * Runs a node's children one after another in ascending OrderNumber, all sharing one
 * ScriptContext, so state set by one child is visible to the next.
 */
using System;
using System.Linq;
using System.Xml;

using velbeVo.ContinuousService.Common.ScriptEngine;

using log4net;


namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineSequence : ScriptEngineBaseNode
    {
        public ScriptEngineSequence(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var log = LogManager.GetLogger("ScriptsLog");
            log.Debug("ScriptEngineSequence start");
            // OrderBy is stable, so children with equal OrderNumber keep their Children order; a
            // throwing child stops the rest.
            var children = Children.ToList().OrderBy(x => x.OrderNumber).ToList();
            foreach (IScriptEngineNode child in children)
            {
                child.Execute(scriptContext);
            }
            log.Debug("ScriptEngineSequence end");
        }
    }
}
