/*
 * Holds the text of a field-value XML node in FieldValue and logs it when the node is built;
 * Execute only writes a debug line, so the value matters only where FieldValue is read.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;
using System;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineFieldValue : ScriptEngineBaseNode
    {
        public string FieldValue { get; set; }

        public ScriptEngineFieldValue(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");

            // InnerText joins the text of all descendant nodes and is not trimmed, so surrounding
            // whitespace in the XML stays in the value.
            FieldValue = xmlNode.InnerText;
            _log.Info("FieldValue is: " + FieldValue);
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Debug("ScriptEngineFieldValue Start");
        }
    }
}
