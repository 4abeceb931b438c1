/*
 * Acts as an OR node in the script tree. IsTrue reports true when any child that is itself a
 * logical node evaluates true, while Execute simply runs every child in order.
 */
using System;
using System.Linq;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System.Xml;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineORCondition : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {

        public ScriptEngineORCondition(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {

        }
        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            _logger.Info("OrScriptEngineCondition");
            foreach (var x in Children)
            {
                x.Execute(scriptContext);
            }
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            _logger.Info("Entered into ScriptEngine OR Condition");
            // Children that are not logical nodes are ignored. Any stops at the first true child,
            // so later children are not evaluated, and having no logical children gives false.
            return Children.Where(x => x is IScriptEngineLogicalNode)
                .Cast<IScriptEngineLogicalNode>().ToList()
                .Any(x => x.IsTrue(enquiry, scriptContext));
        }
    }
}
