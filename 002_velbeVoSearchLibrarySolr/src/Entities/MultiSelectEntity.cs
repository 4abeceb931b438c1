using System;
using System.Collections.Generic;

namespace velbeVo.SearchLibrary.Solr.Entities
{
    /// <summary>
    /// Groups the filter options of one attribute group type under a single heading, so the search
    /// page can render each group as its own multi-select list.
    /// </summary>
    public class MultiSelectEntity
    {
        /// <summary>
        /// Initializes a new instance of the MultiSelectEntity class.
        /// </summary>
        public MultiSelectEntity()
        {
            // The list is created up front so callers can add options or iterate without a null
            // check; an empty list means the group has no options.
            this.FacetItems = new List<FacetItemWithCountEntity>();
        }

        /// <summary>
        /// Name column of the attribute grouptype.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Collection of options present for the grouptype.
        /// </summary>
        public List<FacetItemWithCountEntity> FacetItems { get; set; }
    }
    /// <summary>
    /// One selectable filter option together with the number of search results that carry it.
    /// </summary>
    public class FacetItemWithCountEntity
    {
        /// <summary>
        /// Name of the facetted item (Attribute code/taxonomy code)
        /// </summary>
        public string DisplayName { get; set; }
        
        /// <summary>
        /// Total count of items available under the Facet
        /// </summary>
        public int TotalCount { get; set; }
    }
}
