/*
 * Implements a not-equal comparison over two operand children and uses it in two ways. Execute
 * narrows the shared AllEnquiries sequence, and IsTrue answers the comparison for one enquiry.
 * Both resolve operand values through ResolutionService against the current script context, taking
 * the first operand as the left side and the second as the right.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineNotEqual : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineNotEqual(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            // Operands are taken in child order, and unlike IsTrue there is no count check, so
            // with fewer than two operands operands[1] throws.
            List<ScriptEngineOperand> operands =
                   Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();
            var leftOperand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
            var rightOperand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
            // The left operand names the field to filter on. Only enManualStatus and enProgress
            // filter anything; any other name leaves AllEnquiries unchanged.
            if (leftOperand == "enManualStatus")
            {
                // The right operand plays no part for this field; the excluded status is fixed in
                // the code.
                scriptContext.AllEnquiries =
                       scriptContext.AllEnquiries.Where(x => x.enManualStatus != "Urgent Action Required");
            }
            if (leftOperand == "enProgress")
            {
                // Where adds a deferred filter that captures rightOperand, so each Execute call
                // stacks another filter on the sequence.
                scriptContext.AllEnquiries =
                       scriptContext.AllEnquiries.Where(x => x.enProgress != rightOperand);
            }
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into ScriptEngineNotEqual");
            List<ScriptEngineOperand> operands =
                Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();
            if (operands.Count != 2)
            {
                logger.Info("operands count is not equal to two in ScriptEngineNotEqual");
                // Any operand count other than two throws here.
                throw new NotImplementedException();
            }
            var leftHand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
            logger.Info("leftHand in ScriptEngineNotEqual: " + leftHand);
            var rightHand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
            logger.Info("rightHand in ScriptEngineNotEqual: " + rightHand);
            logger.Debug("Left Hand = " + leftHand + ", Right Hand = " + rightHand + ", Current Enquiry = " + enquiry.enCode);
            // The enquiry argument appears only in the log line, so the result depends on what the
            // context resolves, not on the enquiry passed in.
            return leftHand != rightHand;
        }
    }
}
