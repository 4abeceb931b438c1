/*
 * Holds one client group, an organisation with contact and address fields, free-text account terms
 * and nullable yes/no flags, plus its Client, UserQuery and User sets. Its checks come from
 * ClientGroupMetaData through MetadataType. Each nullable flag has a plain bool twin that reads
 * null as false and writes straight back to the column.
 */
namespace velbeVo.Dal.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    [MetadataType(typeof(ClientGroupMetaData))]  
    public partial class ClientGroup
    {
        /// <summary>
        /// All three collections start empty rather than null, so code can add members to a new
        /// group or count them.
        /// </summary>
        public ClientGroup()
        {
            this.Clients = new HashSet<Client>();
            this.UserQueries = new HashSet<UserQuery>();
            this.Users = new HashSet<User>();
        }
    
        public int cgCode { get; set; }
        public string cgFileImportCode { get; set; }
        public string cgOrganisationName { get; set; }
        public string cgTitle { get; set; }
        public string cgFirstName { get; set; }
        public string cgMiddleName { get; set; }
        public string cgLastName { get; set; }
        public string cgAddress1 { get; set; }
        public string cgAddress2 { get; set; }
        public string cgAddress3 { get; set; }
        public string cgAddress4 { get; set; }
        public string cgAddress5 { get; set; }
        public string cgPoCode { get; set; }
        public string cgTelephone1 { get; set; }
        public string cgTelephone2 { get; set; }
        public string cgTelephone3 { get; set; }
        public string cgFaxNo { get; set; }
        public string cgEmailAddress { get; set; }
        public string cgStatus { get; set; }
        public string cgEmailSuffixes { get; set; }
        /// <summary>
        /// Null, false and true are all possible here; the wrappers below fold null into false.
        /// </summary>
        public Nullable<bool> cgIsExclusiveClientGroup { get; set; }
        public Nullable<bool> cgSendGSPreArr { get; set; }
        public Nullable<bool> cgSendGSPostArr { get; set; }
        public Nullable<bool> cgSendGSPreDep { get; set; }
        public Nullable<bool> cgSendGSPostDep { get; set; }
        public Nullable<bool> cgSendGSPreDep1 { get; set; }
        public string cgCheckedBy { get; set; }
        public string cgClientType { get; set; }
        public string cgProductOffering { get; set; }
        public string cgTasOfficeOwnership { get; set; }
        public string cgReservationTeamOwnerShip { get; set; }
        public string cgPaymentManagedBy { get; set; }
        public string cgPaymentTerms { get; set; }
        /// <summary>
        /// Free text, not a flag: the metadata allows up to 1000 characters.
        /// </summary>
        public string cgIsIdRequired { get; set; }
        public string cgBilledFrom { get; set; }
        public string cgCommissionStructure { get; set; }
        public string cgContractRates { get; set; }
        public string cgReservationProcess { get; set; }
        public string cgBookingFormTemplate { get; set; }

        public string cgVelbevoDetails { get; set; }
        public string cgSalesManager { get; set; }
        public string cgSla { get; set; }

        public string cgKeyContact { get; set; }
        public string cgOtherKeyInfo { get; set; }
        public string cgFinancialAgreement { get; set; }
    
        public virtual ICollection<Client> Clients { get; set; }
        public virtual ICollection<UserQuery> UserQueries { get; set; }
        public virtual ICollection<User> Users { get; set; }

        /// <summary>
        /// The getter compares with true, so a stored null reads false, a stored false reads false
        /// and a stored true reads true. The setter writes a non-null bool, so after a set through
        /// here the column holds true or false, not null.
        /// </summary>
        public bool ExclusiveClientGroup
        {
            get { return (cgIsExclusiveClientGroup == true); }
            set { cgIsExclusiveClientGroup = value; }
        }
        public bool SendGsPreArr { 
            get { return (cgSendGSPreArr == true); }
            set { cgSendGSPreArr = value; }
        }
        public bool SendGsPostArr {
            get { return (cgSendGSPostArr == true); }
            set { cgSendGSPostArr = value; }
        }

        public bool SendGsPreDep {
            get { return (cgSendGSPreDep == true); }
            set { cgSendGSPreDep = value; }
        }

        /// <summary>
        /// Wraps cgSendGSPreDep1, a column separate from cgSendGSPreDep; setting one leaves the
        /// other unchanged.
        /// </summary>
        public bool SendGsPreDep1
        {
            get { return (cgSendGSPreDep1 == true); }
            set { cgSendGSPreDep1 = value; }
        }

        public bool SendGsPostDep {
            get { return (cgSendGSPostDep == true); }
            set { cgSendGSPostDep = value; }
        }
    }
}
