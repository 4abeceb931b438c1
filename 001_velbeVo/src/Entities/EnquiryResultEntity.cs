/*
 * Holds one enquiry as a flat row of values in which almost everything is text, so fields that are
 * numbers or dates elsewhere arrive here already as strings, with no parsing or checking. Only
 * enCode is a non-nullable int. Only enEDDateAdded, enECCloseDate, enEDDateNextAction and
 * enEDDateLastAction are nullable DateTime, and every other member is a string. The class has no
 * logic. Each auto-property is independent, so members that hold the same fact in different forms
 * stay in step only if whoever fills the object sets each of them.
 */
namespace velbeVo.Entities
{
	/// <summary>
	/// Unset members read as null, except enCode, which reads 0. An enCode of 0 therefore looks the
	/// same as a row whose code was never set.
	/// </summary>
	public class EnquiryResultEntity
    {
        /// <summary>
        /// The dis-prefixed members are plain strings like the rest. Nothing in this class derives
        /// them from the en-prefixed values they sit beside, such as disDateAdded beside
        /// enEDDateAdded.
        /// </summary>
        public string disProgressClass { get; set; }
        public string disCheckedClass { get; set; }
        public string disChecked { get; set; }
        public string disHighlight { get; set; }
        public int enCode { get; set; }
        public string usFullName { get; set; }
        public string enClientName { get; set; }
        public string enFullName { get; set; }
        public string coName { get; set; }
        public string ciDescription { get; set; }
        /// <summary>
        /// correctedCiDescription and ciDescription are separate values, and neither falls back to
        /// the other here when it is null.
        /// </summary>
        public string correctedCiDescription { get; set; }
        public string bcDescription { get; set; }
        public string soDescription { get; set; }
        public string drReason { get; set; }
        public string disDateOfArrival { get; set; }
        public string disClosedDate { get; set; }
        /// <summary>
        /// Nights, bedroom counts, ages, client codes, time zones and enECOfferedCurrency are
        /// strings here but nullable ints in EnquiryTags. Copying between the two classes therefore
        /// needs a parse in one direction and a ToString in the other, and empty or non-numeric
        /// text must be handled explicitly.
        /// </summary>
        public string enEDNights { get; set; }
        public string disProgressWord { get; set; }
        public string enCDCompanyName { get; set; }
        public string disCheckedWord { get; set; }
        public string enCDEmailAddress { get; set; }
        public string enCDFaxNo { get; set; }
        public string enCDAddress1 { get; set; }
        public string enCDPostCode { get; set; }
        public string enCDClientDescription { get; set; }
        public string enEDChildrensAges { get; set; }
        public string enEDDoubleBedroom { get; set; }
        public string enEDTwinBedroom { get; set; }
        public string enEDSingleBedroom { get; set; }
        public string enEDExtraBeds { get; set; }
        public string enEDSpecificApartment { get; set; }
        public string atDescription { get; set; }
        public string enEDMaxDistance { get; set; }
        public string enEDDesiredLocationInfo { get; set; }
        public string enEDTripType { get; set; }
        public string enUserAdded { get; set; }
        public string enLastTemplateChosen { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string enEDTimeOfArrival { get; set; }
        public string enED1EmailAddress { get; set; }
        public string enED2EmailAddress { get; set; }
        public string enED1Relationship { get; set; }
        public string enED2Relationship { get; set; }
        public string enEDNoAdultPassengers { get; set; }
        public string enEDNoChildren { get; set; }
        /// <summary>
        /// The date added has several separate forms: this nullable DateTime, plus disDateAdded,
        /// enEDUTCDateAdded, EnEcDateAddedDateTime and the time in enEDTimeAdded as strings. Each
        /// must be set on its own.
        /// </summary>
        public System.DateTime? enEDDateAdded { get; set; }
        public string enEDTimeNextAction { get; set; }
        public string enProgress { get; set; }
        public string enPrimaryContactName { get; set; }
        public string enPrimarySalutation { get; set; }
        public string enCDClientCode { get; set; }
        public string clClientGroup { get; set; }
        public string enCDJobTitle { get; set; }
        public string enCDTelephone1 { get; set; }
        public string enCDSkype { get; set; }
        public string enCDTimeZone { get; set; }
        public string enCDAddress2 { get; set; }
        public string enCDAddress3 { get; set; }
        public string enCDAddress4 { get; set; }
        public string enCDAddress5 { get; set; }
        public string enCDTASAccountOwner { get; set; }
        public string enCDGroupContact { get; set; }
        public string enCDNotes { get; set; }
        public string enTRClientCode { get; set; }
        public string enTRClientGroup { get; set; }
        public string enTRTitle { get; set; }
        public string enTRFirstName { get; set; }
        public string enTRLastName { get; set; }
        public string enTRCompanyName { get; set; }
        public string enTRJobTitle { get; set; }
        public string enTRTelephone1 { get; set; }
        public string enTRSkype { get; set; }
        public string enTRTimeZone { get; set; }
        public string enTRCountryName { get; set; }
        public string enTRFaxNo { get; set; }
        public string enTREmailAddress { get; set; }
        public string enTRAddress1 { get; set; }
        public string enTRAddress2 { get; set; }
        public string enTRAddress3 { get; set; }
        public string enTRAddress4 { get; set; }
        public string enTRAddress5 { get; set; }
        public string enTRTASAccountOwner { get; set; }
        public string enTRNotes { get; set; }
        public string enEDTimeAdded { get; set; }
        public string enEDOrderRef { get; set; }
        public string enED1PrimaryContact { get; set; }
        public string enED1Title { get; set; }
        public string enED1FirstName { get; set; }
        public string enED1LastName { get; set; }
        public string enED1Age { get; set; }
        public string enED2Title { get; set; }
        public string enED2FirstName { get; set; }
        public string enED2LastName { get; set; }
        public string enED2Age { get; set; }
        public string enEDTotalPassengers { get; set; }
        public string enEDPreferredContact { get; set; }
        public string enEDComments { get; set; }
        public string enEDDepartureDate { get; set; }
        public string enEDUserAssigned { get; set; }
        public string enCDClientGroupName { get; set; }
        public string enTRClientGroupName { get; set; }
        /// <summary>
        /// enEDDateLastActioned is a string, while enEDDateLastAction further down is a nullable
        /// DateTime, and disDateLastAction and enEDUTCLastActioned are strings again. The similar
        /// names hold unrelated values.
        /// </summary>
        public string enEDDateLastActioned { get; set; }
        public string enCDCountryName { get; set; }
        public string disDateLastAction { get; set; }
        public string disDepartureDate { get; set; }
        public string disDateAdded { get; set; }
        public string disNextAction { get; set; }
        public string enManualStatus { get; set; }
        public string enECFiveStarRef { get; set; }
        public string enDuplicates { get; set; }
        /// <summary>
        /// enEDBudgetInGBP and enSfBudgetAmount are both free text, and no numeric form of the
        /// budget is held in this class.
        /// </summary>
        public string enEDBudgetInGBP { get; set; }
        public string enTRMiddleName { get; set; }
        public string enEDDesiredLocation { get; set; }
        public string enTRPostCode { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string enEDUTCDateAdded { get; set; }
        public string enECCloseDateUTC { get; set; }
        /// <summary>
        /// The close date has this typed form plus the string forms disClosedDate, enECCloseDateUTC
        /// and EnEcCloseDateTime, and none of them is computed from another.
        /// </summary>
        public System.DateTime? enECCloseDate { get; set; }
        public string enECOfferedCurrency { get; set; }
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public System.DateTime? enEDDateNextAction { get; set; }
        public System.DateTime? enEDDateLastAction { get; set; }
        public string enEDUTCNextActioned { get; set; }
        public string enEDUTCLastActioned { get; set; }
        public string enEDState { get; set; }
        public string enEDRMC { get; set; }
        /// <summary>
        /// EnEcCloseDateTime and EnEcDateAddedDateTime begin with a capital letter, unlike their
        /// neighbours. C# names are case-sensitive, so anything that matches members by exact name
        /// must use this spelling.
        /// </summary>
        public string EnEcCloseDateTime { get; set; }
        public string EnEcDateAddedDateTime { get; set; }
        public string enEmployeeID { get; set; }
        public string enSfBudgetAmount { get; set; }
        public string enSfAssigneeOfficeAddress { get; set; }
        public string enSfInvoiceAddress { get; set; }
        public string enSfInvoiceEmail { get; set; }
        public string enSfOfficeAddress { get; set; }
    }
}
