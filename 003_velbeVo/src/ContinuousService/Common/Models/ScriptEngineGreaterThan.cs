/*
 * Compares two operand children as whole numbers and reports whether the first is larger. Each
 * operand's text is resolved through ResolutionService against the current enquiry.
 */
using System;
using System.Linq;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineGreaterThan : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineGreaterThan(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        /// <summary>
        /// Resolves both operands and discards the results; only IsTrue compares them.
        /// </summary>
        public override void Execute(ScriptContext scriptContext)
        {
            var operands =
                Children.Where(x => x is ScriptEngineOperand)
                    .Cast<ScriptEngineOperand>().ToList();
            new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
            new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into ScriptEngine GreaterThan");
            var operands =
                Children.Where(x => x is ScriptEngineOperand)
                    .Cast<ScriptEngineOperand>().ToList();

            // Exactly two ScriptEngineOperand children are required. Children of other types are
            // ignored in this count.
            if (operands.Count != 2)
            {
                logger.Info("operands count is not equal to two in ScriptEngine GreaterThan node");
                throw new NotImplementedException();
            }

            // Both values are written onto the context that both ResolutionService instances
            // receive, and they stay there after return. DifferenceType gets the second operand's
            // raw text, before resolution.
            scriptContext.CurrentEnquiry = enquiry;
            scriptContext.DifferenceType = operands[1].OperandValue;
            // The left side is the first operand in document order.
            var leftHand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
            logger.Info("leftHand in ScriptEngine GreaterThan: " + leftHand);
            var rightHand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
            logger.Info("rightHand in ScriptEngine GreaterThan: " + rightHand);

            // An empty or whitespace result on either side gives false instead of reaching the
            // conversion.
            if (string.IsNullOrWhiteSpace(leftHand) || string.IsNullOrWhiteSpace(rightHand))
            {
                return false;
            }
            // Non-numeric text throws FormatException here, which is not caught in this method.
            // The order is reversed, written as right < left, which means left > right. For
            // example, left 10 and right 3 returns true.
            return Convert.ToInt32(rightHand) < Convert.ToInt32(leftHand);
        }
    }
}
