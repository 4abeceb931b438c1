/*
 * Holds one log entry for a run of a scheduled query: when it ran, whether it was started by hand,
 * the log text and the schedule it belongs to.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class QueryAudit
    {
        public int au_ID { get; set; }

        /// <summary>
        /// Nullable, so an audit row can exist with no schedule id.
        /// </summary>
        public int? au_QueryScheduleId { get; set; }

        public DateTime? au_RunDateTime { get; set; }

        public string au_Log { get; set; }

        public bool? au_ManualRun { get; set; }

        public virtual QueriesSchedule QueriesSchedule { get; set; }
    }
}
