/*
 * Holds one side of a comparison as raw text, which comparison nodes pass to ResolutionService.
 * Executing it only logs.
 */
using System;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineOperand : ScriptEngineBaseNode
    {
        public ScriptEngineOperand(System.Xml.XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            // InnerText includes text from nested elements and is stored unresolved. The base
            // constructor has already built child nodes from this same element.
            OperandValue = xmlNode.InnerText;
        }

        public string OperandValue { get; set; }

        public override void Execute(ScriptEngine.ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("Enered into ScriptEngineOperand");
            if (this.ScriptEngineFilters.Children != null)
                logger.Info("operand value is: " + this.ScriptEngineFilters.Children);
            logger.Debug("ScriptEngineOperand end");
        }
    }
}
