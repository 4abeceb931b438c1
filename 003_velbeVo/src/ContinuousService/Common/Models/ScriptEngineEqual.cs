/*
 * Implements an equality node of an XML-driven script engine that has two roles. Execute treats
 * the resolved left operand as a filter key and narrows scriptContext.AllEnquiries according to
 * the resolved right operand; one key sets ReceivedEmails instead. Source, closed-reason and
 * guest-service ids are looked up through static services. IsTrue instead compares the two
 * resolved operands as strings, as dates or against a comma-separated list, but only while the
 * program's query row is running and not paused. Both methods read the node's ScriptEngineOperand
 * children and resolve them through a new ResolutionService bound to the shared ScriptContext.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Equality node that works both as a filter step (Execute) and as a per-enquiry condition
    /// (IsTrue); the comparison mode used by IsTrue is fixed once, at construction.
    /// </summary>
    public class ScriptEngineEqual : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        /// <summary>
        /// Set when the XML Type attribute is exactly "DateTime"; IsTrue then parses both operands
        /// as dates.
        /// </summary>
        private bool _isDateTimeComparision;
        /// <summary>
        /// Set when the XML Type attribute is exactly "MultipleValues"; IsTrue then tests list
        /// membership. A node sets at most one of the two flags, because Type holds a single value.
        /// </summary>
        private bool _isMultipleComparision;
        public ScriptEngineEqual(XmlNode xmlNode, Action<string, int> saveAuditRecord)
           : base(xmlNode, saveAuditRecord)
        {
            // A missing Attributes collection or a missing Type attribute leaves both flags false,
            // so IsTrue falls back to plain string equality.
            var typeAttribute = xmlNode.Attributes?["Type"];
            if (typeAttribute != null)
            {
                var typeValue = typeAttribute.Value;
                // The match is case-sensitive, so "datetime" or any other value also leaves the
                // default string comparison in place.
                if (typeValue == "DateTime")
                {
                    _isDateTimeComparision = true;
                }
                if (typeValue == "MultipleValues")
                {
                    _isMultipleComparision = true;
                }
            }
        }

        /// <summary>
        /// Applies at most one filter chosen by the left-operand keyword, plus the $LoggedInUser$
        /// filter, which is keyed on the right operand and so can combine with another branch. Each
        /// filter is composed onto the current AllEnquiries, so nodes executed earlier have already
        /// narrowed it.
        /// </summary>
        public override void Execute(ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            // Every exception, including a failed bool/int/DateTime parse or a node with fewer
            // than two operands, ends in the outer catch. AllEnquiries then keeps whatever was
            // last assigned.
            try
            {
                logger.Info("Entered into ScriptEngineEqual Execute method");
                // Only ScriptEngineOperand children count, in document order; index 0 is the key
                // and index 1 is the value.
                List<ScriptEngineOperand> operands = Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();
                string leftOperand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
                logger.Info("leftOperand in ScriptEngineEqual is: " + leftOperand);
                var rightOperand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
                logger.Info("rightOperand in ScriptEngineEqual is: " + rightOperand);
                // The branches are independent ifs rather than else-ifs; since leftOperand is a
                // single string, at most one keyword branch matches it.
                if (leftOperand == "IsAutomatedEnquiry")
                {
                    logger.Info("checking IsAutomated enquiry condition");
                    // bool.Parse accepts "True"/"False" in any case; any other text throws and is
                    // caught by the outer catch.
                    bool rightOperandToBool = bool.Parse(rightOperand);
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enEDIsAutomatedEnquiry == rightOperandToBool);
                }
                if (leftOperand == "IsClosed")
                {
                    logger.Info("Checking closed value condition in ScriptEngineEqual method");
                    var isClosed = bool.Parse(rightOperand);
                    if (isClosed)
                    {
                        // Closed enquiries are identified purely by the progress string "40";
                        // false selects every other progress value.
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enProgress == "40");
                    }
                    else if(!isClosed)
                    {
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enProgress != "40");
                    }
                }
                if (leftOperand == "enEDDateOfArrival")
                {
                    logger.Info("checking arrival date of an enquiry");
                    // The already-resolved right operand is passed through Resolve a second time
                    // before parsing. The filter then needs an exact DateTime match, time of day
                    // included.
                    DateTime rightHandValue = DateTime.Parse(new ResolutionService(scriptContext).Resolve(rightOperand));
                    logger.Info("enEDDateOfArrival: " + rightHandValue);
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enEDDateOfArrival == rightHandValue);
                }
                // Needs the exact string "True" (case-sensitive). Unlike the other branches it
                // fills ReceivedEmails from AllEmails and leaves AllEnquiries alone; a null
                // AllEmails gives a null ReceivedEmails.
                if (leftOperand == "IsNewEmailRecivedInWeekend" && rightOperand == "True")
                {
                    logger.Info("checking weekend received Emails");
                    scriptContext.ReceivedEmails = scriptContext.AllEmails?.Where(x => x.Action == "Received"&&x.IsAutoResponded==false);
                }
                if (leftOperand == "velbeVoEnqRef")
                {
                    // int.Parse runs before the VelbevoRef check, so a non-numeric reference
                    // throws even when the filter would be skipped.
                    int rightHandValue = int.Parse(rightOperand);
                    logger.Info("velbeVoEnqRef value: " + rightHandValue);
                    // Only the first enquiry reference in a run is applied; once VelbevoRef is
                    // non-zero, later references are parsed and logged but filter nothing.
                    if(scriptContext.VelbevoRef == 0)
                    {
                        scriptContext.VelbevoRef = rightHandValue;
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries.Where(x => x.enCode == rightHandValue);
                    }
                }
                if(leftOperand=="enquiriesList")
                {
                    logger.Info("Entering into EnqRefList");
                    try
                    {
                        // Reads the raw operand value, not the resolved rightOperand. "12, 15"
                        // parses to [12, 15]; any entry that is not an integer (an empty entry
                        // from a trailing comma, for example) throws and lands in the inner catch.
                        var enquiriesList = operands[1].OperandValue.Split(',').Select(int.Parse).ToArray();
                        logger.Info("Total number of enquiries in list is: "+enquiriesList.Length);
                        var enquiries = new List<Enquiry>();
                        // The result follows the order of the listed codes, not the source order.
                        // A code listed twice adds its enquiry twice, and codes with no match are
                        // logged and dropped.
                        foreach (var enquiryCode in enquiriesList)
                        {
                            var matchedEnquiry = scriptContext.AllEnquiries.FirstOrDefault(x => x.enCode == enquiryCode);
                            if (matchedEnquiry != null)
                            {
                                enquiries.Add(matchedEnquiry);
                            }
                            else
                            {
                                logger.Info("User searched for invalid enquiry refernce in enquiriesList and is: " + enquiryCode);
                            }
                        }
                        // The lookups are materialised into an in-memory list, so later filters
                        // run over this fixed set.
                        scriptContext.AllEnquiries = enquiries.ToList().AsQueryable();
                    }
                    catch(Exception ex)
                    {
                        logger.Error("Error occurred while getting enquiries through EnqRefList with exception: " + ex?.ToString());
                        // A failure here nulls AllEnquiries instead of leaving it unfiltered; the
                        // later branches all use ?. and carry that null forward.
                        scriptContext.AllEnquiries = null;
                    }
                }
                // Compares the resolved right operand with the literal placeholder text, and
                // applies only before the run is initialised. The user match is case-insensitive
                // through ToUpper on both sides.
                if (rightOperand == "$LoggedInUser$" && !scriptContext.RunInitialized)
                {
                    logger.Info("Searching for loggedIn user enquiries");
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDUserAssigned.ToUpper() == scriptContext.LoggedInUser.ToUpper());
                }
                if (leftOperand == "Assignee")
                {
                    logger.Info("returning the enquiries assigned to user: " + rightOperand);
                    // Case-insensitive match of the assigned user against the resolved right
                    // operand.
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDUserAssigned.ToUpper() == rightOperand.ToUpper());
                }
                if (leftOperand == "Source")
                {
                    logger.Info("getting enquiries with sorce "+rightOperand);
                    int? sourceCode = SourceService.GetSourceId(rightOperand);
                    // An unknown source (null id, or 0) that has a non-blank name is created
                    // through AddSource and then filtered by its new code, so the result is empty
                    // unless existing enquiries already carry that code. A blank name applies no
                    // filter.
                    if (sourceCode == null || sourceCode == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(rightOperand))
                        {
                            var source = SourceService.AddSource(rightOperand);
                            var sourceId = source?.soCode;
                            if (sourceId != null)
                            {
                                scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDSourceCode == sourceId);
                            }
                        }
                    }
                    else
                    {
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDSourceCode == sourceCode);
                    }
                }
                if (leftOperand == "Status")
                {
                    logger.Info("getting enquiries with status " + rightOperand);
                    // Only "New" filters, mapping to progress "10"; any other status value is
                    // logged and leaves AllEnquiries unchanged.
                    if (rightOperand == "New")
                    {
                        logger.Info("Assigning the value for status of new enquiry as 10");
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enProgress == "10");
                    }
                }
                // The null guard skips the branch for a null value; non-boolean text still throws
                // into the outer catch.
                if (leftOperand == "IsScriptEnquiry" && rightOperand != null)
                {
                    logger.Info("IsScriptEnquiry value is given as " + rightOperand);
                    bool boolValue = bool.Parse(rightOperand);
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDIsScriptEnquiry == boolValue);
                }
                if (leftOperand == "HasFiveStarRef" && rightOperand != null)
                {
                    logger.Info("HasFiveStarRef value is given as: " + rightOperand);
                    bool boolValue = bool.Parse(rightOperand);
                    // True keeps enquiries that have a five-star reference, and false keeps those
                    // without one.
                    scriptContext.AllEnquiries = boolValue
                           ? scriptContext.AllEnquiries?.Where(x => x.enECFiveStarRef != null)
                           : scriptContext.AllEnquiries?.Where(x => x.enECFiveStarRef == null);
                }
                if (leftOperand == "ClosedReason" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("ClosedReason value is given as: " + rightOperand);
                    int? deadReasonCode = DeadReasonService.GetDeadReasonCode(rightOperand);
                    logger.Info("deadReasonCode is: "+ deadReasonCode);
                    // A name with no code, or with code 0, applies no filter, so an unknown reason
                    // keeps every enquiry.
                    if (deadReasonCode != null && deadReasonCode != 0)
                    {
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enECDeadReasonCode == deadReasonCode);
                    }
                }
                if (leftOperand == "SourceEqualsTo")
                {
                    logger.Info("Entering into SourceEqualsTo");
                    try
                    {
                        // Each listed source adds the enquiries matching that source, so
                        // successive sources combine; "A,B" keeps those matching either. Unknown
                        // names are skipped.
                        var sourcesList = operands[1].OperandValue.Split(',');
                        logger.Info("Total number of sources in list is: " + sourcesList.Length);
                        // The snapshot is taken once, so every listed source matches against the
                        // set as it stood before this branch, not against the partly rebuilt list.
                        var allEnquiries = scriptContext.AllEnquiries;
                        var enquiries = new List<Enquiry>();
                        foreach (var source in sourcesList)
                        {
                            int? sourceCode = SourceService.GetSourceId(source.Trim());
                            if (sourceCode != null && sourceCode != 0)
                            {
                                // new List<Enquiry>(null) throws when the snapshot is null, and
                                // the inner catch then sets AllEnquiries to null.
                                foreach (var sourceEnquiry in new List<Enquiry>(allEnquiries?.Where(x => x.enEDSourceCode == sourceCode)))
                                {
                                    if (sourceEnquiry != null && !enquiries.Contains(sourceEnquiry))
                                    {
                                        enquiries.Add(sourceEnquiry);
                                    }
                                }
                                // Reassigned after each known source. If none of the listed
                                // sources resolves to a code, AllEnquiries is never touched and
                                // stays unfiltered.
                                scriptContext.AllEnquiries = enquiries.ToList().AsQueryable();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error occurred while getting enquiries through SourceEqualsTo with exception: " + ex?.ToString());
                        scriptContext.AllEnquiries = null;
                    }
                }
                if (leftOperand == "SourceNotEqualsTo")
                {
                    logger.Info("Entering into SourceNotEqualsTo");
                    try
                    {
                        var sourcesList = operands[1].OperandValue.Split(',');
                        logger.Info("Total number of sources in list is: " + sourcesList.Length);
                        // Unlike SourceEqualsTo, each known source narrows the current
                        // AllEnquiries further, so exclusions accumulate: "A,B" removes enquiries
                        // from A and from B. Unknown names are skipped.
                        foreach (var source in sourcesList)
                        {
                            var enquiries = new List<Enquiry>();
                            int? sourceCode = SourceService.GetSourceId(source.Trim());
                            if (sourceCode != null && sourceCode != 0)
                            {
                                // The current AllEnquiries is materialised on each pass, so the
                                // filtered list from the previous source is the input for the
                                // next.
                                foreach (var sourceEnquiry in new List<Enquiry>(scriptContext.AllEnquiries?.Where(x => x.enEDSourceCode != sourceCode)))
                                {
                                    if (sourceEnquiry != null)
                                    {
                                        enquiries.Add(sourceEnquiry);
                                    }
                                }
                                scriptContext.AllEnquiries = enquiries.ToList().AsQueryable();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error occurred while getting enquiries through SourceNotEqualsTo with exception: " + ex?.ToString());
                        scriptContext.AllEnquiries = null;
                    }
                }
                if (leftOperand == "PreArrivalDays" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into PreArrivalDays with value: " + rightOperand);
                    DateTime actualDateTime = DateTime.Now.Date;
                    actualDateTime.AddDays(-Convert.ToDouble(rightOperand));
                    // Keeps enquiries arriving exactly N days before the current date, compared on
                    // the date only; with N=3 on the 10th it keeps arrivals on the 7th. Like every
                    // filter here it is deferred until AllEnquiries is enumerated.
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDDateOfArrival == DateTime.Now.AddDays(-Convert.ToDouble(rightOperand)).Date);
                }
                if (leftOperand == "PostArrivalDays" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into PostArrivalDays with value: " + rightOperand);
                    DateTime actualDateTime = DateTime.Now.Date;
                    actualDateTime.AddDays(Convert.ToDouble(rightOperand));
                    // Keeps enquiries arriving exactly N days after the current date; with N=2 on
                    // the 10th it keeps arrivals on the 12th.
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDDateOfArrival == DateTime.Now.AddDays(Convert.ToDouble(rightOperand)).Date);
                }
                if (leftOperand == "PostDepartureDays" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into PostDepartureDays with value: " + rightOperand);
                    DateTime actualDateTime = DateTime.Now.Date;
                    actualDateTime.AddDays(Convert.ToDouble(rightOperand));
                    // Keeps enquiries departing exactly N days after the current date; it tests
                    // enEDDepartureDate, not the arrival date.
                    scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDDepartureDate == DateTime.Now.AddDays(Convert.ToDouble(rightOperand)).Date);
                }
                if (leftOperand == "IsPreArrivalMessageSent" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into IsPreArrivalMessageSent with value: " + rightOperand);
                    bool preArrivalSent = Boolean.Parse(rightOperand);
                    logger.Info("Entered into IsPreArrivalMessageSent with bool value: " + preArrivalSent);
                    // True keeps enquiries whose pre-arrival field is set, and false keeps those
                    // where it is null. The four branches below follow the same pattern, each on
                    // its own field.
                    scriptContext.AllEnquiries = preArrivalSent ? scriptContext.AllEnquiries?.Where(x => x.enPreArrSent != null) : scriptContext.AllEnquiries?.Where(x => x.enPreArrSent == null);
                }
                if (leftOperand == "IsPostArrivalMessageSent" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into IsPostArrivalMessageSent with value: " + rightOperand);
                    bool postArrivalSent = Boolean.Parse(rightOperand);
                    logger.Info("Entered into IsPostArrivalMessageSent with bool value: " + postArrivalSent);
                    scriptContext.AllEnquiries = postArrivalSent ? scriptContext.AllEnquiries?.Where(x => x.enPostArrSent != null) : scriptContext.AllEnquiries?.Where(x => x.enPostArrSent == null);
                }
                if (leftOperand == "IsPreDepartureMessageSent" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into IsPreDepartureMessageSent with value: " + rightOperand);
                    bool preDeptSent = Boolean.Parse(rightOperand);
                    logger.Info("Entered into IsPreDepartureMessageSent with bool value: " + preDeptSent);
                    scriptContext.AllEnquiries = preDeptSent ? scriptContext.AllEnquiries?.Where(x => x.enPreDeptSent != null) : scriptContext.AllEnquiries?.Where(x => x.enPreDeptSent == null);
                }
                if (leftOperand == "IsPreDepartureMessage1Sent" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into IsPreDepartureMessage1Sent with value: " + rightOperand);
                    bool preDeptSent = Boolean.Parse(rightOperand);
                    logger.Info("Entered into IsPreDepartureMessage1Sent with bool value: " + preDeptSent);
                    scriptContext.AllEnquiries = preDeptSent ? scriptContext.AllEnquiries?.Where(x => x.enPreDeptSent1 != null) : scriptContext.AllEnquiries?.Where(x => x.enPreDeptSent1 == null);
                }
                if (leftOperand == "IsPostDepartureMessageSent" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    logger.Info("Entered into IsPostDepartureMessageSent with value: " + rightOperand);
                    bool postDeptSent = Boolean.Parse(rightOperand);
                    logger.Info("Entered into IsPostDepartureMessageSent with bool value: " + postDeptSent);
                    scriptContext.AllEnquiries = postDeptSent ? scriptContext.AllEnquiries?.Where(x => x.enPostDeptSent != null) : scriptContext.AllEnquiries?.Where(x => x.enPostDeptSent == null);
                }
                if (leftOperand == "ExcludeSimilarSources" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    try
                    {
                        logger.Info("Entered into ExcludeSimilarSources with value: " + rightOperand);
                        logger.Info("Getting sourceIds list for "+ rightOperand);
                        // The lookup happens in SourceService; every code it returns becomes a
                        // separate != filter, so enquiries from any of those sources are dropped.
                        var sourceIdsList = SourceService.GetSourceIdsList(rightOperand.Trim());
                        if (sourceIdsList != null)
                        {
                            logger.Info("Sources are available with similar name "+ rightOperand);
                            foreach (var sourceCode in sourceIdsList)
                            {
                                logger.Info("Excluding source id: "+ sourceCode);
                                scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDSourceCode != sourceCode);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error occurred in ExcludeSimilarSources with exception: " + ex?.ToString());
                    }

                }
                if (leftOperand == "ExcludeSourcesStartingWith" && !string.IsNullOrWhiteSpace(rightOperand))
                {
                    try
                    {
                        logger.Info("Entered into exclude sources starting with value: "+ rightOperand);
                        logger.Info("getting sourceIds list for: "+ rightOperand);
                        // Same exclusion scheme as ExcludeSimilarSources, but it uses
                        // GetSourceIds; a null list applies no filter.
                        var sourceIdsList = SourceService.GetSourceIds(rightOperand.Trim());
                        logger.Info("sources available with starting name: "+ rightOperand);
                        if (sourceIdsList != null)
                        {
                            foreach (var sourceId in sourceIdsList)
                            {
                                logger.Info("Excluding the source with id: "+ sourceId);
                                scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enEDSourceCode != sourceId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Info("Error occurred in exclude sources starting with exception: "+ ex?.ToString());
                    }

                }
                if (leftOperand == "GuestServiceStatusEqualsTo" && !string.IsNullOrEmpty(rightOperand))
                {
                    logger.Info("Entered into GuestServiceStatusEqualsTo with value: "+ rightOperand);
                    int? statusId = SourceService.GetGuestServiceReasonId(rightOperand);
                    // Only a null id skips the filter; an id of 0 is still applied, unlike the
                    // Source and ClosedReason branches.
                    if (statusId != null)
                    {
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enGuestServiceStatus == statusId);
                    }
                }
                if (leftOperand == "GuestServiceStatusNotEqualsTo" && !string.IsNullOrEmpty(rightOperand))
                {
                    logger.Info("Entered into GuestServiceStatusNotEqualsTo with value: "+ rightOperand);
                    int? statusId = SourceService.GetGuestServiceReasonId(rightOperand);
                    if (statusId != null)
                    {
                        // Inverse of the branch above: keeps enquiries whose guest-service status
                        // differs from the looked-up id.
                        scriptContext.AllEnquiries = scriptContext.AllEnquiries?.Where(x => x.enGuestServiceStatus != statusId);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error occurred in ScriptEngineEqual method with exception: "+ ex?.ToString());
            }
        }
        /// <summary>
        /// Per-enquiry predicate whose result comes from the operands as resolved against
        /// scriptContext; the enquiry itself appears only in log messages. Its exceptions
        /// propagate, since this method has no catch.
        /// </summary>
        public bool IsTrue(Enquiry enquiry,ScriptContext scriptContext)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into ScriptEngine Equal method");
            // Opens a new entity context on every call and reads the ProgramQueries row for the
            // current program each time.
            var entities = new velbeVoEntities();
            var query = entities.ProgramQueries.FirstOrDefault(x => x.pqProgramId == scriptContext.ProgramId);
            // A null pqIsRunning counts as not running, while a null pqIsPaused counts as not
            // paused; a missing row also returns false.
            if (query != null && query.pqIsRunning == true && query.pqIsPaused != true)
            {
                logger.Info("Started executing ScriptEngineEqual with query id: "+query.pqProgramId);
                List<ScriptEngineOperand> operands = Children.Where(x => x is ScriptEngineOperand).Cast<ScriptEngineOperand>().ToList();
                // IsTrue demands exactly two operands, whereas Execute only indexes the first two.
                if (operands.Count != 2)
                {
                    throw new InvalidOperationException("ScriptEngineEqual expects exactly two operands");
                }
                logger.Info("resolving operand "+ operands[0].OperandValue +" in script engine equal method for enquiry "+enquiry.enCode);
                string leftHandOperand = new ResolutionService(scriptContext).Resolve(operands[0].OperandValue);
                logger.Info("resolved lefthand value in script engine equal method is: " + leftHandOperand +" for enquiry "+enquiry.enCode);
                logger.Info("resolving operand " + operands[1].OperandValue +" in script enqual method for enquiry "+enquiry.enCode);
                var rightHandOperand = new ResolutionService(scriptContext).Resolve(operands[1].OperandValue);
                logger.Info("resolved righthand value in script engine equal method is: " + rightHandOperand +" for enquiry "+enquiry.enCode);
                logger.Debug("Left Hand = " + leftHandOperand + ", Right Hand = " + rightHandOperand + ", Current Enquiry = " + enquiry.enCode);
                logger.Debug("_isDateTimeComparision" + _isDateTimeComparision);
                if (_isDateTimeComparision)
                {
                    logger.Debug("Entered into date time comparison");
                    // Both sides must parse as dates (a null operand throws), and the comparison
                    // is exact, time of day included.
                    DateTime rightHandDateTime = DateTime.Parse(rightHandOperand);
                    logger.Debug("rightHandOperand in equals : " + rightHandDateTime);
                    DateTime leftHandDateTime = DateTime.Parse(leftHandOperand);
                    logger.Debug("leftHandOperand in equals : " + leftHandDateTime);
                    return leftHandDateTime == rightHandDateTime;
                }
                // Date mode takes precedence, but the two flags cannot both be set by the
                // constructor anyway.
                if (_isMultipleComparision)
                {
                    logger.Info("Entered into is multiple comparision");
                    logger.Info("right hand value is: "+ rightHandOperand);
                    logger.Info("left hand value is: "+ leftHandOperand);
                    // This is a case-insensitive list membership test over the comma-separated
                    // entries of the right side; a null right side throws.
                    bool containsValue = rightHandOperand.ToUpper().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Contains((leftHandOperand ?? string.Empty).ToUpper().Trim());
                    logger.Info("checking whether " + rightHandOperand.ToUpper() + " contains " + leftHandOperand.ToUpper() +" is: "+containsValue);
                    return containsValue;
                }
                // Default mode is ordinal, case-sensitive string equality; two null operands
                // compare equal.
                return leftHandOperand == rightHandOperand;
            }
            else
            {
                // Logs only when the row exists but is stopped or paused; a missing row returns
                // false silently.
                if (query != null)
                {
                    logger.Info("Exiting from ScriptEngineEqual method as query id: "+ query.pqProgramId +" is not in running state");
                }
                return false;
            }
        }
    }
}
