/*
 * Gives ClientGroup's properties their labels and input checks, matched by name through the
 * MetadataType link on that class. Only the organisation name and the status are required. Every
 * other string may be null or empty, and StringLength limits a value only when one is present.
 * Properties not declared here, such as cgEmailSuffixes and the nullable flags, get no attributes
 * and so no checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    public class ClientGroupMetaData
    {
        /// <summary>
        /// Shown by scaffolding; no check applies to the int code.
        /// </summary>
        [ScaffoldColumn(true)]
        public int cgCode { get; set; }

        /// <summary>
        /// Optional and up to 20 characters; null passes because StringLength ignores missing
        /// values.
        /// </summary>
        [DisplayName("File Import Code")]
        [StringLength(20, ErrorMessage = "Must not exceed 20 characters")]
        public string cgFileImportCode { get; set; }
        /// <summary>
        /// One of only two required fields: a null, empty or all-space name fails with the
        /// mandatory message, and a name over 255 characters also fails.
        /// </summary>
        [DisplayName("Organisation Name")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(255, ErrorMessage = "Must not exceed 255 characters")]
        public string cgOrganisationName { get; set; }

        [DisplayName("Title")]
        [StringLength(15, ErrorMessage = "Must not exceed 15 characters")]
        public string cgTitle { get; set; }

        [DisplayName("First Name")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string cgFirstName { get; set; }

        [DisplayName("Middle Name")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string cgMiddleName { get; set; }

        [DisplayName("Last Name")]
        [StringLength(25, ErrorMessage = "Must not exceed 25 characters")]
        public string cgLastName { get; set; }

        /// <summary>
        /// The five address lines share a 30-character cap; for example, a 31-character first line
        /// fails with "Must not exceed 30 characters" while a 30-character line passes.
        /// </summary>
        [DisplayName("Address 1")]
        [StringLength(30, ErrorMessage = "Must not exceed 30 characters")]
        public string cgAddress1 { get; set; }

        [DisplayName("Address 2")]
        [StringLength(30, ErrorMessage = "Must not exceed 30 characters")]
        public string cgAddress2 { get; set; }
        
        [DisplayName("Address 3")]
        [StringLength(30, ErrorMessage = "Must not exceed 30 characters")]
        public string cgAddress3 { get; set; }
        
        [DisplayName("Address 4")]
        [StringLength(30, ErrorMessage = "Must not exceed 30 characters")]
        public string cgAddress4 { get; set; }
        
        [DisplayName("Address 5")]
        [StringLength(30, ErrorMessage = "Must not exceed 30 characters")]
        public string cgAddress5 { get; set; }

        /// <summary>
        /// Labelled PO Code and capped at 15 characters, the same limit as the title.
        /// </summary>
        [DisplayName("PO Code")]
        [StringLength(15, ErrorMessage = "Must not exceed 15 characters")]
        public string cgPoCode { get; set; }

        /// <summary>
        /// The labels give the three numbers fixed roles (main, mobile, other), though the columns
        /// are only numbered; each allows 20 characters.
        /// </summary>
        [DisplayName("Main Telephone")]
        [StringLength(20, ErrorMessage = "Must not exceed 20 characters")]
        public string cgTelephone1 { get; set; }

        [DisplayName("Mobile Telephone")]
        [StringLength(20, ErrorMessage = "Must not exceed 20 characters")]
        public string cgTelephone2 { get; set; }
        
        [DisplayName("Other Telephone")]
        [StringLength(20, ErrorMessage = "Must not exceed 20 characters")]
        public string cgTelephone3 { get; set; }

        [DisplayName("Fax No")]
        [StringLength(20, ErrorMessage = "Must not exceed 20 characters")]
        public string cgFaxNo { get; set; }

        /// <summary>
        /// Only the length is limited, to 60 characters; no address format is checked.
        /// </summary>
        [DisplayName("eMail Address")]
        [StringLength(60, ErrorMessage = "Must not exceed 60 characters")]
        public string cgEmailAddress { get; set; }

        [DisplayName("Status (L=Live, D=Deleted, I=Ignore)")]
        [Required(ErrorMessage = "This property is mandatory")]
        [StringLength(1, ErrorMessage = "Cannot be greater than 1 characters")]
        [RegularExpression("D|L|I", ErrorMessage = "Invalid Entry must be L D or I")]
        public string cgStatus { get; set; }

        /// <summary>
        /// Checked By, Client Type and the ownership and payment fields below take long free text,
        /// from 500 to 1000 characters.
        /// </summary>
        [DisplayName("Checked By")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string cgCheckedBy { get; set; }

        [DisplayName("Client Type")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgClientType { get; set; }

        /// <summary>
        /// No StringLength on this field, nor on Payment Terms, Velbevo Details, SLAs, Key Contact,
        /// Other Key Info or Financial Agreement. Only the database limits these.
        /// </summary>
        [DisplayName("Product Offerring")]
        public string cgProductOffering { get; set; }

        [DisplayName("TAS Office Ownership")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string cgTasOfficeOwnership { get; set; }

        [DisplayName("Reservation Team Ownership")]
        [StringLength(500, ErrorMessage = "Must not exceed 500 characters")]
        public string cgReservationTeamOwnerShip { get; set; }

        [DisplayName("Payment Managed By")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgPaymentManagedBy { get; set; }

        [DisplayName("Payment Terms")]
        public string cgPaymentTerms { get; set; }

        /// <summary>
        /// Despite the yes/no label this is a string of up to 1000 characters, so answers are not
        /// limited to a choice.
        /// </summary>
        [DisplayName("Is ID Card Required For Credit Card Payment")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]        
        public string cgIsIdRequired { get; set; }

        [DisplayName("Billed From")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgBilledFrom { get; set; }

        [DisplayName("Commission Structure")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgCommissionStructure { get; set; }

        [DisplayName("Contract Rates")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgContractRates { get; set; }

        [DisplayName("Reservation Process")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgReservationProcess { get; set; }

        [DisplayName("BookingForm Template")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgBookingFormTemplate { get; set; }

        [DisplayName("Velbevo Details")]
        public string cgVelbevoDetails { get; set; }

        [DisplayName("Sales Manager")]
        [StringLength(1000, ErrorMessage = "Must not exceed 1000 characters")]
        public string cgSalesManager { get; set; }

        [DisplayName("SLAs or KPIs")]
        public string cgSla { get; set; }

        [DisplayName("Key Contact")]
        public string cgKeyContact { get; set; }

        [DisplayName("Other Key Info")]
        public string cgOtherKeyInfo { get; set; }

        [DisplayName("Financial Agreement")]
        public string cgFinancialAgreement { get; set; }

        /// <summary>
        /// Matches ClientGroup.Clients by name but carries no attribute, so it adds no check.
        /// </summary>
        public virtual ICollection<Client> Clients { get; set; }
    }
}
