/*
 * A time zone entity with a code, description, nullable adjustment and status, validated through
 * UserTimeZoneMetaData. The constructor starts Countries as an empty set, so countries can be
 * added without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(UserTimeZoneMetaData))]
    public partial class UserTimeZone
    {
        public UserTimeZone()
        {
            this.Countries = new HashSet<Country>();
        }

        public int tzCode { get; set; }
        public string tzDescription { get; set; }
        public Nullable<int> tzAdjustmentTime { get; set; }
        public string tzStatus { get; set; }
    
        public virtual ICollection<Country> Countries { get; set; }
    }
}
