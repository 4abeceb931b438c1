/*
 * Gates the creation of new enquiries behind a token and the running state of the program query.
 * It then runs each ScriptEngineDetails child in order. When the token is missing or wrong, it
 * writes an audit record through ScriptEngineService, which names the logged-in user. That user
 * falls back to "Auto User" when none is set.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;
using System;
using System.Configuration;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineCreateNewEnquiry : ScriptEngineBaseNode
    {
        public ScriptEngineCreateNewEnquiry(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["Token"] != null)
            {
                this.Token = xmlNode.Attributes["Token"].Value;
            }
        }
        public string Token { get; set; }
        public override void Execute(ScriptContext scriptContext)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("checking token value in ScriptEngineCreateNewEnquiry method");

            if (scriptContext.LoggedInUser== null)
            {
                // This is set before the token checks so that the audit messages below always have
                // a name to show.
                scriptContext.LoggedInUser = "Auto User";
            }
            if (!string.IsNullOrEmpty(this.Token))
            {
                // If the ScriptToken setting is absent, it is null and no non-empty token can
                // match it, so the request takes the invalid-token branch.
                if (this.Token == ConfigurationManager.AppSettings["ScriptToken"])
                {
                    logger.Info("Entered into ScriptEngineCreateNewEnquiry method");
                    // A fresh entities context is used for this lookup. When no program query
                    // exists, none of the branches below is taken, nothing runs and nothing is
                    // logged.
                    var programQuery = new velbeVoEntities().ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                    if (programQuery != null && programQuery.pqIsRunning== true && programQuery.pqIsPaused != true)
                    {
                        logger.Info("Executing ScriptEngineCreateNewEnquiry with program query id: " + programQuery.pqProgramId);
                        // Only ScriptEngineDetails children are run; children of any other kind
                        // are ignored.
                        var children = Children.Where(x => x is ScriptEngineDetails).ToList();

                        logger.Debug("Started Executing the ScriptEngineCreateNewEnquiry");
                        foreach (var child in children)
                        {
                            // Each child has its own try, so one child failing is logged and the
                            // remaining children still run.
                            try
                            {
                                logger.Debug($"Started Executing Filtering - the Child of Script Engine Service with Order Number :: {child.OrderNumber}");
                                child.Execute(scriptContext);
                                logger.Debug($"Fininshed Executing Filtering - the Child of Script Engine Service with Order Number :: {child.OrderNumber}");
                            }
                            catch (Exception ex)
                            {
                                logger.Error("error occurred in ScriptEngineCreateNewEnquiry method with exception: " + ex);
                            }
                        }
                    }
                    else if (programQuery != null)
                    {
                        logger.Info("Exiting from ScriptEngineCreateNewEnquiry as the program query: " + programQuery.pqProgramId + " is not in running state");
                        return;
                    }
                }
                else
                {
                    logger.Info("Invalid token value in ScriptEngineCreateNewEnquiry" + " by " + scriptContext.LoggedInUser);
                    ScriptEngineService.SaveAuditRecord("Invalid token is provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
                    return;
                }
            }
            else
            {
                logger.Info("Token value is not provided in ScriptEngineCreateNewEnquiry method" + " by " + scriptContext.LoggedInUser);
                ScriptEngineService.SaveAuditRecord("Token value is not provided by " + scriptContext.LoggedInUser, scriptContext.ProgramId);
            }
        }
    }
}
