/*
 * Holds one country with its name, status and optional time-zone code. It links to its cities,
 * travellers, time zone and two separate Enquiry sets, and its checks come from CountryMetaData.
 */
namespace velbeVo.Dal.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    [MetadataType(typeof(CountryMetaData))]
    public partial class Country
    {
        /// <summary>
        /// All four sets start empty, so a new country can take members without a null check.
        /// </summary>
        public Country()
        {
            this.Cities = new HashSet<City>();
            this.Travellers = new HashSet<Traveller>();
            this.Enquiries = new HashSet<Enquiry>();
            this.Enquiries1 = new HashSet<Enquiry>();
        }
    
        public int coCode { get; set; }
        public string coName { get; set; }
        public string coStatus { get; set; }
        public Nullable<int> coTimeZoneCode { get; set; }
    
        public virtual ICollection<City> Cities { get; set; }
        public virtual UserTimeZone UserTimeZone { get; set; }
        public virtual ICollection<Traveller> Travellers { get; set; }
        public virtual ICollection<Enquiry> Enquiries { get; set; }
        public virtual ICollection<Enquiry> Enquiries1 { get; set; }
    }
}
