/*
 * Script node that assigns the current enquiry to a user. The constructor reads the EnquiryTo
 * attribute, and Execute resolves that value through ResolutionService against the ScriptContext,
 * then writes the result into CurrentEnquiry.enEDUserAssigned. The enquiry is only changed in
 * memory and is not saved here.
 */
using System;
using System.Xml;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    using velbeVo.ContinuousService.Common.ScriptEngine;

    public class ScriptEngineAssign : ScriptEngineBaseNode
    {
        public string UserAssigned { get; set; }

        public ScriptEngineAssign(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            // When the attribute is absent, UserAssigned stays null and that null is what Execute
            // passes to Resolve.
            if (xmlNode.Attributes?["EnquiryTo"] != null)
            {
                this.UserAssigned = xmlNode.Attributes["EnquiryTo"].Value;
                log.Info("UserAssigned value in ScriptEngineAssign is: " + this.UserAssigned);
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            ILog log = LogManager.GetLogger("ScriptsLog");
            try
            {
                log.Info("enterning into ScriptEngineAssign");
                ResolutionService resolutionService = new ResolutionService(scriptContext);
                string userAssigned = resolutionService.Resolve(this.UserAssigned);
                // A null or empty resolution leaves any existing assignment unchanged. Errors are
                // logged and swallowed, so the script carries on.
                if (!string.IsNullOrEmpty(userAssigned))
                {
                    log.Info("user value is: "+userAssigned);
                    scriptContext.CurrentEnquiry.enEDUserAssigned = userAssigned;
                    log.Info("Assigning to user: " + userAssigned + " for enquiry reference " + scriptContext.CurrentEnquiry.enCode);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occurred in ScriptEngineAssign method with exception: "+ex);
            }
        }
 
    }
}
