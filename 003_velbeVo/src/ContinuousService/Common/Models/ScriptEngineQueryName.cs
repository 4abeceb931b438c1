/*
 * Holds the text content of its XML element as OperandValue, read once in the constructor; Execute
 * only writes a log line and does nothing else.
 */
using log4net;
using velbeVo.ContinuousService.Common.ScriptEngine;
using System;

using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineQueryName : ScriptEngineBaseNode
    {
        public string OperandValue { get; set; }

        public ScriptEngineQueryName(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("entered into ScriptEngineQueryName method");
            // InnerText joins all nested text, so any child markup inside the element ends up
            // merged into one operand string.
            OperandValue = xmlNode.InnerText;
            logger.Info("operand value inside QueryName tag is " + OperandValue);
        }

        public override void Execute(ScriptContext scriptContext)
        {
            log4net.LogManager.GetLogger("ScriptsLog").Info("entered into ScriptEngineQueryName method");
        }
    }
}
