/*
 * Turns a program's XML text into a tree of script engine nodes and runs it.
 * ConvertProgramXmlToScriptEngineObjectModel parses the text and hands the root element to
 * ConvertXmlNodeToScriptEngineNode. That method picks a node class by element name and gives each
 * one SaveAuditRecord as its audit callback. ExecuteAutomatedJobs first checks that the program's
 * ProgramQueries row is running and not paused, then builds the tree and executes it against the
 * supplied ScriptContext. SaveAuditRecord writes one ProgramAudits row per message, the table
 * RunSchedularService reads to find a program's last run.
 */
using velbeVo.ContinuousService.Common.Models;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using Microsoft.Exchange.WebServices.Data;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    public class ScriptEngineService
    {
        /// <summary>
        /// Converts the program XML to script engine object model.
        /// </summary>
        /// <param name="programXml">The program XML.</param>
        public static IScriptEngineNode ConvertProgramXmlToScriptEngineObjectModel(string programXml)
        {
            XmlDocument document = new XmlDocument();
            // LoadXml throws on malformed text and nothing in this method catches it, so that
            // exception reaches the caller; only errors raised while building nodes are caught in
            // the conversion method.
            document.LoadXml(programXml);

            if (document.DocumentElement != null)
            {
                // Only the root element is passed on; this method itself does not walk the child
                // nodes.
                return ConvertXmlNodeToScriptEngineNode(document.DocumentElement);
            }

            return null;
        }

        /// <summary>
        /// Returns null for comment and text nodes, for any unrecognised element name and when a
        /// node constructor throws, so callers must treat null as "no node".
        /// </summary>
        public static IScriptEngineNode ConvertXmlNodeToScriptEngineNode(XmlNode programNode)
        {
            ILog scriptsLogger = LogManager.GetLogger("ScriptsLog");

            try
            {
                scriptsLogger.Debug("Converting the Xml node to script engine node - " + programNode.Name);

                // Comment and text nodes carry no instruction and are skipped here. Other
                // non-element kinds, such as whitespace or CDATA, fall through and end as null
                // because their names (for example "#whitespace") match none of the checks.
                if (programNode.NodeType == XmlNodeType.Comment || programNode.NodeType == XmlNodeType.Text)
                {
                    return null;
                }

                // Each check is an exact, case-insensitive match on the whole element name, so
                // "run" and "RUN" both land here. Pairs such as GreaterThan and
                // GreaterThanOrEqual, or Equals and NotEquals, cannot shadow each other whatever
                // their order.
                if (string.Equals(programNode.Name, "Run", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Every node type receives the same static SaveAuditRecord as its audit
                    // callback, so all audit writes from a script go through one ProgramAudits
                    // writer.
                    return new ScriptEngineRun(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "RunForEachEnquiry", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineRunForEachEnquiry(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "RunForEachNewEmailReceived", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineRunForEachNewEmailReceived(programNode,SaveAuditRecord);
                }
                if (string.Equals(programNode.Name, "Schedule", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineSchedule(programNode, SaveAuditRecord);
                }


                if (string.Equals(programNode.Name, "Continuous", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineContinuous(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "ExecuteOnCondition", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineExecuteOnCondition(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Condition", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineCondition(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Equals", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineEqual(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Between", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineBetween(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Filters", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineFilters(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Satisfied", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineSatisfied(programNode, SaveAuditRecord);
                }
                if (string.Equals(programNode.Name, "NotSatisfied", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineNotSatisfied(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "SendMail", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineSendMail(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "IndividualValue", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineIndividualValue(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "LessThan", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineLessThan(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "GreaterThan", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineGreaterThan(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Or", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineORCondition(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "And", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineAndCondition(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Operand", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineOperand(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Sequence", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineSequence(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Update", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineUpdate(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "NotEquals", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineNotEqual(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "CheckAvailability", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineCheckAvailability(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Assign", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineAssign(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "WriteToLog", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineWriteToLog(programNode, SaveAuditRecord);
                }

                // Unlike the other checks, this one compares with the current culture, so its case
                // folding follows the running thread's culture settings.
                if (string.Equals(programNode.Name, "ExecuteScript", StringComparison.CurrentCultureIgnoreCase))
                {
                    return new ScriptEngineExecuteScript(programNode, SaveAuditRecord);
                }
                
                if (string.Equals(programNode.Name, "QueryName", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineQueryName(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "CreateNewEnquiry", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineCreateNewEnquiry(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Value", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineValue(programNode, SaveAuditRecord);
                }
                if (string.Equals(programNode.Name, "FieldValue", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineFieldValue(programNode, SaveAuditRecord);
                }
                if (string.Equals(programNode.Name, "Details", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineDetails(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "FieldName", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineFieldName(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "Iterate", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineIterate(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "WriteToActionsTab", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineWriteToActionsTab(programNode, SaveAuditRecord);
                }

                if (string.Equals(programNode.Name, "GreaterThanOrEqual", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineGreaterThanOrEqual(programNode, SaveAuditRecord);
                }

                // The XML name and the class name differ here, so a search for
                // "ProcessMultipleBookings" will not find the class that handles it.
                if(string.Equals(programNode.Name, "ProcessMultipleBookings", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineProcessFivewinEntries(programNode, SaveAuditRecord);
                }

                if(string.Equals(programNode.Name, "ExcludeDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineExcludeDate(programNode, SaveAuditRecord);
                }

                // Last recognised name; an element not listed above passes every check and falls
                // out of the try block to the null return.
                if (string.Equals(programNode.Name, "DuplicateEnquiry", StringComparison.InvariantCultureIgnoreCase))
                {
                    return new ScriptEngineDuplicateEnquiry(programNode, SaveAuditRecord);
                }
            }
            catch (Exception ex)
            {
                // A constructor failure is logged and turned into null, so one bad element does
                // not throw out of this method.
                scriptsLogger.Error("error occurred in ConvertXmlNodeToScriptEngineNode with exception: "+ ex);
            }

            // Reached both for unknown names and after a logged exception; only the error log
            // entry tells the two cases apart.
            return null;
        }

        /// <summary>
        /// Executes the automated jobs.
        /// </summary>
        /// <param name="programXml">The program XML.</param>
        /// <param name="scriptContext">The script context.</param>
        public ScriptContext ExecuteAutomatedJobs(string programXml, ScriptContext scriptContext)
        {
            ILog scriptsLog = LogManager.GetLogger("ScriptsLog");

            // Start and finish times are logged in UTC, while audit rows store local time.
            scriptsLog.Info("Entered into Executing AutomatedJobs at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));

            //Executing query...
            velbeVoEntities velbeVoEntities = new velbeVoEntities();

            // Only the first ProgramQueries row whose pqProgramId equals the context's ProgramId
            // is consulted; with no such row nothing runs and null is returned.
            var dbQuery = velbeVoEntities.ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);

            if (dbQuery != null)
            {
                // Make sure the Program Query is still active..
                // If sub-systems stop it, this code does no execute so effectively
                // says "i have stopped execution"...

                if (dbQuery.pqIsRunning == true && dbQuery.pqIsPaused != true)
                {
                    // Reached only when pqIsRunning is true and pqIsPaused is false or null; a
                    // null pqIsRunning counts as stopped, so a query can be halted by changing its
                    // row between calls.
                    scriptsLog.Info("started executing ExecuteAutomatedJobs");

                    // This is the entry point of the Automated Script Engine without a trigger...
                    IScriptEngineNode node = ConvertProgramXmlToScriptEngineObjectModel(programXml);
                    // The XML is parsed again on every call. Execute works directly on the
                    // caller's ScriptContext, so changes made by the nodes show up in the object
                    // returned below.
                    node.Execute(scriptContext);
                    scriptsLog.Info("Finished executing AutomatedJobs at " + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                    // Returns the same instance that was passed in, not a clone made with
                    // ScriptContext.Clone.
                    return scriptContext;
                }
                else
                {
                    scriptsLog.Info("Exiting from ExecuteAutomatedJobs as the query with id: " + dbQuery.pqProgramId + " is not in running status");
                }
            }

            // Null tells the caller that nothing ran, both for a missing query row and for a
            // stopped or paused query.
            return null;
        }

        /// <summary>
        /// Static, so it can be passed as a method group to every node constructor. It opens its
        /// own short-lived context for each message, separate from ScriptContext.VelbeVoEntities.
        /// </summary>
        public static void SaveAuditRecord(string message, int programId)
        {
            ILog scriptsLogger = LogManager.GetLogger("ScriptsLog");

            scriptsLogger.Info("Entering into SaveAuditRecord method");

            try
            {
                scriptsLogger.Debug("Entered into Save Audit Record Method");

                using (velbeVoEntities context = new velbeVoLazyDisabledEntities())
                {
                    // Only the description, creation date and program id are set. paCreatedDate
                    // uses local DateTime.Now, the same clock that RunSchedule's DateTime.Today
                    // comparison uses.
                    var audit = new ProgramAudit
                    {
                        paDescription = message,
                        paCreatedDate = DateTime.Now,
                        paProgramId = programId
                    };

                    context.ProgramAudits.Add(audit);

                    // Saved immediately, one round trip per message, so each audit row is stored
                    // even if a later step of the script fails.
                    context.SaveChanges();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so an audit problem never stops script
                // execution, but that message is then not stored.
                scriptsLogger.Error("Error occurred while saving audit record: "+ exception?.ToString());
            }
        }
    }
}
