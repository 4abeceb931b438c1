/*
 * A flat client row: names, company, job title, five address lines, postcode, three phones, fax,
 * email, whole name, salutation, status, a client group and export flag, plus disName. There are
 * no navigation properties and no logic.
 */
using System;

namespace velbeVo.Dal.Models
{
    public partial class V_LiveClients
    {
        public int clCode { get; set; }
        public string clFileImportCode { get; set; }
        public string clTitle { get; set; }
        public string clFirstName { get; set; }
        public string clMiddleName { get; set; }
        public string clLastName { get; set; }
        public string clCompanyName { get; set; }
        public string clJobTitle { get; set; }
        /// <summary>
        /// The address lines and postcode are separate strings; nothing here combines them.
        /// </summary>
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
        /// This is the only nullable number, so a client with no group value reads null.
        /// </summary>
        public Nullable<int> clClientGroup { get; set; }
        public string clExportFlag { get; set; }
        public string disName { get; set; }
    }
}
