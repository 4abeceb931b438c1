// Stands in for SolrNet and the Solr server: how stored values are written as text and compared.
using System;
using System.Globalization;

namespace SolrNet
{
    internal static class FieldValues
    {
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd"
        };

        /// <summary>A value as the index holds it: invariant numbers, true/false, dates as 2020-01-31T00:00:00Z.</summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case DateTime d: return d.ToString(DateFormats[0], CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static bool TryDate(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static bool TryNumber(string text, out double number)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                   && !double.IsNaN(number) && !double.IsInfinity(number);
        }

        /// <summary>Numbers compare as numbers, dates as dates, anything else as text ignoring case.</summary>
        public static int Compare(string a, string b)
        {
            if (TryNumber(a, out var na) && TryNumber(b, out var nb))
            {
                return na.CompareTo(nb);
            }

            if (TryDate(a, out var da) && TryDate(b, out var db))
            {
                return da.CompareTo(db);
            }

            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Equal(string value, string term)
        {
            return Compare(value, term) == 0;
        }
    }
}
