using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace velbeVo.Controllers
{
    /// <summary>
    /// The filter that a screen sends as a SQL condition (prEnCode = 12 AND prStatus &lt;&gt; 'D'), rebuilt so
    /// that only the columns of the rows it filters, numbers, comparisons and the words below reach the
    /// SQL, and each quoted text goes as a parameter. Anything else is refused.
    /// </summary>
    internal static class SqlFilter
    {
        private static readonly string[] Words = { "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "BETWEEN", "WHERE", "ORDER", "BY", "ASC", "DESC" };

        private static readonly Regex Part = new Regex(@"\G\s*(?:N?'(?<text>(?:[^']|'')*)'|(?<name>[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)?)|(?<number>-?\d+(?:\.\d+)?)|(?<symbol><>|!=|<=|>=|[=<>(),+]))");

        /// <summary>The condition in SQL with its texts as @p0, @p1, ... in parameters.</summary>
        public static string Parameterize(string condition, out SqlParameter[] parameters, params Type[] rows)
        {
            var columns = rows.SelectMany(row => row.GetProperties()).Select(property => property.Name).ToList();
            var sql = new List<string>();
            var values = new List<SqlParameter>();
            var at = 0;
            condition = condition?.TrimEnd() ?? string.Empty;
            for (var part = Part.Match(condition); part.Success; part = part.NextMatch())
            {
                at = part.Index + part.Length;
                var name = part.Groups["name"].Value;
                if (part.Groups["text"].Success)
                {
                    values.Add(new SqlParameter("@p" + values.Count, part.Groups["text"].Value.Replace("''", "'")));
                    sql.Add(values.Last().ParameterName);
                }
                else if (name.Length > 0 && !Words.Contains(name, StringComparer.OrdinalIgnoreCase) &&
                         !columns.Contains(name.Split('.').Last(), StringComparer.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The filter names " + name + ", which is not a column.");
                }
                else
                {
                    sql.Add(part.Value.Trim());
                }
            }

            if (at < condition.Length)
            {
                throw new ArgumentException("The filter holds " + condition.Substring(at).Trim() + ", which is not part of a condition.");
            }

            parameters = values.ToArray();
            return string.Join(" ", sql);
        }
    }
}
