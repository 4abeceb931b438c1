// Stands in for SolrNet and the Solr server: the index, kept as one JSON file per document in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolrNet.Attributes;
using SolrNet.Commands.Parameters;

namespace SolrNet
{
    /// <summary>
    /// Keeps each document as {unique key}.json, keyed by the [SolrField] names, and answers queries
    /// by reading every file. A write replaces the file at once, so documents are visible to every
    /// process using the same folder without a commit.
    /// </summary>
    internal class SolrServer<T> : ISolrOperations<T>
    {
        private readonly string folder;
        private readonly List<KeyValuePair<PropertyInfo, string>> fields;
        private readonly PropertyInfo uniqueKey;

        public SolrServer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            fields = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new KeyValuePair<PropertyInfo, string>(p, p.GetCustomAttribute<SolrFieldAttribute>()?.FieldName))
                .Where(f => f.Value != null)
                .ToList();
            uniqueKey = fields.Select(f => f.Key).FirstOrDefault(p => p.GetCustomAttribute<SolrUniqueKeyAttribute>() != null)
                        ?? throw new InvalidOperationException(typeof(T).Name + " has no [SolrUniqueKey] property");
        }

        public void Add(T doc)
        {
            var json = new JObject();
            foreach (var field in fields)
            {
                var value = field.Key.GetValue(doc);
                if (value is System.Collections.IEnumerable list && !(value is string))
                {
                    var array = new JArray(list.Cast<object>().Where(v => v != null).Select(ToJson));
                    if (array.Count > 0)
                    {
                        json[field.Value] = array;
                    }
                }
                else if (value != null)
                {
                    json[field.Value] = ToJson(value);
                }
            }

            var path = PathOf(FieldValues.Format(uniqueKey.GetValue(doc)));
            var temp = Path.Combine(folder, "." + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(temp, json.ToString(Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }

        public void AddRange(IEnumerable<T> docs)
        {
            foreach (var doc in docs)
            {
                Add(doc);
            }
        }

        public void Delete(IEnumerable<string> ids)
        {
            foreach (var id in ids)
            {
                File.Delete(PathOf(id));
            }
        }

        public void Delete(AbstractSolrQuery query)
        {
            var keyField = uniqueKey.GetCustomAttribute<SolrFieldAttribute>().FieldName;
            Delete(ReadAll().Where(d => query.Matches(d.Value)).Select(d => FirstValue(d.Value, keyField)).ToList());
        }

        public void Commit()
        {
            // Add and Delete write through to the folder, so there is nothing left to commit.
        }

        public SolrQueryResults<T> Query(AbstractSolrQuery query)
        {
            return Query(query, new QueryOptions());
        }

        public SolrQueryResults<T> Query(AbstractSolrQuery query, QueryOptions options)
        {
            var filters = options.FilterQueries ?? new List<AbstractSolrQuery>();
            var matched = ReadAll().Where(d => query.Matches(d.Value) && filters.All(f => f.Matches(d.Value))).ToList();

            // Ties, and the order when none is asked for, follow the unique key.
            var keyField = uniqueKey.GetCustomAttribute<SolrFieldAttribute>().FieldName;
            IOrderedEnumerable<KeyValuePair<JObject, Dictionary<string, List<string>>>> sorted = null;
            foreach (var order in (options.OrderBy ?? new List<SortOrder>()).Concat(new[] { new SortOrder(keyField, Order.ASC) }))
            {
                // A multi-valued field sorts by its first stored value here, while Solr refuses to
                // sort on a multi-valued field.
                Func<KeyValuePair<JObject, Dictionary<string, List<string>>>, string> key = d => FirstValue(d.Value, order.FieldName);
                var ascending = order.Order == Order.ASC;
                sorted = sorted == null
                    ? (ascending ? matched.OrderBy(key, ValueComparer.Instance) : matched.OrderByDescending(key, ValueComparer.Instance))
                    : (ascending ? sorted.ThenBy(key, ValueComparer.Instance) : sorted.ThenByDescending(key, ValueComparer.Instance));
            }

            // A cursor mark is ignored and paging starts at row 0, unlike Solr, which pages on
            // from the cursor.
            var start = (options.StartOrCursor as StartOrCursor.Start)?.Row ?? 0;
            var results = new SolrQueryResults<T> { NumFound = matched.Count };
            results.AddRange(sorted.Skip(start).Take(options.Rows ?? 10).Select(d => ToDocument(d.Key, options.Fields)));

            foreach (var facet in options.Facet?.Queries ?? new List<SolrFacetFieldQuery>())
            {
                var limit = facet.Limit ?? 100;
                // Only values in matched documents are counted, so a zero count never appears,
                // while Solr's default facet.mincount of 0 can list such values. Counts also
                // decide the order when the limit is negative, where Solr falls back to index
                // order.
                var counts = matched.SelectMany(d => AbstractSolrQuery.ValuesOf(d.Value, facet.Field).Distinct())
                    .GroupBy(v => v)
                    .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
                    .OrderByDescending(c => c.Value)
                    .ThenBy(c => c.Key, StringComparer.Ordinal);
                results.FacetFields[facet.Field] = (limit < 0 ? counts : counts.Take(limit)).ToList();
            }

            return results;
        }

        private string PathOf(string id)
        {
            return Path.Combine(folder, Uri.EscapeDataString(id) + ".json");
        }

        private static JToken ToJson(object value)
        {
            return value is DateTime || !(value is IConvertible) ? new JValue(FieldValues.Format(value)) : new JValue(value);
        }

        private static string FirstValue(Dictionary<string, List<string>> doc, string field)
        {
            return doc.TryGetValue(field, out var values) ? values.FirstOrDefault() : null;
        }

        /// <summary>Every stored document, with its values as text per field name.</summary>
        private List<KeyValuePair<JObject, Dictionary<string, List<string>>>> ReadAll()
        {
            var docs = new List<KeyValuePair<JObject, Dictionary<string, List<string>>>>();
            foreach (var file in Directory.GetFiles(folder, "*.json"))
            {
                string content;
                try
                {
                    content = File.ReadAllText(file);
                }
                catch (IOException)
                {
                    // Deleted by another writer since the folder was listed.
                    continue;
                }

                JObject json;
                using (var reader = new JsonTextReader(new StringReader(content)) { DateParseHandling = DateParseHandling.None })
                {
                    json = JObject.Load(reader);
                }

                var values = new Dictionary<string, List<string>>();
                foreach (var property in json.Properties())
                {
                    var tokens = property.Value is JArray array ? array.ToList() : new List<JToken> { property.Value };
                    values[property.Name] = tokens.Select(t => FieldValues.Format(((JValue)t).Value)).ToList();
                }

                docs.Add(new KeyValuePair<JObject, Dictionary<string, List<string>>>(json, values));
            }

            return docs;
        }

        private T ToDocument(JObject json, ICollection<string> wanted)
        {
            var doc = Activator.CreateInstance<T>();
            var all = wanted == null || wanted.Count == 0 || wanted.Contains("*");
            foreach (var field in fields)
            {
                var token = json[field.Value];
                if (token == null || (!all && !wanted.Contains(field.Value)))
                {
                    continue;
                }

                var tokens = token is JArray array ? array.ToList() : new List<JToken> { token };
                var type = field.Key.PropertyType;
                if (type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
                {
                    var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                    foreach (var t in tokens)
                    {
                        list.Add(Convert(t, itemType));
                    }

                    field.Key.SetValue(doc, list);
                }
                else
                {
                    field.Key.SetValue(doc, Convert(tokens[0], type));
                }
            }

            return doc;
        }

        private static object Convert(JToken token, Type type)
        {
            var text = FieldValues.Format(((JValue)token).Value);
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return text;
            }

            if (target == typeof(DateTime))
            {
                return FieldValues.TryDate(text, out var date) ? date : throw new FormatException("Not a date: " + text);
            }

            return System.Convert.ChangeType(text, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        private class ValueComparer : IComparer<string>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            /// <summary>A missing value sorts before any value, as Solr does by default.</summary>
            public int Compare(string x, string y)
            {
                return x == null ? (y == null ? 0 : -1) : y == null ? 1 : FieldValues.Compare(x, y);
            }
        }
    }
}
