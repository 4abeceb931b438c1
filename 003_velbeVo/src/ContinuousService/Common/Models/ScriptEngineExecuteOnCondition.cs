/*
 * Runs one of two branches for the current enquiry, each on a cloned context: the Satisfied child
 * when the condition child holds, and the NotSatisfied child otherwise.
 */
using System;
using System.Linq;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineExecuteOnCondition: ScriptEngineCondition
    {
        public ScriptEngineExecuteOnCondition(System.Xml.XmlNode xmlNode, System.Action<string, int> saveAuditRecord): base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptEngine.ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Debug("Started Executing the Script Engine Execute On Condition");
                // Any child of type ScriptEngineCondition matches, including a nested
                // ScriptEngineExecuteOnCondition, because it derives from that class. The first
                // one in document order wins.
                var condition =
                                Children.Where(x => x is ScriptEngineCondition)
                                    .Cast<ScriptEngineCondition>().FirstOrDefault();
                // With no condition child, the Satisfied branch runs. IsTrue gets scriptContext
                // itself, so values it writes, such as DifferenceType, stay on it.
                if (condition == null || condition.IsTrue(scriptContext.CurrentEnquiry, scriptContext))
                {
                    logger.Debug("ScriptEngine Execute On Condition = Satisfied for Enquiry = " + scriptContext.CurrentEnquiry.enCode );
                    // The branch runs on the object that Clone returns, not on scriptContext. If
                    // that object is not a ScriptContext, no branch runs, and a missing branch
                    // child is skipped by ?..
                    var contextToSend = scriptContext.Clone() as ScriptEngine.ScriptContext;
                    if (contextToSend != null)
                    {
                        ScriptEngineSatisfied?.Execute(contextToSend);
                    }
                }
                else
                {
                    logger.Debug("ScriptEngine Execute On Condition = Not Satisfied for Enquiry = " + scriptContext.CurrentEnquiry.enCode );
                    var contextToSend = scriptContext.Clone() as ScriptEngine.ScriptContext;
                    if (contextToSend != null)
                    {
                        ScriptEngineNotSatisfied?.Execute(contextToSend);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the condition or from either branch stop here and are logged, so
                // this node's caller carries on.
                logger.Error("Error occurred in ScriptEngineExecuteOnCondition method with exception: " + ex);
            }
        }
    }
}
