/*
 * Holds one tracking record for an enquiry: status, user, type, description, stamps and the next
 * action.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class TrackingRecord
    {
        public int trCode { get; set; }
        public string trEmailID { get; set; }
        public string trStatus { get; set; }
        /// <summary>
        /// The date is a nullable DateTime and the time a separate string, so both are needed for
        /// the full moment.
        /// </summary>
        public DateTime? trDateStamp { get; set; }
        public string trTimeStamp { get; set; }
        public string trUserCode { get; set; }
        public string trType { get; set; }
        public string trDescription { get; set; }
        /// <summary>
        /// The next action is spread over a nullable date, a time string and the UTC string
        /// trUTCNextAction; nothing here keeps the three in step.
        /// </summary>
        public DateTime? trNextActionDate { get; set; }
        public string trNextActionTime { get; set; }
        public int? trenCode { get; set; }
        public string trUTCNextAction { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can load the enquiry lazily; trenCode is nullable, so a
        /// record may have no enquiry.
        /// </summary>
        public virtual Enquiry Enquiry { get; set; }
    }
}
