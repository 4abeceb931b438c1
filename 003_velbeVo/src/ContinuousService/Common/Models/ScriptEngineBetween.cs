/*
 * Narrows or tests enquiries by checking whether a value falls between two bounds, using three
 * operand children: the value first, then the lower bound, then the upper bound. Each operand is
 * turned into text through ResolutionService against the shared ScriptContext. IsTrue answers for
 * one enquiry and supports only the night-stay operand. Execute instead replaces
 * scriptContext.AllEnquiries with a narrower query.
 */
using log4net;
using System;
using System.Linq;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.WindowsService.Services;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineBetween : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        /// <summary>
        /// Defaults to true, so without a Reverse attribute the date filter keeps enquiries outside
        /// the range.
        /// </summary>
        private bool _reverse = true;

        public ScriptEngineBetween(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            var reverse = xmlNode.Attributes?["Reverse"];
            if (reverse != null)
            {
                // Boolean.Parse accepts only "True" or "False" in any letter case; any other value
                // throws here, while the node is being built.
                _reverse = Boolean.Parse(reverse.Value);
            }
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("entered into scriptEngine Between method");

            // Non-operand children are skipped, so "first", "second" and "third" count operands
            // only; fewer than three makes the indexing below throw.
            var childrenOnly = Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();
            
            var fieldValue = new ResolutionService(scriptContext).Resolve(childrenOnly[0].OperandValue);
            logger.Info("fieldValue in scriptEngine Between is: " + fieldValue);
            
            var leftOperand = new ResolutionService(scriptContext).Resolve(childrenOnly[1].OperandValue);
            logger.Info("leftOperand in scriptEngine Between is: " + leftOperand);
            
            var rightOperand = new ResolutionService(scriptContext).Resolve(childrenOnly[2].OperandValue);
            logger.Info("rightOperand in scriptEngine Between is: " + rightOperand);

            // The match is on the raw operand text, not on its resolved value.
            if (childrenOnly[0]?.OperandValue == "$Fivewin$.$NightStay$")
            {
                var actualNightStay = int.Parse(fieldValue);
                var expectedStart = int.Parse(leftOperand);
                var expectedEnd = int.Parse(rightOperand);

                // Both bounds are inclusive here: with bounds 2 and 5, stays of 2 through 5 pass.
                return actualNightStay >= expectedStart && actualNightStay <= expectedEnd;
            }
            // Reached for every other operand, so callers must expect this exception.
            throw new NotSupportedException();
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("entered into scriptEngineBetween");
            try
            {
                var childrenOnly = Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();

                var fieldValue = new ResolutionService(scriptContext).Resolve(childrenOnly[0].OperandValue);
                var leftOperand = new ResolutionService(scriptContext).Resolve(childrenOnly[1].OperandValue);
                var rightOperand = new ResolutionService(scriptContext).Resolve(childrenOnly[2].OperandValue);


                // Here the resolved value is compared against plain field names, unlike the token
                // checked in IsTrue.
                if (fieldValue == "enEDDateLastActioned")
                {
                    // The already-resolved bounds go through ResolutionService a second time
                    // before being parsed as dates.
                    var filterStart = DateTime.Parse(new ResolutionService(scriptContext).Resolve(leftOperand));
                    var filterEnd = DateTime.Parse(new ResolutionService(scriptContext).Resolve(rightOperand));

                    // Reversed keeps enquiries strictly outside the range; otherwise it keeps
                    // those strictly inside, so the boundary dates themselves are dropped in both
                    // cases.
                    if (_reverse)

                        scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enEDDateLastActioned < filterStart || x.enEDDateLastActioned > filterEnd);
                    else
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enEDDateLastActioned > filterStart && x.enEDDateLastActioned < filterEnd);
                }

                if (fieldValue == "NightStay")
                {
                    int? startDays = int.Parse(leftOperand);
                    int? endDays = int.Parse(rightOperand);

                    // Both bounds are exclusive: with bounds 2 and 5, only 3 and 4 nights pass.
                    // Like the date filter, this adds to a deferred query that runs only when
                    // AllEnquiries is enumerated.
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enEDNights > startDays && x.enEDNights < endDays);
                }


            }

            catch (Exception e)
            {
                // A parse failure is logged and swallowed, leaving AllEnquiries as it was before
                // this node.
                logger.Error("error occurred in scriptEngineBetween and the exception is: " + e);
            }
        }
    }
}
