/*
 * Checks a booking's dates and property type and decides whether an enquiry should pass. The
 * constructor reads a PropertyType attribute. IsTrue takes the first operand child as the check's
 * mode and the second as a date. It compares them with scriptContext.BookingDetails and returns
 * false only when the date matches and the property type matches case-insensitively. Execute does
 * nothing, so the node acts only through IsTrue.
 */
using System;
using System.Linq;
using System.Xml;
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineExcludeDate : ScriptEngineBaseNode, IScriptEngineLogicalNode
    {
        /// <summary>
        /// Stays null when the attribute is absent. Every mode requires it to be non-empty, so a
        /// node without it always returns false from IsTrue.
        /// </summary>
        private readonly string _propertyType;

        public ScriptEngineExcludeDate(XmlNode xmlNode, Action<string, int> saveAuditRecord)
            : base(xmlNode, saveAuditRecord)
        {
            var propertyTypeAttribute = xmlNode.Attributes?["PropertyType"];
            if (propertyTypeAttribute != null)
            {
                _propertyType = propertyTypeAttribute.Value;
            }
        }
        public override void Execute(ScriptContext scriptContext)
        {
        }
        public bool IsTrue(Enquiry enquiry, ScriptContext scriptContext)
        {
            ILog _log = LogManager.GetLogger("ScriptsLog");
            try
            {
                // Operands are taken in child order. With no operand children, the index below
                // throws; the catch handles it and IsTrue returns false.
                var nativeChildren = Children.Where(x => x is ScriptEngineOperand)
                    .Cast<ScriptEngineOperand>().ToList();

                #region Defining Logic for 'ArrivalDateNotEqualsTo'
                if (nativeChildren[0].OperandValue == "ArrivalDateNotEqualsTo" && !string.IsNullOrEmpty(_propertyType))
                {
                    // Parsed with Convert.ToDateTime under the current culture, and an unparseable
                    // value lands in the catch and gives false. The equality below compares both
                    // date and time, so a value with no time part matches only a booking date at
                    // midnight.
                    var arrivalDate = Convert.ToDateTime(nativeChildren[1].OperandValue);

                    // When the booking or its arrival date is missing, this mode returns nothing
                    // here and the code falls through to the final false.
                    if (scriptContext.BookingDetails?.ArrivalDate != null)
                    {
                        _log.Info("arrival date check provided in scripts is: " + nativeChildren[1].OperandValue);
                        _log.Info("Arrival date of enquiry " + enquiry.enCode + " from fivewin is " + scriptContext.BookingDetails?.ArrivalDate);
                        if (arrivalDate == scriptContext.BookingDetails?.ArrivalDate)
                        {
                            // The null-conditional guards only BookingDetails. A null PropertyType
                            // throws on ToUpper, and the catch turns that into false.
                            if (_propertyType.ToUpper() == scriptContext.BookingDetails?.PropertyType.ToUpper())
                            {
                                return false;
                            }
                            else
                                return true;
                        }
                        // When the dates differ, the enquiry passes whatever the property type is.
                        return true;
                    }
                }
                #endregion
                #region Defining Logic for 'DepartureDateNotEqualsTo'
                if (nativeChildren[0].OperandValue == "DepartureDateNotEqualsTo" && !string.IsNullOrEmpty(_propertyType))
                {
                    var departureDate = Convert.ToDateTime(nativeChildren[1].OperandValue);

                    if (scriptContext.BookingDetails?.DepartureDate != null)
                    {
                        _log.Info("Departure date check provided in scripts is: " + nativeChildren[1].OperandValue);
                        _log.Info("Departure date of enquiry " + enquiry.enCode + " from fivewin is " + scriptContext.BookingDetails?.DepartureDate);
                        if (departureDate == scriptContext.BookingDetails?.DepartureDate)
                        {
                            if (_propertyType.ToUpper() == scriptContext.BookingDetails?.PropertyType.ToUpper())
                            {
                                return false;
                            }
                            else
                                return true;
                        }
                        return true;
                    }
                }
                #endregion
                #region Defining Logic for 'ArrivaOrDepartureDateNotEqualsTo'
                // The mode name must match this spelling exactly. This mode needs both dates
                // present and excludes on a match with either one.
                if (nativeChildren[0].OperandValue == "ArrivaOrDepartureDateNotEqualsTo" && !string.IsNullOrEmpty(_propertyType))
                {
                    var date = Convert.ToDateTime(nativeChildren[1].OperandValue);

                    if (scriptContext.BookingDetails?.ArrivalDate != null && scriptContext.BookingDetails?.DepartureDate != null)
                    {
                        _log.Info("ArrivaOrDepartureDateNotEqualsTo provided in scripts is: " + nativeChildren[1].OperandValue);
                        _log.Info("Departure date: " + scriptContext.BookingDetails?.DepartureDate + " and arrival date: " + scriptContext.BookingDetails?.ArrivalDate + " for enquiry " + enquiry.enCode + " from fivewin is " + scriptContext.BookingDetails?.DepartureDate);
                        if (date == scriptContext.BookingDetails?.ArrivalDate || date == scriptContext.BookingDetails?.DepartureDate)
                        {
                            if (_propertyType.ToUpper() == scriptContext.BookingDetails?.PropertyType.ToUpper())
                            {
                                return false;
                            }
                            else
                                return true;
                        }
                        return true;
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                _log.Error("Error occurred in ScriptEngineExcludeDate with exception: " + e);
            }
            // Reached for an unknown mode, an empty _propertyType, missing booking dates, or any
            // exception.
            return false;
        }
    }
}
