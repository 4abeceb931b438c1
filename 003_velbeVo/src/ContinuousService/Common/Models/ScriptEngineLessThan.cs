/*
 * Tests whether the first of two operand children is smaller than the second. Both are resolved
 * through ResolutionService and compared as whole numbers.
 */
using System;
using System.Linq;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineLessThan : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineLessThan(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        /// <summary>
        /// Only logs; the comparison happens in IsTrue.
        /// </summary>
        public override void Execute(ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("ScriptEngineLessThan");
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into ScriptEngine LessThan");
            var operands =
                Children.Where(x => x is ScriptEngineOperand)
                    .Cast<ScriptEngineOperand>().ToList();

            // Throws unless there are exactly two ScriptEngineOperand children.
            if (operands.Count != 2)
            {
                logger.Info("operands count is not equal to two in ScriptEngineLessThan");
                throw new NotImplementedException();
            }

            // Both assignments stay on the passed context after return. DifferenceType holds the
            // second operand's unresolved text.
            scriptContext.CurrentEnquiry = enquiry;
            scriptContext.DifferenceType = operands[1].OperandValue;
            var leftHand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
            logger.Info("leftHand in ScriptEngineLessThan: " + leftHand);
            var rightHand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
            logger.Info("rightHand in ScriptEngineLessThan: " + rightHand);
            if (string.IsNullOrWhiteSpace(leftHand) || string.IsNullOrWhiteSpace(rightHand))
            {
                return false;
            }
            // Written as right > left, which means left < right. Left 3 and right 10 gives true,
            // and equal values give false. Non-numeric text makes Convert.ToInt32 throw.
            return Convert.ToInt32(rightHand) > Convert.ToInt32(leftHand);
        }
    }
}
