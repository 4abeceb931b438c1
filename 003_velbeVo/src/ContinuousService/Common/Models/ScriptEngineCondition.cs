/*
 * Wraps a logical test. When asked for a truth value, the condition hands the question to its
 * first child if that child is a logical node. Executing it only logs.
 */
using System.Linq;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineCondition : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineCondition(System.Xml.XmlNode xmlNode, System.Action<string, int> saveAuditRecord): base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("executing ScriptEngineCondition");
        }

        /// <summary>
        /// Only the first child counts. With no children, or a first child that is not a logical
        /// node, the result is true.
        /// </summary>
        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Executing script condition");
            var node = Children.FirstOrDefault() as IScriptEngineLogicalNode;
            if (null == node)
            {
                return true;
            }

            return node.IsTrue(enquiry, scriptContext);
        }
    }
}
