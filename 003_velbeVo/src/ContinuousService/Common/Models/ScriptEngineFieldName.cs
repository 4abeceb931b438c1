/*
 * Holds the text of a field-name XML node in FieldName and logs it when the node is built; Execute
 * only writes a debug line, so the value matters only where FieldName is read.
 */
using System;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineFieldName : ScriptEngineBaseNode
    {
        public string FieldName { get; set; }

        public ScriptEngineFieldName(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");

            // InnerText joins the text of all descendant nodes and is not trimmed, so surrounding
            // whitespace in the XML stays in the value.
            FieldName = xmlNode.InnerText;
            _log.Info("FieldName is: " + FieldName);
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            _log.Debug("ScriptEngineFieldName Start");
        }
    }
}
