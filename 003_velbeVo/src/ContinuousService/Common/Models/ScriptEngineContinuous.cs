/*
 * Runs only the first child node against the context and then sets ScriptContext.ContinuousRun to
 * true. The flag is set even when the node has no children.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;
using System;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineContinuous : ScriptEngineBaseNode
    {
        public ScriptEngineContinuous(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var child = Children.FirstOrDefault();
            LogManager.GetLogger("ScriptsLog").Debug("Executing ScriptEngine Continuous.");
            child?.Execute(scriptContext);
            scriptContext.ContinuousRun = true;
        }
    }
}
