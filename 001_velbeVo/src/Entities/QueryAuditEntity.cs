using System;

namespace velbeVo.Entities
{
    /// <summary>
    /// One run of a query schedule as the audit list shows it: when it ran and what it logged.
    /// </summary>
    public class QueryAuditEntity
    {
        public DateTime? au_RunDateTime { get; set; }
        public string au_Log { get; set; }
    }
}
