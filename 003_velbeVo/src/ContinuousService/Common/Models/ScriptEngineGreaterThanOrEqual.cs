/*
 * Decides whether the left operand is greater than or equal to the right one, after both are
 * resolved through ResolutionService and read as integers. IsTrue requires exactly two operand
 * children. Before resolving, it writes the enquiry and the second operand's raw text into the
 * shared ScriptContext. Execute resolves both operands and discards the results.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;
using System;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineGreaterThanOrEqual : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineGreaterThanOrEqual(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var nativeChildren = Children.Where(x => x is ScriptEngineOperand)
                   .Cast<ScriptEngineOperand>().ToList();

            // The resolved values are not used, so any effect comes only from Resolve itself.
            var lhs = new ResolutionService(scriptContext).Resolve(nativeChildren[0].OperandValue);
            var rhs = new ResolutionService(scriptContext).Resolve(nativeChildren[1].OperandValue);
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Info("Entered into ScriptEngine GreaterThanOrEqual");

            var nativeChildren = Children.Where(x => x is ScriptEngineOperand)
                .Cast<ScriptEngineOperand>().ToList();

            if (nativeChildren.Count != 2)
            {
                _log.Info("operands count is not equal to two in ScriptEngine GreaterThanOrEqual node");
                // This is not caught here, so a node with the wrong number of operands throws to
                // the caller.
                throw new NotImplementedException();
            }

            // These context fields are set before resolving and stay set after the call returns.
            scriptContext.CurrentEnquiry = enquiry;
            scriptContext.DifferenceType = nativeChildren[1].OperandValue;

            var lhs = new ResolutionService(scriptContext).Resolve(nativeChildren[0].OperandValue);
            _log.Info("leftHand in ScriptEngine GreaterThanOrEqual is: " + lhs);

            var rhs = new ResolutionService(scriptContext).Resolve(nativeChildren[1].OperandValue);
            _log.Info("rightHand in ScriptEngine GreaterThanOrEqual is: " + rhs);

            // If either side resolves to blank, the result is false instead of a conversion error.
            if (string.IsNullOrWhiteSpace(lhs) || string.IsNullOrWhiteSpace(rhs))
            {
                return false;
            }
            // Convert.ToInt32 throws on text such as "3.5". Example: lhs "10" and rhs "7" give 7
            // <= 10, which is true, and equal values also give true.
            var rightHs = Convert.ToInt32(rhs);
            var leftHs = Convert.ToInt32(lhs);
            return rightHs <= leftHs;
        }
    }
}
