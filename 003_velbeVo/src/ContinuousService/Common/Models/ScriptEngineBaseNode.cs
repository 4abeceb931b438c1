/*
 * Builds a tree of script nodes from an XML element. Each child element is passed to
 * ScriptEngineService.ConvertXmlNodeToScriptEngineNode, and a node that comes back gets an order
 * number, is filed under the typed property or list for its class, and is appended to Children.
 * Every class deriving from this one builds its own children the same way, so a script is parsed
 * as a tree, one level per constructor. Derived classes supply Execute and read the typed
 * properties, Conditions or Operands to find the children they act on. A child that fails to build
 * is logged and left out, so a bad element yields a partial tree rather than a failed load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Base class for the node types that follow; parsing is shared here, while execution and any
    /// truth test (IsTrue on the logical nodes) belong to derived classes.
    /// </summary>
    public abstract class ScriptEngineBaseNode: IScriptEngineNode
    {
        /// <summary>
        /// Runs before any derived constructor body, so a derived constructor such as
        /// ScriptEngineFilters finds Children and the typed properties already filled from the same
        /// xmlNode. saveAuditRecord is only stored; nothing here calls it.
        /// </summary>
        protected ScriptEngineBaseNode(XmlNode xmlNode, Action<string, int> saveAuditRecord)
        {
            var logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("entered into ScriptEngineBaseNode method");
                SaveAuditRecord = saveAuditRecord;

                // SequenceOrder is read here, and the parent's loop below keeps this value for
                // child nodes that declare the attribute, numbering only the others.
                if (xmlNode.Attributes?["SequenceOrder"] != null)
                {
                    // Convert.ToInt32 throws FormatException for non-numeric text. That reaches
                    // the outer catch before Children is created, so such a node keeps Children
                    // null and has no child nodes.
                    OrderNumber = Convert.ToInt32(xmlNode.Attributes["SequenceOrder"].Value);
                }

                // Position counter for children. It advances once for each non-null converted
                // child, including children that keep their own SequenceOrder and children the
                // dispatch below rejects. Example: with children A, B (SequenceOrder 5) and C, the
                // result is A=1, B=5, C=3. Nothing stops an explicit value from matching a
                // generated one.
                int count = 1;
                // Created fresh on every construction. A null from the converter, or a child whose
                // handling throws, is never added to it.
                Children = new List<IScriptEngineNode>();
                // ChildNodes holds every kind of XML node, text and comments included. The
                // converter decides what becomes of those, and any null it returns is skipped.
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    // Per-child try: a failing child is logged and dropped, and its siblings are
                    // still processed.
                    try
                    {
                        // Any exception raised while converting this child, inside the converter,
                        // is caught by the per-child catch below.
                        var node = ScriptEngineService.ConvertXmlNodeToScriptEngineNode(childNode);
                        if (node != null)
                        {
                            // Post-increment, so the first converted child gets 1 and the next
                            // gets 2.
                            var position = count++;
                            if (childNode.Attributes?["SequenceOrder"] == null)
                            {
                                node.OrderNumber = position;
                            }
                        }

                        // Routes the node to a slot by its runtime class. The tests run top to
                        // bottom and stop at the first match, so a class has to be tested before
                        // any class it derives from. ScriptEngineExecuteOnCondition derives from
                        // ScriptEngineCondition and is tested first, so it goes to its own
                        // property instead of Conditions. A new node type needs its own branch
                        // here, or it falls to the final else.
                        if (node != null)
                        {
                            if (node is ScriptEngineSchedule)
                            {
                                // Single-valued slots like this one keep only the last child of
                                // their class. An earlier sibling of the same class is overwritten
                                // here but stays in Children.
                                ScriptEngineSchedule = node as ScriptEngineSchedule;
                            }
                            else if (node is ScriptEngineContinuous)
                            {
                                ScriptEngineContinuous = node as ScriptEngineContinuous;
                            }
                            else if (node is ScriptEngineRunForEachEnquiry)
                            {
                                ScriptEngineRunForEachEnquiry = node as ScriptEngineRunForEachEnquiry;
                            }
                            else if (node is ScriptEngineRunForEachNewEmailReceived)
                            {
                                ScriptEngineRunForEachNewEmailReceived = node as ScriptEngineRunForEachNewEmailReceived;
                            }
                            else if (node is ScriptEngineNotEqual)
                            {
                                ScriptEngineNotEqual = node as ScriptEngineNotEqual;
                            }
                            else if (node is ScriptEngineRun)
                            {
                                ScriptEngineRun = node as ScriptEngineRun;
                            }
                            else if (node is ScriptEngineSequence)
                            {
                                ScriptEngineSequence = node as ScriptEngineSequence;
                            }
                            else if (node is ScriptEngineExecuteOnCondition)
                            {
                                ScriptEngineExecuteOnCondition = node as ScriptEngineExecuteOnCondition;
                            }
                            else if (node is ScriptEngineSendMail)
                            {
                                ScriptEngineSendMail = node as ScriptEngineSendMail;
                            }
                            else if (node is ScriptEngineFilters)
                            {
                                ScriptEngineFilters = node as ScriptEngineFilters;
                            }
                            else if (node is ScriptEngineBetween)
                            {
                                ScriptEngineBetween = node as ScriptEngineBetween;
                            }
                            else if (node is ScriptEngineWriteToLog)
                            {
                                ScriptEngineWriteToLog = node as ScriptEngineWriteToLog;
                            }
                            else if (node is ScriptEngineExecuteScript)
                            {
                                ScriptEngineExecuteScript = node as ScriptEngineExecuteScript;
                            }
                            else if (node is ScriptEngineQueryName)
                            {
                                ScriptEngineQueryName = node as ScriptEngineQueryName;
                            }
                            else if (node is ScriptEngineCondition)
                            {
                                // Conditions and Operands are the two list slots. Every matching
                                // child is appended to them in document order, with none
                                // overwritten.
                                Conditions.Add(node as ScriptEngineCondition);
                            }
                            else if (node is ScriptEngineIndividualValue)
                            {
                                Operands.Add(node as ScriptEngineIndividualValue);
                            }
                            else if (node is ScriptEngineSatisfied)
                            {
                                ScriptEngineSatisfied = node as ScriptEngineSatisfied;
                            }
                            else if (node is ScriptEngineNotSatisfied)
                            {
                                ScriptEngineNotSatisfied = node as ScriptEngineNotSatisfied;
                            }
                            else if (node is ScriptEngineLessThan)
                            {
                                ScriptEngineLessThan = node as ScriptEngineLessThan;
                            }
                            else if (node is ScriptEngineGreaterThan)
                            {
                                ScriptEngineGreaterThan = node as ScriptEngineGreaterThan;
                            }
                            else if (node is ScriptEngineEqual)
                            {
                                ScriptEngineEqual = node as ScriptEngineEqual;
                            }
                            else if (node is ScriptEngineOperand)
                            {
                                ScriptEngineOperand = node as ScriptEngineOperand;
                            }
                            else if (node is ScriptEngineAndCondition)
                            {
                                ScriptEngineAndCondition = node as ScriptEngineAndCondition;
                            }
                            else if (node is ScriptEngineORCondition)
                            {
                                ScriptEngineOrCondition = node as ScriptEngineORCondition;
                            }
                            else if (node is ScriptEngineUpdate)
                            {
                                ScriptEngineUpdate = node as ScriptEngineUpdate;
                            }
                            else if (node is ScriptEngineCheckAvailability)
                            {
                                ScriptEngineCheckAvailability = node as ScriptEngineCheckAvailability;
                            }
                            else if (node is ScriptEngineAssign)
                            {
                                ScriptEngineAssign = node as ScriptEngineAssign;
                            }
                            else if (node is ScriptEngineCreateNewEnquiry)
                            {
                                ScriptEngineCreateNewEnquiry = node as ScriptEngineCreateNewEnquiry;
                            }
                            else if (node is ScriptEngineValue)
                            {
                                ScriptEngineValue = node as ScriptEngineValue;
                            }
                            else if (node is ScriptEngineFieldValue)
                            {
                                ScriptEngineFieldValue = node as ScriptEngineFieldValue;
                            }
                            else if (node is ScriptEngineDetails)
                            {
                                ScriptEngineDetails = node as ScriptEngineDetails;
                            }
                            else if (node is ScriptEngineFieldName)
                            {
                                ScriptEngineFieldName = node as ScriptEngineFieldName;
                            }
                            else if (node is ScriptEngineIterate)
                            {
                                ScriptEngineIterate = node as ScriptEngineIterate;
                            }
                            else if (node is ScriptEngineWriteToActionsTab)
                            {
                                ScriptEngineWriteToActionsTab = node as ScriptEngineWriteToActionsTab;
                            }
                            else if (node is ScriptEngineGreaterThanOrEqual)
                            {
                                ScriptEngineGreaterThanOrEqual = node as ScriptEngineGreaterThanOrEqual;
                            }
                            else if (node is ScriptEngineProcessFivewinEntries)
                            {
                                ScriptEngineProcessFivewinEntries = node as ScriptEngineProcessFivewinEntries;
                            }
                            else if (node is ScriptEngineExcludeDate)
                            {
                                ScriptEngineExcludeDate = node as ScriptEngineExcludeDate;
                            }
                            else if (node is ScriptEngineDuplicateEnquiry)
                            {
                                ScriptEngineDuplicateEnquiry = node as ScriptEngineDuplicateEnquiry;
                            }
                            else
                            {
                                // An unmatched class is logged and then thrown. The per-child
                                // catch absorbs the exception, so the node is left out of Children
                                // even though it has already used a position number.
                                logger.Info("node: " + childNode +
                                            " is not implemented");
                                throw new NotImplementedException();
                            }
                        }

                        // Reached only when some branch above matched. Children therefore holds
                        // the same objects as the typed slots, in document order.
                        if (node != null)
                        {
                            Children.Add(node);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers the NotImplementedException above as well as anything thrown by
                        // the conversion call, and logs it per child.
                        logger.Error("error occurred in ScriptEngineBaseNodes with exception: " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-child handling, such as a non-integer
                // SequenceOrder. The object is still created, keeping whatever state was set
                // before the failure.
                logger.Error("Error occurred in ScriptEngineBaseNode method with exception: " + ex);
            }
        }

        /// <summary>
        /// Set from this node's own SequenceOrder, or by a parent's loop when that attribute is
        /// absent. It stays 0 when neither applies.
        /// </summary>
        public int OrderNumber { get; set; }
        /// <summary>
        /// Each derived class defines what running the node does; the base constructor never calls
        /// it.
        /// </summary>
        public abstract void Execute(ScriptContext scriptContext);
        /// <summary>
        /// Every successfully converted child in document order. OrderNumber is not used to sort it
        /// here.
        /// </summary>
        public List<IScriptEngineNode> Children { get; set; }
        public ScriptEngineSchedule ScriptEngineSchedule { get; set; }
        public ScriptEngineContinuous ScriptEngineContinuous { get; set; }
        public ScriptEngineRunForEachEnquiry ScriptEngineRunForEachEnquiry { get; set; }
        public ScriptEngineRunForEachNewEmailReceived ScriptEngineRunForEachNewEmailReceived { get; set; }
        public ScriptEngineNotEqual ScriptEngineNotEqual { get; set; }
        public ScriptEngineExecuteOnCondition ScriptEngineExecuteOnCondition { get; set; }
        public ScriptEngineSendMail ScriptEngineSendMail { get; set; }
        public ScriptEngineFilters ScriptEngineFilters { get; set; }
        public ScriptEngineBetween ScriptEngineBetween { get; set; }
        public ScriptEngineWriteToLog ScriptEngineWriteToLog { get; set; }
        public ScriptEngineExecuteScript ScriptEngineExecuteScript { get; set; }
        public ScriptEngineQueryName ScriptEngineQueryName { get; set; }
        public ScriptEngineSequence ScriptEngineSequence { get; set; }
        public ScriptEngineCondition ScriptEngineCondition { get; set; }
        public ScriptEngineRun ScriptEngineRun { get; set; }
        public ScriptEngineOperand ScriptEngineOperand { get; set; }
        public ScriptEngineSatisfied ScriptEngineSatisfied { get; set; }
        public ScriptEngineNotSatisfied ScriptEngineNotSatisfied { get; set; }
        public ScriptEngineLessThan ScriptEngineLessThan { get; set; }
        public ScriptEngineGreaterThan ScriptEngineGreaterThan { get; set; }
        public ScriptEngineAndCondition ScriptEngineAndCondition { get; set; }
        public ScriptEngineORCondition ScriptEngineOrCondition { get; set; }
        public ScriptEngineEqual ScriptEngineEqual { get; set; }
        /// <summary>
        /// Initialised at declaration, which C# runs before the constructor body, so the Add calls
        /// in the loop find these lists already present.
        /// </summary>
        public IList<ScriptEngineIndividualValue> Operands { get; set; } = new List<ScriptEngineIndividualValue>();
        public IList<ScriptEngineCondition> Conditions { get; set; } = new List<ScriptEngineCondition>();
        public ScriptEngineUpdate ScriptEngineUpdate { get; set; }
        public ScriptEngineCheckAvailability ScriptEngineCheckAvailability { get; set; }
        public ScriptEngineAssign ScriptEngineAssign { get; set; }
        public ScriptEngineCreateNewEnquiry ScriptEngineCreateNewEnquiry { get; set; }
        public ScriptEngineValue ScriptEngineValue { get; set; }
        public ScriptEngineFieldValue ScriptEngineFieldValue { get; set; }
        public ScriptEngineDetails ScriptEngineDetails { get; set; }
        public ScriptEngineFieldName ScriptEngineFieldName { get; set; }
        public ScriptEngineIterate ScriptEngineIterate { get; set; }
        public ScriptEngineWriteToActionsTab ScriptEngineWriteToActionsTab { get; set; }
        public ScriptEngineGreaterThanOrEqual ScriptEngineGreaterThanOrEqual { get; set; }
        public ScriptEngineProcessFivewinEntries ScriptEngineProcessFivewinEntries { get; set; }
        public ScriptEngineExcludeDate ScriptEngineExcludeDate { get; set; }
        public ScriptEngineDuplicateEnquiry ScriptEngineDuplicateEnquiry { get; set; }
        /// <summary>
        /// Stored for derived classes; nothing in this class invokes it.
        /// </summary>
        protected Action<string, int> SaveAuditRecord;
    }
}
