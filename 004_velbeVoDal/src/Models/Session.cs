/*
 * Holds one session row: who started it, when, when it was last used and a live flag.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class Session
    {
        public int seCode { get; set; }
        /// <summary>
        /// The start date is a nullable DateTime, while the start time and last-used time are
        /// strings that must be parsed before any comparison.
        /// </summary>
        public DateTime? seDateStarted { get; set; }
        public string seLastTimeUsed { get; set; }
        public string seLiveFlag { get; set; }
        public string seTimeStarted { get; set; }
        public string seUserCode { get; set; }
    }
}
