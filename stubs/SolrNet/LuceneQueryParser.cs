// Stands in for SolrNet and the Solr server: reads the Lucene query syntax the server would read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SolrNet
{
    /// <summary>
    /// Parses field:value, field:"phrase", wildcards (* ?), fuzzy terms (term~0.7), ranges
    /// ([a TO b], {a TO b}, * for an open end), AND/OR/NOT, &amp;&amp;/||/!, +/- and parentheses.
    /// Terms side by side are joined by OR. A term without a field is looked for in every field.
    /// </summary>
    internal class LuceneQueryParser
    {
        private enum Occur { Should, Must, MustNot }

        private readonly string text;
        private int pos;

        private LuceneQueryParser(string text)
        {
            this.text = text ?? string.Empty;
        }

        public static AbstractSolrQuery Parse(string query, string defaultField)
        {
            var parser = new LuceneQueryParser(query);
            var result = parser.ParseGroup(defaultField, false);
            if (parser.pos < parser.text.Length)
            {
                throw new FormatException("Cannot parse query '" + query + "' at " + parser.pos);
            }

            return result;
        }

        private bool End => pos >= text.Length;

        private char Peek => text[pos];

        private AbstractSolrQuery ParseGroup(string field, bool nested)
        {
            var clauses = new List<KeyValuePair<Occur, AbstractSolrQuery>>();
            var and = false;
            while (true)
            {
                SkipSpaces();
                if (End || (nested && Peek == ')'))
                {
                    break;
                }

                if (TryWord("AND") || TryToken("&&"))
                {
                    and = true;
                    continue;
                }

                if (TryWord("OR") || TryToken("||"))
                {
                    and = false;
                    continue;
                }

                var not = false;
                var required = false;
                if (TryWord("NOT") || TryToken("!") || TryToken("-"))
                {
                    not = true;
                }
                else if (TryToken("+"))
                {
                    required = true;
                }

                var query = ParseClause(field);

                // As Lucene's classic parser: AND makes the clause before it required too.
                if (and && clauses.Count > 0 && clauses[clauses.Count - 1].Key == Occur.Should)
                {
                    var last = clauses[clauses.Count - 1];
                    clauses[clauses.Count - 1] = new KeyValuePair<Occur, AbstractSolrQuery>(Occur.Must, last.Value);
                }

                var occur = not ? Occur.MustNot : required || and ? Occur.Must : Occur.Should;
                clauses.Add(new KeyValuePair<Occur, AbstractSolrQuery>(occur, query));
                and = false;
            }

            if (clauses.Count == 1 && clauses[0].Key != Occur.MustNot)
            {
                return clauses[0].Value;
            }

            return new BooleanQuery(
                clauses.Where(c => c.Key == Occur.Must).Select(c => c.Value).ToList(),
                clauses.Where(c => c.Key == Occur.Should).Select(c => c.Value).ToList(),
                clauses.Where(c => c.Key == Occur.MustNot).Select(c => c.Value).ToList());
        }

        private AbstractSolrQuery ParseClause(string field)
        {
            SkipSpaces();
            if (End)
            {
                throw new FormatException("Query '" + text + "' ends where a term is expected");
            }

            AbstractSolrQuery result;
            if (Peek == '(')
            {
                pos++;
                result = ParseGroup(field, true);
                Expect(')');
            }
            else if (Peek == '"')
            {
                result = new TermQuery(field, ReadPhrase(), null, null);
            }
            else if (Peek == '[' || Peek == '{')
            {
                result = ReadRange(field);
            }
            else
            {
                var start = pos;
                var term = ReadTerm(out var pattern, out var fuzzy);
                if (pos == start)
                {
                    throw new FormatException("Cannot parse query '" + text + "' at " + pos);
                }

                if (!End && Peek == ':' && term.Length > 0)
                {
                    pos++;
                    return ParseClause(term);
                }

                result = new TermQuery(field, term, pattern, fuzzy);
            }

            SkipBoost();
            return result;
        }

        private string ReadPhrase()
        {
            pos++;
            var sb = new StringBuilder();
            while (!End && Peek != '"')
            {
                if (Peek == '\\' && pos + 1 < text.Length)
                {
                    pos++;
                }

                sb.Append(text[pos++]);
            }

            Expect('"');
            if (!End && Peek == '~')
            {
                pos++;
                // The slop after a phrase is read and ignored, so "a b"~2 matches only the exact
                // phrase, unlike Lucene, where the words may then stand that many positions apart.
                ReadNumber();
            }

            return sb.ToString();
        }

        private AbstractSolrQuery ReadRange(string field)
        {
            var includeLower = Peek == '[';
            pos++;
            var lower = ReadBound();
            SkipSpaces();
            if (!TryWord("TO"))
            {
                throw new FormatException("Range in query '" + text + "' lacks TO");
            }

            var upper = ReadBound();
            SkipSpaces();
            if (End || (Peek != ']' && Peek != '}'))
            {
                throw new FormatException("Range in query '" + text + "' is not closed");
            }

            var includeUpper = Peek == ']';
            pos++;
            return new RangeQuery(field, lower == "*" ? null : lower, upper == "*" ? null : upper, includeLower, includeUpper);
        }

        private string ReadBound()
        {
            SkipSpaces();
            if (!End && Peek == '"')
            {
                return ReadPhrase();
            }

            var sb = new StringBuilder();
            while (!End && !char.IsWhiteSpace(Peek) && Peek != ']' && Peek != '}')
            {
                if (Peek == '\\' && pos + 1 < text.Length)
                {
                    pos++;
                }

                sb.Append(text[pos++]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads one term, removing escapes. When it holds an unescaped * or ?, pattern is the
        /// matching regular expression; when it ends with ~ or ~n, fuzzy is the similarity given.
        /// </summary>
        private string ReadTerm(out Regex pattern, out double? fuzzy)
        {
            var plain = new StringBuilder();
            var regex = new StringBuilder("^");
            var wildcard = false;
            fuzzy = null;
            while (!End && !char.IsWhiteSpace(Peek) && "()\":[]{}^~".IndexOf(Peek) < 0)
            {
                var c = text[pos++];
                if (c == '\\' && !End)
                {
                    c = text[pos++];
                    plain.Append(c);
                    regex.Append(Regex.Escape(c.ToString()));
                }
                else if (c == '*' || c == '?')
                {
                    wildcard = true;
                    plain.Append(c);
                    regex.Append(c == '*' ? ".*" : ".");
                }
                else
                {
                    plain.Append(c);
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }

            if (!End && Peek == '~')
            {
                pos++;
                var number = ReadNumber();
                fuzzy = number.Length == 0 ? 2 : double.Parse(number, CultureInfo.InvariantCulture);
            }

            pattern = wildcard
                ? new Regex(regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline)
                : null;
            return plain.ToString();
        }

        private string ReadNumber()
        {
            var start = pos;
            while (!End && (char.IsDigit(Peek) || Peek == '.'))
            {
                pos++;
            }

            return text.Substring(start, pos - start);
        }

        private void SkipBoost()
        {
            if (!End && Peek == '^')
            {
                pos++;
                ReadNumber();
            }
        }

        private void SkipSpaces()
        {
            while (!End && char.IsWhiteSpace(Peek))
            {
                pos++;
            }
        }

        private bool TryToken(string token)
        {
            if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0)
            {
                return false;
            }

            pos += token.Length;
            return true;
        }

        /// <summary>A keyword such as AND counts only when a space or parenthesis follows it.</summary>
        private bool TryWord(string word)
        {
            var after = pos + word.Length;
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0
                || after >= text.Length || !(char.IsWhiteSpace(text[after]) || text[after] == '('))
            {
                return false;
            }

            pos = after;
            return true;
        }

        private void Expect(char c)
        {
            if (End || Peek != c)
            {
                throw new FormatException("Query '" + text + "' lacks '" + c + "' at " + pos);
            }

            pos++;
        }
    }

    /// <summary>A term, phrase, wildcard or fuzzy term matched against a whole stored value, ignoring case.</summary>
    internal class TermQuery : AbstractSolrQuery
    {
        private readonly string field;
        private readonly string term;
        private readonly Regex pattern;
        private readonly double? fuzzy;

        public TermQuery(string field, string term, Regex pattern, double? fuzzy)
        {
            this.field = field;
            this.term = term;
            this.pattern = pattern;
            this.fuzzy = fuzzy;
        }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            var values = ValuesOf(doc, field);
            if (pattern != null)
            {
                return values.Any(v => pattern.IsMatch(v));
            }

            if (fuzzy != null)
            {
                // As Lucene: a similarity below 1 allows (1 - similarity) * length edits, at most 2.
                var edits = fuzzy >= 1 ? Math.Min((int)fuzzy.Value, 2) : Math.Min((int)((1 - fuzzy.Value) * term.Length), 2);
                return values.Any(v => EditDistance(v.ToLowerInvariant(), term.ToLowerInvariant()) <= edits);
            }

            return values.Any(v => FieldValues.Equal(v, term));
        }

        /// <summary>
        /// This is plain Levenshtein distance, so swapping two neighbouring letters costs two
        /// edits, unlike Lucene's fuzzy query, which counts a transposition as one.
        /// </summary>
        private static int EditDistance(string a, string b)
        {
            var previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var current = new int[b.Length + 1];
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var cost = a[i - 1] == b[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }

                previous = current;
            }

            return previous[b.Length];
        }
    }

    /// <summary>A value between two bounds; a null bound is open, so [* TO *] means the field has a value.</summary>
    internal class RangeQuery : AbstractSolrQuery
    {
        private readonly string field;
        private readonly string lower;
        private readonly string upper;
        private readonly bool includeLower;
        private readonly bool includeUpper;

        public RangeQuery(string field, string lower, string upper, bool includeLower, bool includeUpper)
        {
            this.field = field;
            this.lower = lower;
            this.upper = upper;
            this.includeLower = includeLower;
            this.includeUpper = includeUpper;
        }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            return ValuesOf(doc, field).Any(v =>
            {
                if (lower != null)
                {
                    var c = FieldValues.Compare(v, lower);
                    if (c < 0 || (c == 0 && !includeLower))
                    {
                        return false;
                    }
                }

                if (upper != null)
                {
                    var c = FieldValues.Compare(v, upper);
                    if (c > 0 || (c == 0 && !includeUpper))
                    {
                        return false;
                    }
                }

                return true;
            });
        }
    }

    /// <summary>Required, optional and excluded clauses, as Lucene combines them.</summary>
    internal class BooleanQuery : AbstractSolrQuery
    {
        private readonly List<AbstractSolrQuery> must;
        private readonly List<AbstractSolrQuery> should;
        private readonly List<AbstractSolrQuery> mustNot;

        public BooleanQuery(List<AbstractSolrQuery> must, List<AbstractSolrQuery> should, List<AbstractSolrQuery> mustNot)
        {
            this.must = must;
            this.should = should;
            this.mustNot = mustNot;
        }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            if (!must.All(q => q.Matches(doc)) || mustNot.Any(q => q.Matches(doc)))
            {
                return false;
            }

            // Optional clauses decide only when nothing is required; a purely negative group
            // matches every document not excluded.
            return must.Count > 0 || should.Count == 0 || should.Any(q => q.Matches(doc));
        }
    }
}
