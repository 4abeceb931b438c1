/*
 * Row shape for job history: job id, name, last run time, status, duration, message and next run
 * time.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class ssisjobhistory
    {
        /// <summary>
        /// A Guid value type, so it is never null; both run times are nullable, so a job that has
        /// never run, or has no next run, reads null.
        /// </summary>
        public Guid JobID { get; set; }
        public string JobName { get; set; }
        public DateTime? LastRunDateTime { get; set; }
        public string LastRunStatus { get; set; }
        public string LastRunDuration { get; set; }
        public string LastRunStatusMessage { get; set; }
        public DateTime? NextRunDateTime { get; set; }
    }
}
