/*
 * Holds one city: its code, description, optional country code and one-letter status, with links
 * to its Country and two Enquiry sets. Its checks come from CityMetaData through the MetadataType
 * attribute.
 */
namespace velbeVo.Dal.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    [MetadataType(typeof(CityMetaData))]    
    public partial class City
    {
        /// <summary>
        /// Both Enquiry sets start empty, so callers can add to them without a null check.
        /// </summary>
        public City()
        {
            this.Enquiries = new HashSet<Enquiry>();
            this.Enquiries1 = new HashSet<Enquiry>();
        }
    
        public int ciCode { get; set; }
        public string ciDescription { get; set; }
        public Nullable<int> ciCountryCode { get; set; }
        public string ciStatus { get; set; }
    
        public virtual Country Country { get; set; }
        public virtual ICollection<Enquiry> Enquiries { get; set; }
        public virtual ICollection<Enquiry> Enquiries1 { get; set; }
    }
}
