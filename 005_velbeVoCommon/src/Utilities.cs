using System;
using System.Configuration;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace velbeVo.Common
{
    /// <summary>
    /// Conversions between database values, the dd-MM-yyyy dates that screens and saved queries
    /// send, and the display strings, words and CSS classes that screens, reports and e-mail
    /// templates show. Dates are shown day first with the month as a word (14-Dec-2026), which
    /// Convert.ToDateTime reads back in any culture that uses English month names.
    /// </summary>
    public static class Utilities
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        private static readonly string[] InputDateFormats =
        {
            "dd-MM-yyyy", "d-M-yyyy", "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy HH:mm", "dd/MM/yyyy HH:mm",
            "dd-MM-yyyy HH:mm:ss", "dd-MMM-yyyy", "dd-MMM-yyyy HH:mm", "dd MMM yyyy", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ"
        };

        /// <summary>
        /// The token that a mailed notes link carries: a keyed hash of the enquiry and property
        /// codes under the Token setting, so that a link opens the notes of its own property only.
        /// </summary>
        public static string NotesLinkToken(int? enquiryCode, int? propertyCode)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["Token"] ?? "")))
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(enquiryCode + "/" + propertyCode))).Replace("-", "");
        }

        /// <summary>
        /// Reads a date typed or saved as text, day first (dd-MM-yyyy, dd/MM/yyyy, with or without a
        /// time) or ISO (yyyy-MM-dd). Blank or unreadable text gives null, which leaves that end of
        /// a range open.
        /// </summary>
        public static DateTime? GetTheDateTimeParsed(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return DateTime.TryParseExact(value.Trim(), InputDateFormats, Invariant, DateTimeStyles.None, out var date)
                ? date
                : (DateTime?)null;
        }

        /// <summary>
        /// A database or entity value as text; null and DBNull give an empty string.
        /// </summary>
        public static string ConvertToString(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value, Invariant);
        }

        /// <summary>
        /// A database or entity value as a number; null, DBNull and text that is not a whole number
        /// give null.
        /// </summary>
        public static int? ConvertToInt(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is string text)
                return int.TryParse(text.Trim(), NumberStyles.Integer, Invariant, out var number) ? number : (int?)null;
            try
            {
                return Convert.ToInt32(value, Invariant);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// As ConvertToInt, with 0 where there is no number.
        /// </summary>
        public static int ConvertToIntOnly(object value)
        {
            return ConvertToInt(value) ?? 0;
        }

        public static bool ConvertToBool(object value)
        {
            return ConvertToNullableBool(value) ?? false;
        }

        /// <summary>
        /// A bit column or flag text (true/false, 1/0, Y/N, Yes/No) as a bool; null, DBNull and
        /// anything else give null.
        /// </summary>
        public static bool? ConvertToNullableBool(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is bool flag)
                return flag;
            switch (Convert.ToString(value, Invariant).Trim().ToLowerInvariant())
            {
                case "true": case "1": case "y": case "yes":
                    return true;
                case "false": case "0": case "n": case "no":
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A date read from the database or the search index; null, DBNull and unreadable text give
        /// null.
        /// </summary>
        public static DateTime? ConvertToDaTimeFromDatabase(object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is DateTime date)
                return date;
            var text = Convert.ToString(value, Invariant);
            return GetTheDateTimeParsed(text)
                   ?? (DateTime.TryParse(text, Invariant, DateTimeStyles.None, out var parsed) ? parsed : (DateTime?)null);
        }

        /// <summary>
        /// The date alone as shown on screens and in e-mails: 14-Dec-2026; null gives null.
        /// </summary>
        public static string ConvertDisplayableDateTime(DateTime? value)
        {
            return value?.ToString("dd-MMM-yyyy", Invariant);
        }

        /// <summary>
        /// The date alone in report columns and templates, as ConvertDisplayableDateTime.
        /// </summary>
        public static string ConvertDateTime(DateTime? value)
        {
            return ConvertDisplayableDateTime(value);
        }

        /// <summary>
        /// Date and time: 14-Dec-2026 09:30 (a bare date ends in " 00:00"); null gives null.
        /// </summary>
        public static string ConvertToDateTimeString(DateTime? value)
        {
            return value?.ToString("dd-MMM-yyyy HH:mm", Invariant);
        }

        /// <summary>
        /// The time of day alone, 24-hour: 09:30; null gives null.
        /// </summary>
        public static string ConvertDateTimeToTime(DateTime? value)
        {
            return value?.ToString("HH:mm", Invariant);
        }

        /// <summary>
        /// The date in the day-first numeric form that dates are typed in: 14-12-2026.
        /// </summary>
        public static string ConvertToDateFormat(DateTime value)
        {
            return value.ToString("dd-MM-yyyy", Invariant);
        }

        /// <summary>
        /// The date in ISO form, yyyy-MM-dd, for sorting and for date inputs; null gives null.
        /// </summary>
        public static string ConvertIsoDateTime(DateTime? value)
        {
            return value?.ToString("yyyy-MM-dd", Invariant);
        }

        /// <summary>
        /// The local clock's offset from UTC, stored beside each local date and time: UTC+01:00.
        /// </summary>
        public static string GetUTCDifference()
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return "UTC" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm", Invariant);
        }

        /// <summary>
        /// The word for a progress code: 10 New, 20 Assigned, 30 Actioned, 40 Closed, 70 Action
        /// Required, 80 Possible Duplicate. Any other code is shown as it is.
        /// </summary>
        public static string ConvertToProgressWord(string progress)
        {
            switch (progress?.Trim())
            {
                case "10": return "New";
                case "20": return "Assigned";
                case "30": return "Actioned";
                case "40": return "Closed";
                case "70": return "Action Required";
                case "80": return "Possible Duplicate";
                default: return progress;
            }
        }

        /// <summary>
        /// The CSS class for a progress code: progress-new, progress-assigned, progress-actioned,
        /// progress-closed, progress-action-required, progress-duplicate; progress-other otherwise.
        /// </summary>
        public static string ConvertToProgressClass(string progress)
        {
            var word = ConvertToProgressWord(progress);
            return word == progress ? "progress-other" : word == "Possible Duplicate" ? "progress-duplicate" : "progress-" + word.ToLowerInvariant().Replace(' ', '-');
        }

        /// <summary>
        /// The checked flag (Y, Yes, 1 or true) as a word: Yes or No.
        /// </summary>
        public static string ConvertToChecked(string isChecked)
        {
            return ConvertToBool(isChecked) ? "Yes" : "No";
        }

        public static string ConvertToCheckedClass(string isChecked)
        {
            return ConvertToBool(isChecked) ? "checked" : "not-checked";
        }

        /// <summary>
        /// "highlight" when the next action (its date, and its HH:mm time where one is set) is
        /// already past; an empty string otherwise, and when there is no next action date.
        /// </summary>
        public static string HighlightCssIfNextActionTimeHasCrossed(DateTime? nextActionDate, string nextActionTime)
        {
            if (nextActionDate == null)
                return string.Empty;
            var due = nextActionDate.Value;
            if (due.TimeOfDay == TimeSpan.Zero && TimeSpan.TryParseExact(nextActionTime?.Trim() ?? "", new[] { @"hh\:mm", @"h\:mm", @"hh\:mm\:ss" }, Invariant, out var time))
                due = due.Date + time;
            return due < DateTime.Now ? "highlight" : string.Empty;
        }
    }
}
