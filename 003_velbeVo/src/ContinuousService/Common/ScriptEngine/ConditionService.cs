/*
 * Evaluates an XML condition against a script context: the condition node's first child names the
 * operator, and that child's first and last children hold operand texts, each resolved through
 * ResolutionService before comparison. ExecuteOnConditionService is the entry point, and its
 * callback saves audit records under the context's ProgramId. ConditionService hands an operator
 * resolving to "and" to AndConditionService; otherwise it returns true only for "==" with equal
 * resolved operands.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    public class ConditionService
    {
        public virtual bool CanExecute(XmlNode xmlDocumentFirstChild, ScriptContext scriptContext, Action<string> action)
        {
            // The operator name is itself resolved, so a context value can choose it; "and"
            // matches in any case, whereas "==" below must match exactly.
            var conditionType = new ResolutionService(scriptContext).Resolve(xmlDocumentFirstChild.FirstChild.Name);
            if (String.Equals(conditionType, "and", StringComparison.InvariantCultureIgnoreCase))
            {
                return new AndConditionService().CanExecute(xmlDocumentFirstChild, scriptContext, action);
            }
            string value1 = new ResolutionService(scriptContext).Resolve(xmlDocumentFirstChild.FirstChild.FirstChild.InnerText);
            if (xmlDocumentFirstChild.FirstChild.LastChild != null)
            {
                string value2 = new ResolutionService(scriptContext).Resolve(xmlDocumentFirstChild.FirstChild.LastChild.InnerText);
                if (conditionType == "==")
                {
                    if (value1 == value2)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public class AndConditionService : ConditionService
    {
        public override bool CanExecute(XmlNode xmlDocumentFirstChild, ScriptContext scriptContext, Action<string> action)
        {
            // Compares the resolved operands with ordinal, case-sensitive string equality, without
            // checking the operator name again.
            string value1 = new ResolutionService(scriptContext).Resolve(xmlDocumentFirstChild.FirstChild.FirstChild.InnerText);
            if (xmlDocumentFirstChild.FirstChild.LastChild != null)
            {
                string value2 = new ResolutionService(scriptContext).Resolve(xmlDocumentFirstChild.FirstChild.LastChild.InnerText);
                if (value1 == value2)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public class ExecuteOnConditionService
    {
        public bool CanExecute(XmlNode xmlDocumentFirstChild, ScriptContext scriptContext, Action<string> action)
        {
            // Passes the first child onward, so the node given here must wrap the condition node
            // rather than be it.
            if (new ConditionService().CanExecute(xmlDocumentFirstChild.FirstChild, scriptContext, message =>
                {
                    ScriptEngineService.SaveAuditRecord(message, scriptContext.ProgramId);
                }))
            {
                return true;
            }
            return false;
        }
    }
    public class FilterContext
    {
        public string Filter { get; set; }
        public string CheckPropertyName { get; set; }
        public string CheckPropertyValue { get; set; }
    }
}
