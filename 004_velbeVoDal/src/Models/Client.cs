/*
 * Holds one client record: name parts, company, up to five address lines, three phones, contact
 * details, status and export flag, with an optional client group and country. Unlike City or
 * Country it has no MetadataType link, so none of the shown metadata checks apply to it.
 */
namespace velbeVo.Dal.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class Client
    {
        /// <summary>
        /// The Enquiries set starts empty, never null, so new enquiries can be added straight away.
        /// </summary>
        public Client()
        {
            this.Enquiries = new HashSet<Enquiry>();
        }
    
        public int clCode { get; set; }
        public string clFileImportCode { get; set; }
        public string clTitle { get; set; }
        public string clFirstName { get; set; }
        public string clMiddleName { get; set; }
        public string clLastName { get; set; }
        public string clCompanyName { get; set; }
        public string clJobTitle { get; set; }
        public string clAddress1 { get; set; }
        public string clAddress2 { get; set; }
        public string clAddress3 { get; set; }
        public string clAddress4 { get; set; }
        public string clAddress5 { get; set; }
        public string clPostCode { get; set; }
        public string clTelephone1 { get; set; }
        public string clTelephone2 { get; set; }
        public string clTelephone3 { get; set; }
        public string clFaxNo { get; set; }
        public string clEmailAddress { get; set; }
        public string clWholeName { get; set; }
        public string clSalutation { get; set; }
        public string clStatus { get; set; }
        /// <summary>
        /// Nullable, so a client may have no group number.
        /// </summary>
        public Nullable<int> clClientGroup { get; set; }
        public string clExportFlag { get; set; }
        public Nullable<int> clCountryCode { get; set; }
        public string clSkype { get; set; }
        public Nullable<int> clTimeZone { get; set; }
        public string clTASAccountOwner { get; set; }
        public Nullable<int> clPreviousEnqs { get; set; }
    
        public virtual ClientGroup ClientGroup { get; set; }
        public virtual ICollection<Enquiry> Enquiries { get; set; }
        /// <summary>
        /// Stored alongside clWholeName and the separate name parts; nothing here derives one value
        /// from the others.
        /// </summary>
        public string clClientName { get; set; }

    }
}
