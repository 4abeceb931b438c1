/*
 * Copies one named field into the script context. It resolves the first FieldName and first
 * FieldValue children through ResolutionService and stores the value in the context property whose
 * name matches, ignoring case. Dates and booleans are converted, and an enquiry source name is
 * mapped to a source ID. Any exception, such as a missing child or a bad conversion, is logged and
 * swallowed, and that field stays unset. IsTrue always returns false, so as a logical node this
 * class never satisfies a condition.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineValue : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        public ScriptEngineValue(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
        }

        public override void Execute(ScriptContext scriptContext)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger("ScriptsLog");
            try
            {
                logger.Info("entered into ScriptEngineValue method");
                // Only the first child of each type is used; if either type is missing, the [0]
                // index throws and the catch logs it.
                List<ScriptEngineFieldValue> scriptEngineFieldValue =
                    Children.Where(x => x is ScriptEngineFieldValue).Cast<ScriptEngineFieldValue>().ToList();
                List<ScriptEngineFieldName> scriptEngineFieldName =
                   Children.Where(x => x is ScriptEngineFieldName).Cast<ScriptEngineFieldName>().ToList();
                logger.Info("getting FieldName and FieldValues in Value tag");
                var fieldName = new ResolutionService(scriptContext).Resolve(scriptEngineFieldName[0].FieldName);
                // The check below does nothing when either resolved string is null or empty, so a
                // blank value cannot clear a field that is already set.
                var fieldValue = new ResolutionService(scriptContext).Resolve(scriptEngineFieldValue[0].FieldValue);
                // The resolved values decide which field is set and what is stored.
                if (!string.IsNullOrEmpty(fieldName) && !string.IsNullOrEmpty(fieldValue))
                {
                    logger.Info("Text inside FieldName tag is: " + fieldName);
                    logger.Info("Text inside FieldValue tag is: " + fieldValue);
                    // Each name has its own if rather than else-if, but since the names all
                    // differ, at most one branch runs.
                    if (fieldName.Equals("ClientName", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.ClientName = fieldValue;
                    }
                    if (fieldName.Equals("ClientEmailId", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.ClientEmailAddress = fieldValue;
                    }
                    if (fieldName.Equals("ArrivalDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info("Entered into ArrivalDate in ScriptEngineValue");
                        // Convert.ToDateTime parses with the current culture, so a day-and-month
                        // string can be read either way depending on the machine. An unparseable
                        // string throws before the field is set.
                        logger.Info(fieldName + " is: " + Convert.ToDateTime(fieldValue));
                        scriptContext.ArrivalDate = Convert.ToDateTime(fieldValue);
                    }
                    if (fieldName.Equals("DepartureDate", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info("Entered into DepartureDate in ScriptEngineValue");
                        logger.Info(fieldName + " is: " + Convert.ToDateTime(fieldValue));
                        scriptContext.DepartureDate = Convert.ToDateTime(fieldValue);
                    }
                    if (fieldName.Equals("City", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.City = fieldValue;
                    }
                    if (fieldName.Equals("Country", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.Country = fieldValue;
                    }
                    if (fieldName.Equals("AssignEnquiryTo", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.AssignEnquiryTo = fieldValue;
                    }
                    if (fieldName.Equals("Automated", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        // bool.Parse accepts only true or false, ignoring case and surrounding
                        // whitespace; values such as yes or 1 throw and are caught below.
                        logger.Info("Converting automated value to bool type: " + bool.Parse(fieldValue));
                        scriptContext.Automated = bool.Parse(fieldValue);
                    }
                    if (fieldName.Equals("PropertiesCount", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        // Kept as the resolved string with no numeric conversion, as are
                        // SpecificApartment, Adults and Children below.
                        scriptContext.PropertiesCount = fieldValue;
                    }
                    if (fieldName.Equals("SpecificApartment", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.SpecificApartment = fieldValue;
                    }
                    if (fieldName.Equals("Adults", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.Adults = fieldValue;
                    }
                    if (fieldName.Equals("Children", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        scriptContext.Children = fieldValue;
                    }
                    if (fieldName.Equals("EnquirySource", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.Info(fieldName + " is: " + fieldValue);
                        // Always true here, because the outer check already rejected a null value.
                        if (fieldValue != null)
                        {
                            // Looks up the trimmed name, and a null or zero ID is treated as not
                            // found.
                            int? sourceId = SourceService.GetSourceId(fieldValue.Trim());
                            if ((sourceId == null || sourceId == 0) && !string.IsNullOrWhiteSpace(fieldValue))
                            {
                                // The new source is added with the untrimmed value, and its soCode
                                // becomes SourceId; if AddSource returns null, SourceId keeps its
                                // earlier value.
                                int? newSourceId = SourceService.AddSource(fieldValue)?.soCode;
                                if (newSourceId != null)
                                {
                                    scriptContext.SourceId = newSourceId.Value;
                                }
                            }
                            else
                            {
                                // Also reached for a whitespace-only value. In that case a zero ID
                                // is stored, while a null ID leaves SourceId unchanged.
                                if (sourceId != null)
                                {
                                    scriptContext.SourceId = sourceId.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("error occurred in ScriptEngineValue method with exception: " + ex);
            }
        }

        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger("ScriptsLog");
            logger.Info("Entered into IsTrue block of ScriptEngineValue");
            // Ignores both arguments.
            return false;
        }
    }
}
