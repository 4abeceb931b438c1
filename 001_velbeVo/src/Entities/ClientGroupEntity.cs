/*
 * Flat data holder for a client group, with contact details, yes-or-no options and free-text
 * business terms. It has no logic of its own.
 */
namespace velbeVo.Entities
{
    public class ClientGroupEntity
    {
        /// <summary>
        /// A non-nullable int, so a record created without a code reads 0.
        /// </summary>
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
        /// <summary>
        /// Nullable bools have three states: null leaves the option unset, which differs from an
        /// explicit false.
        /// </summary>
        public bool? cgIsExclusiveClientGroup { get; set; }
        /// <summary>
        /// The five cgSendGS flags share the same three-state rule, and each can be set
        /// independently.
        /// </summary>
        public bool? cgSendGSPreArr { get; set; }
        public bool? cgSendGSPostArr { get; set; }
        public bool? cgSendGSPreDep { get; set; }
        public bool? cgSendGSPreDep1 { get; set; }
        public bool? cgSendGSPostDep { get; set; }

        /// <summary>
        /// From here on every field is a string, including cgIsIdRequired, so any yes-or-no meaning
        /// it carries is kept as text.
        /// </summary>
        public string cgCheckedBy { get; set; }
        public string cgClientType { get; set; }
        public string cgProductOffering { get; set; }
        public string cgTasOfficeOwnership { get; set; }
        public string cgReservationTeamOwnerShip { get; set; }
        public string cgPaymentManagedBy { get; set; }
        public string cgPaymentTerms { get; set; }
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
    }
}
