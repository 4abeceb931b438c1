/*
 * Holds system-wide settings in one row, with display names and length limits supplied by
 * SystemControlMetaData.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// The buddy class provides the attributes for the matching members here.
    /// </summary>
    [MetadataType(typeof(SystemControlMetaData))]
    public class SystemControl
    {
        public int syCode { get; set; }
        public string syCss2 { get; set; }
        /// <summary>
        /// Nullable, so a system that has never run a purge reads null and not a date.
        /// </summary>
        public DateTime? syLastPurgeRun { get; set; }
        public string syDefaultController { get; set; }
        public string syFailedEmailAddress { get; set; }
        /// <summary>
        /// Held as a string, so a row count must be parsed before use; the 25-character limit is
        /// the only check.
        /// </summary>
        public string syNumberOfDisplayedRows { get; set; }
        /// <summary>
        /// A string as well; no rule here requires it to be numeric.
        /// </summary>
        public string sySessionControlTimeout { get; set; }
    }

    /// <summary>
    /// Holds only attributes for SystemControl; names must match for the rules to apply.
    /// </summary>
    public class SystemControlMetaData
    {
        [ScaffoldColumn(true)]
        public int syCode { get; set; }

        [DisplayName("CSS2 File")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string syCss2 { get; set; }

        /// <summary>
        /// The only member with no length limit, as it is a date and not a string.
        /// </summary>
        [DisplayName("Last Purge Run")]
        public DateTime? syLastPurgeRun { get; set; }

        [DisplayName("Default Controller")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string syDefaultController { get; set; }

        [DisplayName("Failed Email Address")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string syFailedEmailAddress { get; set; }

        [DisplayName("Number of Displayed Columns")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string syNumberOfDisplayedRows { get; set; }

        [DisplayName("Session Control Timeout")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string sySessionControlTimeout { get; set; }
    }
}
