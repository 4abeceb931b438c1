/*
 * Runs stored "programs", which are XML scripts held in ProgramQuery rows, through the script
 * engine and writes each program's next run date back to its row. Run and RunPrograms are the
 * public entry points: they load the query rows that are flagged to run, build a ScriptContext for
 * each one, execute it, and update pqNextRunDate only when the script reports it can run now. The
 * private helpers cover a separate enquiry-arrival flow. It reads SCHEDULE attributes and
 * Condition/SendMail elements from the query XML, loads action-required enquiries, picks an email
 * template by source, stores EmailSend rows, marks each enquiry urgent and reindexes it in Solr.
 * Most helpers open their own data context, record outcomes as ProgramAudit rows, and catch and
 * log their own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using velbeVo.Common;
using velbeVo.ContinuousService.Common.Entities;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using System.Data.Entity;
using velbeVo.SearchLibrary.Solr.Entities;
using CommonServiceLocator;
using SolrNet;
using SourceService = velbeVo.Dal.Services.SourceService;
using velbeVo.WindowsService.Services;

namespace velbeVo.ContinuousService.Common.Services
{
    /// <summary>
    /// Holds no instance state, so a new instance can call Run or RunPrograms as it likes. The
    /// static helpers can also be chained without an instance.
    /// </summary>
    public class ProgramSchedularService
    {
        /// <summary>
        /// Set from the service locator in RunTodayArrivalSchedule just before each enquiry is
        /// reindexed. Because the field is static, all instances share it.
        /// </summary>
        private static ISolrOperations<EnquirySolrEntity> _solr;

        /// <summary>
        /// Runs every program whose query is initialized and not paused, all in one data context.
        /// Each program is marked as running while its script executes and unmarked afterwards,
        /// even if the script throws.
        /// </summary>
        public void Run()
        {
            try
            {
                LoggingManager.Debug("Entered into Program Schedular Service Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Debug("Getting program queries");

                    // A row with an unset pqRunIntialized is excluded, because only true passes. A
                    // pause flag that is anything but true lets the row through.
                    List<ProgramQuery> programQueries = dataContext.ProgramQueries.Where(x => x.pqRunIntialized == true && x.pqIsPaused != true).ToList();

                    LoggingManager.Debug("Program Queries Count : " + programQueries.Count);

                    if (programQueries.Any())
                    {
                        LoggingManager.Debug("program queries count : " + programQueries.Count);

                        foreach (var programQuery in programQueries)
                        {
                            // This is an unexecuted query over the shared context, so the script
                            // engine can filter it further before anything is loaded.
                            IQueryable<Enquiry> allEnquiries = dataContext.Enquiries;
                            // A query row whose program id matches no Programs row is skipped
                            // silently: no flag is set and its next run date is not touched.
                            var program = dataContext.Programs.FirstOrDefault(x => x.pgId == programQuery.pqProgramId);

                            if (program != null)
                            {
                                // Saving at once stores the running state before the script
                                // starts, rather than only when the context is saved again after
                                // the script.
                                program.pgRun = true;
                                dataContext.SaveChanges();

                                var programName = program.pgProgramName;

                                LoggingManager.Info($"started executing script {programName} at {DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss")}");

                                try
                                {
                                    if (programQuery.pqProgramId.HasValue)
                                    {
                                        // NextRunDate falls back to DateTime.MinValue when the row
                                        // has no date. Unlike RunPrograms, CurrentProgramQuery is
                                        // left null here, so the script engine gets the program
                                        // only through ProgramId and the shared context.
                                        var scriptContext = new ScriptContext()
                                        {
                                            ProgramId = programQuery.pqProgramId.Value,
                                            CurrentProgramQuery = null,
                                            NextRunDate = programQuery.pqNextRunDate ?? DateTime.MinValue,
                                            AllEnquiries = allEnquiries,
                                            VelbeVoEntities = dataContext,
                                            ProgramName = programName
                                        };
                                        // The query of program queries above already requires this flag to be true.
                                        if (programQuery.pqRunIntialized != null)
                                        {
                                            scriptContext.RunInitialized = programQuery.pqRunIntialized.Value;
                                        }

                                        var scriptEngineService = new ScriptEngineService();
                                        // The engine writes its verdict back into scriptContext.
                                        // It sets CanExecutableNow and UpdatedNextRunDate, which
                                        // are read on the next line.
                                        scriptEngineService.ExecuteAutomatedJobs(programQuery.pqQuery, scriptContext);
                                        if (scriptContext.CanExecutableNow)
                                        {
                                            // This is persisted by the SaveChanges after the catch in
                                            // the same context. When the script reports it cannot run now,
                                            // the next run date stays unchanged.
                                            programQuery.pqNextRunDate = scriptContext.UpdatedNextRunDate;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Catching here, inside the loop, makes sure pgRun is reset
                                    // and the later programs still run when one script fails.
                                    LoggingManager.Error($"Error occurred while executing script {programName}: " + ex);
                                }

                                // This SaveChanges also stores any pqNextRunDate change made
                                // above, because both entities are tracked by the same context.
                                program.pgRun = false;
                                dataContext.SaveChanges();

                                LoggingManager.Info(
                                    $"Finished executing script {programName}" +
                                    DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss"));
                            }
                        }
                    }
                    else
                    {
                        LoggingManager.Info("No program schedules exist to run.");
                    }
                }
            }
            catch (Exception exception)
            {
                // Only failures outside a script land here, such as the initial load or one of the
                // SaveChanges calls. Such a failure ends the whole run, so the programs after it
                // in the list are not processed.
                LoggingManager.Error("Error occurred while getting program queries / converting into xmls: " + exception);
            }
        }

        /// <summary>
        /// A second entry point. It parses each query's XML into the script object model and
        /// executes the root node directly, without going through ExecuteAutomatedJobs. It does not
        /// touch pgRun, and it does not skip paused rows.
        /// </summary>
        public void RunPrograms()
        {
            try
            {
                LoggingManager.Debug("Entered into Program Schedular Service Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Debug("Getting program queries");

                    // Unlike Run, there is no pause filter, so paused programs also execute here.
                    List<ProgramQuery> programQueries = dataContext.ProgramQueries.Where(x => x.pqRunIntialized == true).ToList();

                    if (programQueries.Any())
                    {
                        LoggingManager.Debug("program queries count : " + programQueries.Count);

                        foreach (var programQuery in programQueries)
                        {
                            // A missing next run date becomes DateTime.MinValue, the earliest
                            // possible date.
                            DateTime? nextRunDate = programQuery.pqNextRunDate ?? DateTime.MinValue;
                            var scriptContext = new ScriptContext();
                            scriptContext.CurrentProgramQuery = programQuery;
                            // Throws when pqProgramId is null. There is no try inside the loop, so
                            // the outer catch then ends processing for this and all later queries.
                            scriptContext.ProgramId = programQuery.pqProgramId.Value;
                            scriptContext.NextRunDate = nextRunDate;
                            scriptContext.AllEnquiries = dataContext.Enquiries;
                            // Parsing errors in one query's XML also reach the outer catch and
                            // stop the remaining queries.
                            var rootNode = ScriptEngineService.ConvertProgramXmlToScriptEngineObjectModel(programQuery.pqQuery);
                            rootNode.Execute(scriptContext);
                            if (scriptContext.CanExecutableNow)
                            {
                                // The audit row is written through its own context before the next
                                // run date is saved here. If that later save fails, the audit row
                                // already exists.
                                SaveAuditRecord(new int?(scriptContext.ProgramId), scriptContext.Message);
                                programQuery.pqNextRunDate = scriptContext.UpdatedNextRunDate;
                                dataContext.SaveChanges();
                            }
                        }
                    }
                    else
                    {
                        LoggingManager.Info("No program schedules exists to run.");
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while getting program queries / converting into xmls: " + exception);
            }
        }

        /// <summary>
        /// Reads the TIME attribute of the SCHEDULE element and turns it into a DateTime. It
        /// returns null when the attribute is missing or blank, or when the text does not parse.
        /// </summary>
        private DateTime? GetProgramRunScheduleTime(ProgramQuery programQuery)
        {
            string time = GettingNodeValueFromXml("SCHEDULE", "TIME", programQuery);

            LoggingManager.Debug("Time : " + time);

            if (!string.IsNullOrWhiteSpace(time))
            {
                var runDateString = DateTime.Today.ToString("dd-MMM-yyyy") + " " + time;
                LoggingManager.Info("runDateString = " + runDateString);

                // The returned value comes from parsing the time text alone. With
                // DateTime.TryParse, a time-only string such as "09:30" gives today's date at
                // 09:30. runDateString is only written to the log.
                if (DateTime.TryParse(time, out DateTime shouldBeRunDateTime))
                {
                    LoggingManager.Info("shouldBeRunDateTime = " + shouldBeRunDateTime.ToString());
                    return shouldBeRunDateTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the creation date of the newest automatic (non-manual) audit row for the
        /// program. It returns null when there are no such rows, when that date is unset, or when
        /// the lookup throws.
        /// </summary>
        private DateTime? GetLastRunDate(int? paProgramId)
        {
            try
            {
                LoggingManager.Debug("Entered into Get Last Run Date Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    // All matching audit rows are loaded into memory before sorting. A paManualRun
                    // value other than true, including unset, counts as an automatic run.
                    var programAudits = dataContext.ProgramAudits.Where(x => x.paProgramId == paProgramId && x.paManualRun != true).ToList();

                    if (programAudits.Any())
                    {
                        // In this in-memory sort a null date ranks lowest, so it comes last when
                        // sorting descending. The date check below can fail only if every matching
                        // row lacks a date.
                        var lastAuditRecord = programAudits.OrderByDescending(x => x.paCreatedDate).FirstOrDefault();

                        if (lastAuditRecord != null)
                        {
                            var createdDate = lastAuditRecord.paCreatedDate;

                            if (createdDate != null)
                            {
                                var lastRunDate = lastAuditRecord.paCreatedDate.Value;

                                LoggingManager.Info("Last run date when count not equal to zero: " + lastRunDate.ToString());

                                return lastRunDate;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while getting last run date from program audits: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the SCHEDULE element's FREQUENCY attribute reads "Day", compared
        /// ignoring case. Every other value, a missing attribute or an error gives false.
        /// </summary>
        private bool ProgramScheduleRunToday(ProgramQuery programQuery)
        {
            try
            {
                LoggingManager.Debug("Entered into Program Schedule Run Today Method");

                var frequencyNode = GettingNodeValueFromXml("SCHEDULE", "FREQUENCY", programQuery);

                LoggingManager.Debug("Frequency : " + frequencyNode);

                if (!string.IsNullOrWhiteSpace(frequencyNode))
                {
                    // GettingNodeValueFromXml returns upper-cased text, so the value arrives as
                    // "DAY". The case-insensitive comparison is what lets it match.
                    if (string.Equals(frequencyNode, "Day", StringComparison.InvariantCultureIgnoreCase))
                    {
                        LoggingManager.Debug("Frequency : " + frequencyNode);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while checking for conditions to make the schedule run today: " + exception);
            }

            return false;
        }

        /// <summary>
        /// Starts the arrival email flow only for the program with this exact name (case ignored).
        /// Any other program, or a missing program, does nothing here.
        /// </summary>
        private void RunProgramSchedule(ProgramQuery programQuery)
        {
            try
            {
                LoggingManager.Debug("Entered into Run Program Schedule Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    // Find looks up by primary key and can return an entity the context already
                    // tracks without querying again.
                    var program = dataContext.Programs.Find(programQuery.pqProgramId);

                    if (program != null) if (string.Equals(program.pgProgramName, "Enquiry hits todays arrival - Send email to assignee", StringComparison.InvariantCultureIgnoreCase))
                        GetTodaysArrivalProgramVariablesFromXml(programQuery);
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while running program schedule: " + exception);
            }
        }

        /// <summary>
        /// Scans the program XML for an Equals condition and a SendMail action, and calls
        /// RunTodayArrivalSchedule when the condition compares the arrival date with today.
        /// Failures are logged and recorded as an audit row for the program.
        /// </summary>
        private static void GetTodaysArrivalProgramVariablesFromXml(ProgramQuery programQuery)
        {
            try
            {
                LoggingManager.Debug("Entered into Get Todays Arrival Program Variables From Xml Method");

                var subxelements = new List<XElement>();
                // Collects elements three levels below the root. For
                // <P><A><B><Condition/></B></A></P> it collects Condition. Elements at any other
                // depth are ignored.
                foreach (XElement element in XElement.Parse(programQuery.pqQuery).Elements())
                {
                    foreach (XElement child in element.Elements().Elements())
                    {
                        subxelements.Add(child);
                    }
                }

                if (subxelements.Any())
                {
                    LoggingManager.Debug("Having sub elements");

                    string leftHandSideValue = string.Empty;
                    string rightHandSideValue = string.Empty;

                    foreach (var subelement in subxelements)
                    {
                        // The test covers the whole serialized element, including its children and
                        // attribute values. So any element mentioning "condition" anywhere in its
                        // text is loaded here.
                        if (subelement.ToString().ToUpper().Contains("CONDITION"))
                        {
                            LoggingManager.Debug("checking for Condition");

                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(subelement.ToString());

                            // The absolute XPath matches only when this element's own name is
                            // exactly Condition. Otherwise it finds no nodes and the sides keep
                            // their earlier values.
                            XmlNodeList nodeList = xmlDoc.SelectNodes("/Condition/Equals");
                            if (nodeList != null)
                            {
                                LoggingManager.Debug("Having Nodes");

                                // If several Equals nodes exist, the last one decides both sides.
                                // A node missing LeftHand or RightHand sets that side to null.
                                foreach (XmlNode leftAndRightHand in nodeList)
                                {
                                    leftHandSideValue = leftAndRightHand["LeftHand"]?.InnerText;
                                    rightHandSideValue = leftAndRightHand["RightHand"]?.InnerText;
                                }
                            }
                        }

                        LoggingManager.Debug("leftHandSideValue :" + leftHandSideValue);
                        LoggingManager.Debug("rightHandSideValue :" + rightHandSideValue);

                        // The two sides carry over between loop passes. A Condition element
                        // holding both Equals and a SendMail child passes both checks in the same
                        // pass, and a later sibling SendMail can also use values set by an earlier
                        // Condition.
                        if (subelement.ToString().ToUpper().Trim().Contains("SENDMAIL") &&
                            !string.IsNullOrWhiteSpace(leftHandSideValue) && !string.IsNullOrWhiteSpace(rightHandSideValue))
                        {
                            LoggingManager.Debug("Entered into send email");

                            // Both tests are substring tests on upper-cased text. For example,
                            // "$EveryEnquiry$.$ArrivalDate$" on the left and "Today()" on the
                            // right pass.
                            if (leftHandSideValue.ToUpper().Trim().Contains("$EVERYENQUIRY$.$ARRIVALDATE$") &&
                                rightHandSideValue.ToUpper().Trim().Contains("TODAY()"))
                            {
                                LoggingManager.Debug("Entered into arrival date condition");

                                XElement element = XElement.Parse(subelement.ToString());

                                // Single throws unless the element has exactly one direct SendMail
                                // child. That exception reaches the catch below and is recorded as
                                // an audit row.
                                var toAddress = element.Elements("SendMail").Select(x => (string)x.Attribute("To")).Single();
                                var templateType = element.Elements("SendMail").Select(x => (string)x.Attribute("TemplateType")).Single();

                                RunTodayArrivalSchedule(toAddress, templateType, programQuery.pqProgramId);
                            }
                            else
                            {
                                LoggingManager.Error("Conditions not met");
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingManager.Error("Error occurred while getting variables from xml format: " + exception);
                var exFormat = $"Error occurred while getting variables from xml format. Exception is : {exception.Message}";
                SaveAuditRecord(programQuery.pqProgramId, exFormat);
            }
        }

        /// <summary>
        /// For every action-required enquiry, it resolves a recipient, builds a template, stores an
        /// email, marks the enquiry urgent and reindexes it. It works only when an address is given
        /// and the template type is the assignee placeholder.
        /// </summary>
        private static void RunTodayArrivalSchedule(string toAddress, string templateType, int? programId)
        {
            try
            {
                LoggingManager.Debug("Entered into Run Today Arrival Schedule Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    // This check ignores case. Any other template type logs "Conditions not met"
                    // and does nothing else.
                    if (!string.IsNullOrWhiteSpace(toAddress) && string.Equals(templateType, "$AssigneeEmailTemplate$", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The enquiries returned here are used only for their codes and assignees.
                        // The tracked Enquiry entities are loaded separately below.
                        var enquiries = dataContext.GetActionRequiredEnquiries().ToList();

                        LoggingManager.Debug("Enquiry Details Count is " + enquiries.Count);

                        if (enquiries.Any())
                        {
                            foreach (var enquiry in enquiries)
                            {
                                try
                                {
                                    LoggingManager.Debug("Enquiry Reference " + enquiry.enCode);

                                    // Loaded by code in this context, so the later update and this
                                    // object refer to the same tracked entity.
                                    var enquiryObj = dataContext.Enquiries.FirstOrDefault(x => x.enCode == enquiry.enCode);

                                    // The check at the top of this method ignores case, but this rewrite needs
                                    // the exact spelling. templateType stays rewritten for all
                                    // later enquiries in the loop.
                                    if (templateType == "$AssigneeEmailTemplate$")
                                        templateType = "ASSIGNEE EMAIL";

                                    // The assignee placeholder resolves to the assigned user's
                                    // email address, which is null when no user has that code.
                                    // When no user is assigned, it falls back to a fixed mailbox.
                                    // Any other toAddress is used literally.
                                    string recipient = toAddress;
                                    string user = enquiry.enEDUserAssigned;
                                    if (!string.IsNullOrWhiteSpace(user) && toAddress == "$Enquiry$.$Assignee$")
                                    {
                                        recipient = dataContext.Users.FirstOrDefault(x => x.usCode == user)?.usEmailAddress;
                                    }
                                    else if (toAddress == "$Enquiry$.$Assignee$")
                                    {
                                        recipient = "bookings@agency.example";
                                    }

                                    // The template is built for each enquiry because
                                    // ParseEmailTemplate fills in that enquiry's tags.
                                    var template = GetTemplateByTemplateType(recipient, templateType, enquiryObj);

                                    SendEmail(recipient, enquiryObj, template, programId);

                                    var savedEnquiry = dataContext.Enquiries.FirstOrDefault(x => x.enCode == enquiry.enCode);

                                    // The status and progress are updated whether or not an email
                                    // row was stored, because SendEmail catches its own errors and
                                    // does nothing for a blank recipient.
                                    if (savedEnquiry != null)
                                    {
                                        savedEnquiry.enManualStatus = "Urgent Action Required";
                                        savedEnquiry.enProgress = "70";

                                        dataContext.SaveChanges();

                                        LoggingManager.Debug("Manual status updated successfully");

                                        _solr = ServiceLocator.Current.GetInstance<ISolrOperations<EnquirySolrEntity>>();
                                        // Reindexing happens after the save, so the search index
                                        // reads the updated status.
                                        new SolrService().AddEnquiry(enquiry.enCode);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Catching inside the loop records the failure for this
                                    // enquiry and moves on to the next one.
                                    LoggingManager.Error("Error occured in enquiry foreach: " + ex);
                                    var exFormat = $"Error occurred while running schedule for the enquiry ref: {enquiry.enCode} Exception is : {ex.Message}";
                                    SaveAuditRecord(programId, exFormat);
                                }
                            }
                        }
                        else
                        {
                            // Recorded as an audit row so that a run with no matching enquiries
                            // still leaves a trace for the program.
                            var message = "There were no enquiries with today's date";

                            SaveAuditRecord(programId, message);
                        }
                    }
                    else
                    {
                        LoggingManager.Error("Conditions not met");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while Running Today Arrival Schedule: " + ex);
                var exFormat = $"Error occurred while getting today's arrival enquiries. Exception is : {ex.Message}";
                SaveAuditRecord(programId, exFormat);
            }
        }

        /// <summary>
        /// Stores the outgoing message as an EmailSend row, using the template's subject and body
        /// and the configured sender. It then writes a success audit row. A blank address stores
        /// nothing and writes no audit.
        /// </summary>
        private static void SendEmail(string toAddress, Enquiry enquiry, EmailTemplate template, int? programId)
        {
            try
            {
                LoggingManager.Debug("Entered into Send Email Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    LoggingManager.Debug("toAddress : " + toAddress);

                    if (!string.IsNullOrWhiteSpace(toAddress))
                    {
                        LoggingManager.Debug("Entered into EmailSend");

                        // seDateSent uses local time, and seTo and seDisplayTo both get the same
                        // resolved address.
                        var emailSend = new EmailSend()
                        {
                            seSubject = template.etSubject,
                            seBody = template.etTemplate,
                            seEnquiryRef = enquiry.enCode,
                            seDateSent = DateTime.Now,
                            seFrom = AppSettings.StrDefaultFromEmailAddress,
                            seDisplayTo = toAddress,
                            seTo = toAddress
                        };

                        dataContext.EmailSends.Add(emailSend);
                        dataContext.SaveChanges();

                        LoggingManager.Debug("Email was sent successfully to " + toAddress);
                        var message = $"Email was sent successfully to {toAddress} for the enquiry ref: {enquiry.enCode}";

                        SaveAuditRecord(programId, message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while reading the template or the enquiry, is logged
                // and recorded against the program instead of being thrown.
                LoggingManager.Error("Error occurred while sending email to : " + toAddress + "and the exception is " + ex);
                var message = $"Error occurred while sending email to : {toAddress} and the exception is {ex.Message}";
                SaveAuditRecord(programId, message);
            }
        }

        /// <summary>
        /// Each audit row is saved through its own short-lived context, so the caller's unsaved
        /// changes are never included. A failed write is only logged.
        /// </summary>
        private static void SaveAuditRecord(int? programId, string message)
        {
            try
            {
                LoggingManager.Debug("Entered into Save Audit Record Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    var programAudit = new ProgramAudit()
                    {
                        paDescription = message,
                        paCreatedDate = DateTime.Now,
                        paProgramId = programId
                    };

                    dataContext.ProgramAudits.Add(programAudit);
                    dataContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while saving audit record: " + ex);
            }
        }

        /// <summary>
        /// Picks a live ("L") template of the given type whose source best matches the enquiry's
        /// source, falls back to the DEFAULT source's template, and returns it with the enquiry's
        /// values filled in. Returns null on error.
        /// </summary>
        private static EmailTemplate GetTemplateByTemplateType(string toAddress, string templateType, Enquiry enquiry)
        {
            try
            {
                LoggingManager.Debug("Entered into Get Template By Template Type Method");

                using (var dataContext = new velbeVoLazyDisabledEntities())
                {
                    // Both source names are upper-cased so the regex comparisons below do not
                    // depend on case.
                    var enquirySourceName = dataContext.Sources.FirstOrDefault(x => x.soCode == enquiry.enEDSourceCode)?.soDescription.ToUpper();

                    // templateType is expected already upper-cased (for example "ASSIGNEE EMAIL").
                    // Stored types are upper-cased and trimmed before comparing.
                    var emailTemplates = dataContext.EmailTemplates.Where(x => x.etTemplateType.ToUpper().Trim() == templateType).ToList();

                    EmailTemplate matchedTemplate = new EmailTemplate();

                    bool isExactMatch = false;
                    foreach (EmailTemplate template in emailTemplates)
                    {
                        // Templates without a source code, or with a status other than "L", are
                        // skipped. All templates are skipped when the enquiry's source is unknown.
                        if (template.etSoCode.HasValue && enquirySourceName != null && template.etStatus == "L")
                        {
                            string sourceName = velbeVo.Dal.Services.SourceService.GetSourceName(template.etSoCode).ToUpper();
                            if (sourceName.Any())
                            {
                                // The template's source name is used as a regex pattern, so
                                // characters such as "." or "(" in a name act as pattern syntax,
                                // not as literal text.
                                var localreg = new System.Text.RegularExpressions.Regex(sourceName);
                                var match = localreg.Match(enquirySourceName);
                                // Exact match: the enquiry's name, anchored, must match the
                                // template's whole name. For example, template "HOTEL" against
                                // enquiry "HOTEL" is exact. Against enquiry "HOTEL DIRECT" it is
                                // only a partial match, because the pattern HOTEL occurs inside
                                // that name.
                                if (System.Text.RegularExpressions.Regex.Match(sourceName, @"^" + enquirySourceName + "$").Success)
                                {
                                    LoggingManager.Debug("Source exact Match Success");
                                    matchedTemplate = template;
                                    isExactMatch = true;
                                }
                                else if (match.Success)
                                {
                                    LoggingManager.Debug("Source Match Success");
                                    matchedTemplate = template;
                                }
                            }
                        }
                        // An exact match stops the scan. A partial match keeps scanning, so a
                        // later partial match replaces an earlier one.
                        if (isExactMatch)
                        {
                            break;
                        }
                    }


                    // A template created with new has no body text, so an empty body means no
                    // source matched.
                    if (string.IsNullOrWhiteSpace(matchedTemplate.etTemplate))
                    {
                        int? defaultSourceCode = velbeVo.Dal.Services.SourceService.GetSourceId("DEFAULT");

                        // This lookup compares etTemplateType directly, without the upper-casing
                        // and trimming used above. If nothing is found, ParseEmailTemplate
                        // receives null and returns null through its catch.
                        matchedTemplate = dataContext.EmailTemplates.FirstOrDefault(x => x.etSoCode == defaultSourceCode && x.etTemplateType == templateType && x.etStatus == "L");
                    }


                    return ParseEmailTemplate(matchedTemplate, enquiry, toAddress);
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while getting template from template type: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Fills in the template's placeholders for one enquiry. It edits the passed entity in
        /// place, but the caller's context is disposed without SaveChanges, so the stored template
        /// is not changed.
        /// </summary>
        private static EmailTemplate ParseEmailTemplate(EmailTemplate template, Enquiry enquiry, string toAddress)
        {
            try
            {
                // A template with no body text returns null, and SendEmail later fails on it and
                // records that failure.
                if (!string.IsNullOrWhiteSpace(template.etTemplate))
                {
                    LoggingManager.Debug("Entered into Parse Email Template Method");

                    // Only the subject gets the enquiry code. The body's tags are handled by
                    // EnquiryTags below.
                    template.etSubject = template.etSubject.Replace("##enCode##", enquiry.enCode.ToString());

                    if (!string.IsNullOrWhiteSpace(toAddress))
                        template.etTemplate = template.etTemplate.Replace("##Salutation##", "User");

                    template.etTemplate = EnquiryTags.ReplaceEnquiryTags(template.etTemplate, enquiry);

                    return template;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while getting template from template type: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Returns one attribute value of a direct child element of the XML root, or null when the
        /// element does not occur or reading fails. The whole query is upper-cased first, so
        /// element and attribute names must be passed in upper case, and the returned value is
        /// upper case too.
        /// </summary>
        private string GettingNodeValueFromXml(string element, string attribute, ProgramQuery programQuery)
        {
            try
            {
                LoggingManager.Debug("Entered into Getting Node Value From Xml Method");

                // A quick substring check. It can pass when the text merely appears elsewhere in
                // the XML, in which case the parse below finds no element and Single throws.
                if (programQuery.pqQuery.ToUpper().Contains(element))
                {
                    LoggingManager.Debug("program queries id : " + programQuery.pqId);
                    LoggingManager.Debug("Getting XML tree from program query");

                    // Single throws when there is not exactly one such child element. The catch
                    // then turns that into null. A present element without the attribute yields
                    // null without an error.
                    var attributeValue = XElement.Parse(programQuery.pqQuery.ToUpper()).Elements(element)
                        .Select(x => (string)x.Attribute(attribute)).Single();

                    LoggingManager.Debug("attributeValue : " + attributeValue);

                    return attributeValue;
                }
            }
            catch (Exception ex)
            {
                LoggingManager.Error("Error occurred while getting node values from XML: " + ex);
            }

            return null;
        }
    }
}
