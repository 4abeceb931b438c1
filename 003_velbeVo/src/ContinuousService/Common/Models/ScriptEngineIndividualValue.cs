/*
 * Holds the text of one XML element as a plain value, collected by a parent into its Operands
 * list. Executing it only logs.
 */
using System;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineIndividualValue : ScriptEngineBaseNode
    {
        public ScriptEngineIndividualValue(System.Xml.XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            // InnerText joins the text of all descendants, so nested elements also add their text.
            // The base constructor has already built child nodes from the same element.
            IndividualValue = xmlNode.InnerText;
            logger.Info("IndividualValue: " + IndividualValue);
        }

        public string IndividualValue { get; set; }
        public override void Execute(ScriptEngine.ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("ScriptEngineIndividualValue");
        }
    }
}
