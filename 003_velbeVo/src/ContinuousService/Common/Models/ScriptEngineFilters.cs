/*
 * Narrows a script context's enquiries and received emails after running its child nodes. It does
 * this only while the program's query row is marked running and not paused. An optional Limit
 * attribute caps how many of each are kept.
 */
using System;
using System.Linq;
using velbeVo.Dal.Models;
using log4net;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineFilters : ScriptEngineBaseNode
    {
        /// <summary>
        /// Stays 0 when the Limit attribute is absent. Execute treats any value of 0 or less as no
        /// limit.
        /// </summary>
        private readonly int _limit;

        public ScriptEngineFilters(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("checking the limit value in script filters");
            var limitNode = xmlNode.Attributes?["Limit"];
            if (limitNode != null)
            {
                // int.Parse throws for non-numeric or empty text, so this constructor fails and
                // the node is not created.
                _limit = int.Parse(limitNode.Value);
                logger.Info("scripts limit value is: " + _limit);
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Debug("Entered into ScriptEngineFilters");
            try
            {
                // A new data context is opened on every call.
                var data = new velbeVoEntities();
                var query = data.ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
                // pqIsRunning must be true, and pqIsPaused may be false or null. When no row
                // matches ProgramId, nothing runs and nothing is logged.
                if (query != null && (query.pqIsRunning == true && query.pqIsPaused != true))
                {
                    logger.Info("Executing ScriptEngineFilters with query id: " + query.pqProgramId);
                    // Children run first, in document order. The filtering below reads the context
                    // only after all of them have finished.
                    foreach (var childNode in Children)
                    {
                        childNode.Execute(scriptContext);
                    }
                    if (_limit > 0)
                    {
                        // Keeps the highest enCode values: a limit of 2 with enCodes 5, 9 and 7
                        // keeps 9 and 7. Distinct runs after Take, so duplicate entries can leave
                        // fewer than _limit items.
                        scriptContext.FilteredEnquiries = scriptContext.AllEnquiries
                            .OrderByDescending(x => x.enCode).Take(_limit).Distinct().ToList();
                        // Emails are ordered the other way and keep the lowest ID values first.
                        scriptContext.FilteredEmails = scriptContext.ReceivedEmails
                            .OrderBy(x => x.ID).Take(_limit).Distinct().ToList();
                        logger.Info("Filtered enquiries count with limit " + _limit + " value is: " +
                                    scriptContext.FilteredEnquiries.Count);

                        // A non-zero VelbevoRef with no results is only logged; execution carries
                        // on with an empty list.
                        if ((scriptContext.VelbevoRef != 0) && (scriptContext.FilteredEnquiries.Count == 0))
                        {
                            logger.Info("User searched for invalid enquiry reference: " + scriptContext.VelbevoRef);
                        }
                    }
                    else
                    {
                        scriptContext.FilteredEnquiries =
                            scriptContext.AllEnquiries.OrderByDescending(x => x.enCode).ToList();
                        // A null ReceivedEmails leaves FilteredEmails null in this branch.
                        scriptContext.FilteredEmails = scriptContext.ReceivedEmails?.OrderBy(x => x.ID).ToList();
                        logger.Info("Filtered enquiries without limit value is: " +
                                    scriptContext.FilteredEnquiries.Count);

                        if ((scriptContext.VelbevoRef != 0) && (scriptContext.FilteredEnquiries.Count == 0))
                        {
                            logger.Info("User searched for invalid enquiry reference: " + scriptContext.VelbevoRef);
                        }
                    }
                    logger.Debug("ScriptEngineFilters Filtered Enquiries = " + scriptContext.FilteredEnquiries.Count);
                    logger.Debug("ScriptEngineFilters end");
                }
                else if (query != null)
                {
                    logger.Info("Exiting from ScriptEngineFilters as the query with id: "+ query.pqProgramId + " is not in running state");
                }
            }
            catch (Exception ex)
            {
                // A failure stops the rest of this method, including one from a child's Execute. A
                // list assigned before the failure keeps its new value.
                logger.Error("Error occurred in ScriptEngineFilters: " + ex);
            }
        }
    }
}
