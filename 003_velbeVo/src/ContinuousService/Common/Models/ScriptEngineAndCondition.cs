/*
 * Logical AND node of the script engine. Execute runs every child in order, while IsTrue reports
 * whether every child that is an IScriptEngineLogicalNode is true for the enquiry. Non-logical
 * children are ignored when evaluating, and any exception during evaluation is logged and yields
 * false.
 */
using System;
using System.Linq;
using System.Xml;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineAndCondition : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineAndCondition(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            foreach (var node in this.Children)
            {
                node.Execute(scriptContext);
            }
        }
        
        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
         {
            ILog log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Info("Entered into ScriptEngine And Condition");
                // All stops at the first false child, so later children are not evaluated; with no
                // logical children, it returns true.
                return Children.Where(x => x is IScriptEngineLogicalNode).Cast<IScriptEngineLogicalNode>().ToList().All(x => x.IsTrue(enquiry,scriptContext));
            }
            catch (Exception ex)
            {
                log.Error("error occurred in AND condition with exception: "+ex);
            }
            return false;
        }
    }
}
