using velbeVo.Dal.Models;
using System.Collections.Generic;

namespace velbeVo.Controllers
{
    /// <summary>
    /// A destnation object JSON serialisation.
    /// </summary>
    public class PropertyJsonEntity
    {
        /// <summary>
        /// Gets and Sets Description.
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// Gets and Sets Contacts.
        /// </summary>
        public List<Contact> Contacts { get; set; }

        /// <summary>
        /// Gets and Sets ApartmentTypes.
        /// </summary>
        public List<velbeVo.Entities.ApartmentTypes> ApartmentTypes { get; set; }

        /// <summary>
        /// Gets and Sets CancellationPolicy.
        /// </summary>
        public string CancellationPolicy { get; set; }

        /// <summary>
        /// Gets and Sets Name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets and Sets Image Small Url
        /// </summary>
        public string ImgSmUrl { get; set; }

        /// <summary>
        /// Gets and Sets Images
        /// </summary>
        public Image[] Images { get; set; }

        /// <summary>
        /// Gets and Sets Property Currency
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Gets and Sets PropertyID
        /// </summary>
        public int PropertyId { get; set; }

        /// <summary>
        /// Gets and Sets Property Address1
        /// </summary>
        public string Address1 { get; set; }

        /// <summary>
        /// Gets and Sets Property Address2
        /// </summary>
        public string Address2 { get; set; }

        /// <summary>
        /// Gets and Sets Property Priority
        /// </summary>
        public string Priority { get; set; }

        /// <summary>
        /// Gets and Sets Property City
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets and Sets Property CountryCode
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets and Sets Property RealName
        /// </summary>
        public string RealName { get; set; }

        /// <summary>
        /// Gets and Sets Property PropertyRef
        /// </summary>
        public int PropertyRef { get; set; }

        /// <summary>
        /// Gets and Sets Property DepositPolicy
        /// </summary>
        public string DepositPolicy { get; set; }

        /// <summary>
        /// Gets and Sets Property Chain
        /// </summary>
        public string Chain { get; set; }

        /// <summary>
        /// Gets and Sets Property PostCode
        /// </summary>
        public string PostCode { get; set; }

        /// <summary>
        /// Gets and Sets Property Lat
        /// </summary>
        public decimal Lat { get; set; }

        /// <summary>
        /// Gets and Sets Property Long
        /// </summary>
        public decimal Long { get; set; }

        /// <summary>
        /// Gets and Sets the Reference Points
        /// </summary>
        public ReferencePoint[] ReferencePoints { get; set; }
    }
}
