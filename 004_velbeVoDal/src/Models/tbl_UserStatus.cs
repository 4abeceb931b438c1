/*
 * Holds a user's status across three user ids, with a UTC timestamp, the next action and its time,
 * an email, a GDPR sent time and a file name.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class tbl_UserStatus
    {
        public int ID { get; set; }
        /// <summary>
        /// All three user ids are strings, so a match against an int user key needs a conversion.
        /// </summary>
        public string velbeVoUserID { get; set; }
        public string TasUserID { get; set; }
        public string FivewinUserID { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Nullable timestamps, so no status time, next action time or GDPR send reads as null and
        /// not DateTime.MinValue.
        /// </summary>
        public DateTime? UTCTimestamp { get; set; }
        public string NextAction { get; set; }
        public DateTime? NextActionDateTime { get; set; }
        public string Email { get; set; }
        public DateTime? GDPRSentDateTime { get; set; }
        public string FileName { get; set; }
    }
}
