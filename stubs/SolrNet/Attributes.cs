// Stands in for SolrNet and the Solr server: the mapping attributes of SolrNet.
using System;

namespace SolrNet.Attributes
{
    /// <summary>Maps a property to the index field of the given name.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SolrFieldAttribute : Attribute
    {
        public SolrFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    /// <summary>Maps a property to the unique key field of the index.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SolrUniqueKeyAttribute : SolrFieldAttribute
    {
        public SolrUniqueKeyAttribute(string fieldName) : base(fieldName)
        {
        }
    }
}
