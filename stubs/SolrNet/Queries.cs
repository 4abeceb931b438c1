// Stands in for SolrNet and the Solr server: the query objects, each evaluated on a stored document.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolrNet
{
    /// <summary>
    /// A query over the index. Queries combine with &amp;&amp; and || (AND, OR) and Not().
    /// </summary>
    public abstract class AbstractSolrQuery
    {
        /// <summary>True when the document (field name to its values as text) is matched.</summary>
        internal abstract bool Matches(IDictionary<string, List<string>> doc);

        public AbstractSolrQuery Not()
        {
            return new SolrNotQuery(this);
        }

        public static AbstractSolrQuery operator &(AbstractSolrQuery a, AbstractSolrQuery b)
        {
            return new SolrMultipleCriteriaQuery(new[] { a, b }, true);
        }

        public static AbstractSolrQuery operator |(AbstractSolrQuery a, AbstractSolrQuery b)
        {
            return new SolrMultipleCriteriaQuery(new[] { a, b }, false);
        }

        // Both false, so that && and || always combine both sides.
        public static bool operator true(AbstractSolrQuery q) => false;

        public static bool operator false(AbstractSolrQuery q) => false;

        /// <summary>The values of a field; a null or "*" field name means every field.</summary>
        internal static IEnumerable<string> ValuesOf(IDictionary<string, List<string>> doc, string field)
        {
            if (field == null || field == "*")
            {
                return doc.Values.SelectMany(v => v);
            }

            return doc.TryGetValue(field, out var values) ? values : Enumerable.Empty<string>();
        }
    }

    /// <summary>A query in the Lucene syntax, such as "*:*" or "field:value AND other:[1 TO 5]".</summary>
    public class SolrQuery : AbstractSolrQuery
    {
        public static readonly AbstractSolrQuery All = new SolrQuery("*:*");

        private AbstractSolrQuery parsed;

        public SolrQuery(string query)
        {
            Query = query;
        }

        public string Query { get; }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            if (parsed == null)
            {
                parsed = LuceneQueryParser.Parse(Query, null);
            }

            return parsed.Matches(doc);
        }
    }

    /// <summary>
    /// field:value. Quoted (the default) matches the value literally; unquoted, the value is read
    /// in the Lucene syntax (wildcards, fuzzy terms, ranges, escapes).
    /// </summary>
    public class SolrQueryByField : AbstractSolrQuery
    {
        private AbstractSolrQuery parsed;

        public SolrQueryByField(string fieldName, string fieldValue)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Quoted = true;
        }

        public string FieldName { get; }

        public string FieldValue { get; }

        public bool Quoted { get; set; }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            if (FieldValue == null)
            {
                return true;
            }

            if (Quoted)
            {
                return ValuesOf(doc, FieldName).Any(v => FieldValues.Equal(v, FieldValue));
            }

            if (parsed == null)
            {
                parsed = LuceneQueryParser.Parse(FieldValue, FieldName);
            }

            return parsed.Matches(doc);
        }
    }

    /// <summary>field:[from TO to]; a null bound is open.</summary>
    public class SolrQueryByRange<RT> : AbstractSolrQuery
    {
        public SolrQueryByRange(string fieldName, RT from, RT to, bool inclusive = true)
        {
            FieldName = fieldName;
            From = from;
            To = to;
            Inclusive = inclusive;
        }

        public string FieldName { get; }

        public RT From { get; }

        public RT To { get; }

        public bool Inclusive { get; }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            return new RangeQuery(FieldName, FieldValues.Format(From), FieldValues.Format(To), Inclusive, Inclusive).Matches(doc);
        }
    }

    /// <summary>The field holds one of the listed values (each matched literally).</summary>
    public class SolrQueryInList : AbstractSolrQuery
    {
        public SolrQueryInList(string fieldName, IEnumerable<string> list)
        {
            FieldName = fieldName;
            List = list.ToList();
        }

        public SolrQueryInList(string fieldName, params string[] list) : this(fieldName, (IEnumerable<string>)list)
        {
        }

        public string FieldName { get; }

        public IList<string> List { get; }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            // An empty list adds no condition, as SolrNet leaves it out of the request.
            return List.Count == 0 || ValuesOf(doc, FieldName).Any(v => List.Any(x => FieldValues.Equal(v, x)));
        }
    }

    internal class SolrMultipleCriteriaQuery : AbstractSolrQuery
    {
        private readonly AbstractSolrQuery[] queries;
        private readonly bool and;

        public SolrMultipleCriteriaQuery(AbstractSolrQuery[] queries, bool and)
        {
            this.queries = queries;
            this.and = and;
        }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            return and ? queries.All(q => q.Matches(doc)) : queries.Any(q => q.Matches(doc));
        }
    }

    internal class SolrNotQuery : AbstractSolrQuery
    {
        private readonly AbstractSolrQuery query;

        public SolrNotQuery(AbstractSolrQuery query)
        {
            this.query = query;
        }

        internal override bool Matches(IDictionary<string, List<string>> doc)
        {
            return !query.Matches(doc);
        }
    }
}
