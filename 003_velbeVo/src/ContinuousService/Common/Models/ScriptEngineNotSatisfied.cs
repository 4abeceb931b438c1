/*
 * Runs its children in order as the branch taken when a condition does not hold.
 */
using System;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineNotSatisfied : ScriptEngineBaseNode
    {
        public ScriptEngineNotSatisfied(System.Xml.XmlNode xmlNode, Action<string, int> saveAuditRecord) :
            base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptEngine.ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("Started Executing If Satisfied Process.");
            // Runs in document order, not by OrderNumber. There is no catch here, so a child's
            // exception stops the remaining children and passes to the caller.
            foreach (var childNode in Children)
            {
                childNode.Execute(scriptContext);
            }
            logger.Debug("Finished Executing If Satisfied Process.");
        }
    }
}
