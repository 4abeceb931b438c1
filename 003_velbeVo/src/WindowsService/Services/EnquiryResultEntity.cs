/*
 * Internal row shape for enquiry results, visible only inside this assembly. Nearly every member
 * is a nullable string, including values that look numeric, such as enCode, enEDNights, passenger
 * counts, budgets and offered rates, so callers must parse before doing arithmetic or ordering.
 * Four members are DateTime?, and each has a string partner carrying a UTC or formatted form that
 * nothing here keeps in step. Members prefixed dis sit beside the raw fields they share a stem
 * with, such as disClosedDate and enECCloseDate, and are independent strings.
 */
using System;

namespace velbeVo.WindowsService.Services
{
	internal class EnquiryResultEntity
	{
		public string? disHighlight { get; set; }
		public string? enManualStatus { get; set; }
		/// <summary>
		/// enCode is a string here but int? in UserQueryClientEntity, so copying between them needs
		/// conversion and null handling.
		/// </summary>
		public string? enCode { get; set; }
		public string? usFullName { get; set; }
		public string? enClientName { get; set; }
		public string? enFullName { get; set; }
		public string? coName { get; set; }
		public string? ciDescription { get; set; }
		public string? correctedCiDescription { get; set; }
		public string? bcDescription { get; set; }
		public string? soDescription { get; set; }
		public string? drReason { get; set; }
		public string? disClosedDate { get; set; }
		public string? disDateOfArrival { get; set; }
		/// <summary>
		/// enEDNights is text here, while UserQueryClientEntity holds it as int.
		/// </summary>
		public string? enEDNights { get; set; }
		public string? disProgressWord { get; set; }
		public string? enCDCompanyName { get; set; }
		/// <summary>
		/// The word and class members are separate strings; setting one does not update the other.
		/// </summary>
		public string? disCheckedWord { get; set; }
		public string? disCheckedClass { get; set; }
		public string? disProgressClass { get; set; }
		public string? enCDEmailAddress { get; set; }
		/// <summary>
		/// enProgress is text, matching the string codes such as "70" that the colour-coding
		/// service compares against.
		/// </summary>
		public string? enProgress {  get; set; }
		public string? enPrimaryContactName { get; set; }
		public string? enPrimarySalutation { get; set; }
		public string? enCDClientCode { get; set; }
		public string? clClientGroup { get; set; }
		public string? enCDFaxNo { get; set; }
		public string? enCDAddress1 { get; set; }
		public string? enCDPostCode { get; set; }
		public string? enCDJobTitle { get; set; }
		public string? enCDTelephone1 { get; set; }
		public string? enCDSkype { get; set; }
		public string? enCDTimeZone { get; set; }
		public string? enCDAddress2 { get; set; }
		public string? enCDAddress3 { get; set; }
		public string? enCDAddress4 { get; set; }
		public string? enCDAddress5 { get; set; }
		public string? enCDTASAccountOwner { get; set; }
		public string? enCDGroupContact { get; set; }
		public string? enCDNotes { get; set; }
		public string? enTRClientCode { get; set; }
		public string? enTRTitle { get; set; }
		public string? enTRFirstName { get; set; }
		public string? enTRLastName { get; set; }
		public string? enTRCompanyName { get; set; }
		public string? enTRJobTitle { get; set; }
		public string? enTRTelephone1 { get; set; }
		public string? enTRSkype { get; set; }
		public string? enTRTimeZone { get; set; }
		public string? enTRCountryName { get; set; }
		public string? enTRFaxNo { get; set; }
		public string? enTREmailAddress { get; set; }
		public string? enTRAddress1 { get; set; }
		public string? enTRAddress2 { get; set; }
		public string? enTRAddress3 { get; set; }
		public string? enTRAddress4 { get; set; }
		public string? enTRAddress5 { get; set; }
		public string? enTRTASAccountOwner { get; set; }
		public string? enTRNotes { get; set; }
		/// <summary>
		/// All children's ages fit in one string, with no per-child structure.
		/// </summary>
		public string? enEDChildrensAges { get; set; }
		public string? enEDDoubleBedroom { get; set; }
		public string? enEDTwinBedroom { get; set; }
		public string? enEDSingleBedroom { get; set; }
		public string? enEDExtraBeds { get; set; }
		public string? enEDSpecificApartment { get; set; }
		public string? atDescription { get; set; }
		public string? enEDMaxDistance { get; set; }
		public string? enEDDesiredLocationInfo { get; set; }
		public string? enEDTripType { get; set; }
		public string? enEDSpecialInterest { get; set; }
		public string? disChecked { get; set; }
		public string? enEDTimeOfArrival { get; set; }
		public string? enED1EmailAddress { get; set; }
		public string? enED2EmailAddress { get; set; }
		public string? enED1Relationship { get; set; }
		public string? enED2Relationship { get; set; }
		/// <summary>
		/// Passenger and child counts are strings, so both null and empty text are possible and
		/// neither means zero.
		/// </summary>
		public string? enEDNoAdultPassengers { get; set; }
		public string? enEDTimeNextAction { get; set; }
		public string? enEDTimeAdded { get; set; }
		public string? disNextAction { get; set; }
		public string? enEDOrderRef { get; set; }
		public string? enED1PrimaryContact { get; set; }
		public string? enED1Title { get; set; }
		public string? enED1FirstName { get; set; }
		public string? enED1LastName { get; set; }
		public string? enED1Age { get; set; }
		public string? enED2Title { get; set; }
		public string? enED2FirstName { get; set; }
		public string? enED2LastName { get; set; }
		public string? enED2Age { get; set; }
		public string? enEDTotalPassengers { get; set; }
		public string? enEDPreferredContact { get; set; }
		public string? enEDComments { get; set; }
		public string? enEDNoChildren { get; set; }
		public string? enEDUserAssigned { get; set; }
		public string? enCDClientGroupName { get; set; }
		public string? enTRClientGroupName { get; set; }
		public string? disDepartureDate { get; set; }
		public string? disDateAdded { get; set; }
		public string? enCDCountryName { get; set; }
		public string? disDateLastAction { get; set; }
		public string? enECFiveStarRef { get; set; }
		public string? enDuplicates { get; set; }
		/// <summary>
		/// The budget is text; no numeric type or currency conversion is applied here.
		/// </summary>
		public string? enEDBudgetInGBP { get; set; }
		public string? enTRMiddleName { get; set; }
		public string? enEDDesiredLocation { get; set; }
		public string? enTRPostCode { get; set; }
		public string? enEDLeadPassengerName { get; set; }
		/// <summary>
		/// enEDDateAdded pairs with the string enEDUTCDateAdded, and the two are set independently.
		/// </summary>
		public DateTime? enEDDateAdded  { get; set; }
		public string? enEDUTCDateAdded { get; set; }
		/// <summary>
		/// enECCloseDate pairs with enECCloseDateUTC in the same way.
		/// </summary>
		public DateTime? enECCloseDate  { get; set; }
		public string? enECCloseDateUTC { get; set; }
		public string? enECOfferedCurrency { get; set; }
		/// <summary>
		/// Rates are strings, so an ordinal comparison puts "100" before "90"; parse them to
		/// compare values.
		/// </summary>
		public string? enECLowestOfferedRate  { get; set; }
		public string? enECHighestOfferedRate  { get; set; }
		/// <summary>
		/// Next and last action times pair with enEDUTCNextActioned and enEDUTCLastActioned.
		/// </summary>
		public DateTime? enEDDateNextAction { get; set; }
		public DateTime? enEDDateLastAction { get; set; }
		public string? enEDUTCNextActioned  { get; set; }
		public string? enEDUTCLastActioned  { get; set; }
		public string? enEDState { get; set; }
		public string? enEDRMC  { get; set; }
    /// <summary>
    /// These two start with an uppercase "En", so any case-sensitive name mapping must use this
    /// exact casing.
    /// </summary>
    public string? EnEcCloseDateTime { get; set; }
    public string? EnEcDateAddedDateTime { get; set; }
		/// <summary>
		/// enEmployeeID is text, not an integer key.
		/// </summary>
		public string? enEmployeeID { get; set; }


	}
}
