/*
 * Decides whether a scheduled program should fire now. RunSchedule resolves the node's Frequency
 * and Time values through ResolutionService built on the script context, then applies three gates
 * in order. The frequency must be daily. The program must not already have a non-manual audit row
 * dated today. Today's parsed run time must have passed. Only when all three hold does it return
 * true; every other path, including blank or unparseable input or a database error in the lookup,
 * ends in false.
 */
using velbeVo.ContinuousService.Common.Models;
using velbeVo.Dal;
using velbeVo.Dal.Models;
using log4net;
using System;
using System.Linq;
using System.Xml;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    public class RunSchedularService
    {
        /// <summary>
        /// Runs the schedule.
        /// </summary>
        /// <param name="xmlNode">The XML node.</param>
        /// <param name="scriptContext">The script context.</param>
        public bool RunSchedule(XmlNode xmlNode, ScriptContext scriptContext, Action<string> action)
        {
            ResolutionService resolutionService = new ResolutionService(scriptContext);

            string scheduleFrequency = resolutionService.Resolve(xmlNode, "Frequency");
            string scheduleTime = resolutionService.Resolve(xmlNode, "Time");

            ILog logger = LogManager.GetLogger("ScriptsLog");

            // Checked first, so programs that are not daily return before any database lookup
            // happens.
            if (!ProgramScheduleRunToday(scheduleFrequency))
            {
                logger.Debug("Program Schedule not supposed to run today.");
                return false;
            }

            // The last run is looked up by the program query's pqProgramId, not
            // ScriptContext.ProgramId; null means either no qualifying audit row or a failed
            // lookup.
            var lastRunDate = GetLastRunDate(scriptContext.CurrentProgramQuery.pqProgramId);
            logger.Info("Last Run Date: " + lastRunDate);

            if (lastRunDate.HasValue)
            {
                // Compared by calendar date only, so a run logged at 23:59 yesterday does not
                // block today, while one at 00:01 today blocks until tomorrow.
                if (lastRunDate.Value.Date == DateTime.Today)
                {
                    logger.Info("lastRunDate.HasValue && lastRunDate.Value.Date == DateTime.Today");
                    return false;
                }
            }

            var runScheduleTime = GetProgramRunScheduleTime(scheduleTime);
            logger.Info("runScheduleTime = " + runScheduleTime);

            // A null time means the program never fires. With Time "09:30", a call at 10:15
            // returns true and a call at 08:00 falls through to false.
            if (runScheduleTime.HasValue && runScheduleTime.Value <= DateTime.Now)
            {
                logger.Info("runScheduleTime.HasValue && runScheduleTime.Value > DateTime.Now");
                return true;
            }

            logger.Info("not time yet for today.");
            return false;
        }

        private bool ProgramScheduleRunToday(string frequency)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");

            logger.Debug("Entered into Program Schedule Run Today Method");

            // Only the value "Day", in any letter case, counts; "Daily", "Week", null or blank all
            // return false, so such schedules never pass the first gate.
            if (!string.IsNullOrWhiteSpace(frequency) && string.Equals(frequency, "Day", StringComparison.InvariantCultureIgnoreCase))
            {
                logger.Debug("Frequency : " + frequency);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Gets the last run date.
        /// </summary>
        /// <param name="paProgramId">The pa program id.</param>
        private DateTime? GetLastRunDate(int? paProgramId)
        {
            ILog programAuditLogger = LogManager.GetLogger("ScriptsLog");

            try
            {
                programAuditLogger.Debug("Entered into Get Last Run Date Method");

                using (velbeVoEntities context = new velbeVoLazyDisabledEntities())
                {
                    // Manual runs are excluded, and "!= true" keeps rows whose paManualRun is
                    // null, so those count as scheduled runs. All matching rows are loaded before
                    // sorting in memory.
                    var programAudits = context.ProgramAudits.Where(x => x.paProgramId == paProgramId && x.paManualRun != true).ToList();
                    if (programAudits.Any())
                    {
                        // In memory a descending sort puts null dates last, so a row without a
                        // date is picked only when every matching row lacks one; the check below
                        // then returns null.
                        var programAudit = programAudits.OrderByDescending(x => x.paCreatedDate).FirstOrDefault();                        

                        if (programAudit != null && programAudit.paCreatedDate != null)
                        {
                            var lastRunDate = programAudit.paCreatedDate.Value;
                            programAuditLogger.Info("Last run date when count not equal to zero: " + lastRunDate.ToString());

                            return lastRunDate;
                        }
                    }
                    
                }
            }
            catch (Exception exception)
            {
                // The error is logged and swallowed, so a failed lookup behaves like "never run"
                // and the once-per-day gate in RunSchedule is not applied.
                programAuditLogger.Error("Error occurred while getting last run date from program audits: " + exception?.ToString());
            }

            return null;
        }

        /// <summary>
        /// Gets the program run schedule time.
        /// </summary>
        /// <param name="time">The time.</param>
        private DateTime? GetProgramRunScheduleTime(string time)
        {
            ILog logger = LogManager.GetLogger("ScriptsLog");

            if (!string.IsNullOrWhiteSpace(time))
            {
                string runDateString = DateTime.Today.ToString("dd-MMM-yyyy") + " " + time;
                logger.Info("runDateString = " + runDateString);
                DateTime shouldBeRunDateTime;
                // The raw time value is parsed; a time-only string such as "09:30" gets today's
                // date from DateTime.TryParse, which the comparison with DateTime.Now relies on,
                // while a string carrying its own date keeps that date.
                if (DateTime.TryParse(time, out shouldBeRunDateTime))
                {
                    logger.Info("shouldBeRunDateTime = " + shouldBeRunDateTime.ToString());
                    return shouldBeRunDateTime;
                }
            }

            return null;
        }
    }
}
