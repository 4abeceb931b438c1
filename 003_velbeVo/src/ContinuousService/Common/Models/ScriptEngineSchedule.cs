/*
 * Decides whether a scheduled program runs now and works out when it should run next. The
 * Frequency and Time attributes are resolved through ResolutionService against the context, then
 * compared with scriptContext.NextRunDate. When the program is due, only the first child is
 * executed, and CanExecutableNow, Message and UpdatedNextRunDate are written back to the context
 * for the caller to read.
 */
using System;
using System.Linq;
using velbeVo.ContinuousService.Common.ScriptEngine;
using System.Xml;
using log4net;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineSchedule : ScriptEngineBaseNode
    {
        /// <summary>
        /// Number of days between runs once resolved. It must resolve to an integer string, or
        /// Convert.ToInt32 throws and the catch logs it.
        /// </summary>
        public string Frequency { get; set; }
        public string Time { get; set; }

        public ScriptEngineSchedule(XmlNode xmlNode, Action<string, int> saveAuditRecord) : base(xmlNode, saveAuditRecord)
        {
            if (xmlNode.Attributes?["Frequency"] != null)
            {
                Frequency = xmlNode.Attributes["Frequency"].Value;
            }
            if (xmlNode.Attributes?["Time"] != null)
            {
                Time = xmlNode.Attributes["Time"].Value;
            }
        }

        public override void Execute(ScriptContext scriptContext)
        {
            var _logger = LogManager.GetLogger("ScriptsLog");
            try
            {
                _logger.Debug("Executing ScriptEngineSchedule.");
                var resolutionService = new ResolutionService(scriptContext);
                var freqDays = resolutionService.Resolve(Frequency);
                var time = resolutionService.Resolve(Time);
                // This combined string is only logged; the dates used below are computed
                // separately.
                var nextRunDate = freqDays + "Day " + time;
                _logger.Info("Next run date: " + nextRunDate);
                _logger.Info("scriptContext.NextRunDate is: " + scriptContext.NextRunDate);

                var nextRunDateInstance = DateTime.Now;
                // Today's date joined with the resolved time and parsed with the current culture;
                // a time that won't parse throws into the catch.
                var todayDate = Convert.ToDateTime(nextRunDateInstance.ToShortDateString() + ' ' + time);
                _logger.Info("Calculated next run date for scheduler is: " + todayDate);

                var updatedNextRunDate = DateTime.Now;
                //To check whether the script is being ran for the first time
                if (scriptContext.NextRunDate == DateTime.MinValue && todayDate <= DateTime.Now)
                {
                    _logger.Info("scriptContext.NextRunDate: " + scriptContext.NextRunDate);
                    // First run: with Frequency 7 and Time 09:00 at 10:30, the child runs and
                    // UpdatedNextRunDate becomes 09:00 seven days later. Before 09:00 no branch
                    // matches and the context is left unchanged.
                    Children.FirstOrDefault()?.Execute(scriptContext);
                    scriptContext.CanExecutableNow = true;
                    scriptContext.Message = $"Program Executed Successfully at : {DateTime.Now.ToLongDateString()}";
                    _logger.Info(scriptContext.Message);

                    // This local value is only logged. The context gets the same day count, but
                    // with the clock set to the resolved time.
                    updatedNextRunDate = DateTime.Now.AddDays(Convert.ToInt32(freqDays));
                    _logger.Info("Next run date: " + updatedNextRunDate);
                    scriptContext.UpdatedNextRunDate = Convert.ToDateTime(DateTime.Now.AddDays(Convert.ToInt32(freqDays)).ToShortDateString() + ' ' + time);
                    _logger.Info("UpdatedNextRunDate is: " + scriptContext.UpdatedNextRunDate);
                }
                else if (scriptContext.NextRunDate != DateTime.MinValue)
                {
                    if (scriptContext.NextRunDate <= DateTime.Now)
                    {
                        _logger.Info("scriptContext.NextRunDate: " + scriptContext.NextRunDate);
                        Children.FirstOrDefault()?.Execute(scriptContext);
                        scriptContext.CanExecutableNow = true;
                        scriptContext.Message = $"Program Executed Successfully at : {DateTime.Now.ToLongDateString()}";
                        _logger.Info("Program Executed Successfully at : " + DateTime.Now.ToLongDateString());
                        _logger.Info(scriptContext.Message);
                        // Later runs add the days to the current moment, not to the resolved time:
                        // running at 10:30 with Frequency 7 gives 10:30 seven days later.
                        updatedNextRunDate = updatedNextRunDate.AddDays(Convert.ToInt32(freqDays));
                        scriptContext.UpdatedNextRunDate = updatedNextRunDate;
                        _logger.Info("scriptContext.UpdatedNextRunDate is: " + scriptContext.UpdatedNextRunDate);
                    }
                    else
                    {
                        // NextRunDate is still in the future, so nothing runs and the caller is
                        // told through CanExecutableNow being false.
                        scriptContext.CanExecutableNow = false;
                        scriptContext.Message = "Program Schedule not supposed to run today.";
                        _logger.Info("Program Schedule not supposed to run today.");
                        _logger.Info(scriptContext.Message);
                    }
                }


            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred in ScriptEngineSchedule method with exception: " + ex);

            }
        }
    }
}
