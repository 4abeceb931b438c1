/*
 * Carries the facet option lists that an enquiry search filters view renders, each option a
 * display name with a count. Five lists are flat, while the taxonomy list nests one level deeper,
 * grouping options under named MultiSelectEntity entries.
 */
using System.Collections.Generic;

namespace velbeVo.SearchLibrary.Solr.Entities
{
    /// <summary>
    /// Class for passing the filter entities to Enquiry Search Filters view
    /// </summary>
    public class EnquirySearchPageDisplayFiltersEntity
    {
        /// <summary>
        /// Every list starts empty rather than null, so a view can iterate any of them before
        /// facets are filled in, unless a setter later assigns null.
        /// </summary>
        public EnquirySearchPageDisplayFiltersEntity()
        {
            this.ProductTypeMultiSelectEntity = new List<FacetItemWithCountEntity> { };
            this.BrandMultiSelectEntity = new List<FacetItemWithCountEntity> { };
            this.FormatMultiSelectEntity = new List<FacetItemWithCountEntity> { };
            this.CountryMultiSelectEntity = new List<FacetItemWithCountEntity> { };
            this.FeatureMultiSelectEntity = new List<FacetItemWithCountEntity> { };
            this.TaxonomyGroupTypeCategoryEntities = new List<MultiSelectEntity> { };
        }
        public IList<FacetItemWithCountEntity> ProductTypeMultiSelectEntity { get; set; }
        public IList<FacetItemWithCountEntity> BrandMultiSelectEntity { get; set; }
        public IList<FacetItemWithCountEntity> FormatMultiSelectEntity { get; set; }
        public IList<FacetItemWithCountEntity> CountryMultiSelectEntity { get; set; }
        public IList<FacetItemWithCountEntity> FeatureMultiSelectEntity { get; set; }

        /// <summary>
        /// Each entry's own FacetItems list holds that group's options.
        /// </summary>
        public IList<MultiSelectEntity> TaxonomyGroupTypeCategoryEntities { get; set; }
    }
}
