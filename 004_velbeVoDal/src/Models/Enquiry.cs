/*
 * Defines the enquiry record as a plain property bag, with no methods beyond the constructor.
 * Scalar fields come in prefixed groups (enCD, enTR, enED, enEC, and later enSf and enGl), mostly
 * nullable ints for codes and strings for text. After them come references to related lookup
 * objects and four child collections. Last is a block of non-nullable date parts and display
 * names. Nothing in the class keeps any of these values consistent with one another, so whoever
 * fills an Enquiry is responsible for that.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class Enquiry
    {
        /// <summary>
        /// Gives every child collection an empty set at construction, so callers can Add straight
        /// away without a null check. The setters stay public, though, so a collection can later be
        /// replaced, or set to null, by any caller.
        /// </summary>
        public Enquiry()
        {
            // HashSet membership relies on the element type's Equals and GetHashCode. For Enquiry,
            // which overrides neither, that means reference identity. If element types behave the
            // same way, adding one instance twice leaves one entry, while two separate objects
            // with identical values are both kept.
            EnquiryFilters = new HashSet<EnquiryFilter>();
            OtherGuests = new HashSet<OtherGuest>();
            TrackingRecords = new HashSet<TrackingRecord>();
            UserQueries = new HashSet<UserQuery>();
        }

        /// <summary>
        /// Non-nullable, so a new Enquiry reads 0 here until a value is assigned.
        /// </summary>
        public int enCode { get; set; }
        public string enProgress { get; set; }
        public string enChecked { get; set; }
        public string enUserAdded { get; set; }
        /// <summary>
        /// Nullable, so "no template chosen yet" (null) stays distinct from a template code of 0.
        /// </summary>
        public int? enLastTemplateChosen { get; set; }
        public string enLastEmailSentTo { get; set; }
        public string enLastEmailCCTo { get; set; }
        public string enLastEmailSubject { get; set; }
        public string enPrimaryContactName { get; set; }
        public string enPrimarySalutation { get; set; }
        public string enDuplicateCheckKey { get; set; }
        public string enDuplicateWarning { get; set; }
        /// <summary>
        /// Start of the enCD contact block: numeric references as int?, names, phones, address
        /// lines and notes as strings. The enTR block below repeats it field for field in the same
        /// order, except it has no GroupContact. A field added to one block usually needs its twin.
        /// </summary>
        public int? enCDPrimaryContact { get; set; }
        public int? enCDClientCode { get; set; }
        public string enCDClientName { get; set; }
        public int? enCDClientGroup { get; set; }
        public string enCDTitle { get; set; }
        public string enCDFirstName { get; set; }
        public string enCDMiddleName { get; set; }
        public string enCDLastName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enCDJobTitle { get; set; }
        public string enCDTelephone1 { get; set; }
        public string enCDTelephone2 { get; set; }
        public string enCDTelephone3 { get; set; }
        public string enCDSkype { get; set; }
        public int? enCDTimeZone { get; set; }
        public int? enCDCountryCode { get; set; }
        public string enCDFaxNo { get; set; }
        public string enCDEmailAddress { get; set; }
        public string enCDAddress1 { get; set; }
        public string enCDAddress2 { get; set; }
        public string enCDAddress3 { get; set; }
        public string enCDAddress4 { get; set; }
        public string enCDAddress5 { get; set; }
        public string enCDPostCode { get; set; }
        public string enCDClientDescription { get; set; }
        public string enCDSalutation { get; set; }
        public string enCDTASAccountOwner { get; set; }
        public string enCDGroupContact { get; set; }
        public string enCDNotes { get; set; }
        /// <summary>
        /// Start of the enTR block, a copy of the enCD layout minus enCDGroupContact. Each block
        /// also has its own GroupName further down (enCDGroupName, enTRGroupName).
        /// </summary>
        public int? enTRPrimaryContact { get; set; }
        public int? enTRClientCode { get; set; }
        public string enTRClientName { get; set; }
        public int? enTRClientGroup { get; set; }
        public string enTRTitle { get; set; }
        public string enTRFirstName { get; set; }
        public string enTRMiddleName { get; set; }
        public string enTRLastName { get; set; }
        public string enTRCompanyName { get; set; }
        public string enTRJobTitle { get; set; }
        public string enTRTelephone1 { get; set; }
        public string enTRTelephone2 { get; set; }
        public string enTRTelephone3 { get; set; }
        public string enTRSkype { get; set; }
        public int? enTRTimeZone { get; set; }
        public int? enTRCountryCode { get; set; }
        public string enTRFaxNo { get; set; }
        public string enTREmailAddress { get; set; }
        public string enTRAddress1 { get; set; }
        public string enTRAddress2 { get; set; }
        public string enTRAddress3 { get; set; }
        public string enTRAddress4 { get; set; }
        public string enTRAddress5 { get; set; }
        public string enTRPostCode { get; set; }
        public string enTRClientDescription { get; set; }
        public string enTRSalutation { get; set; }
        public string enTRTASAccountOwner { get; set; }
        public string enTRNotes { get; set; }
        public int? enEDSourceCode { get; set; }
        public int? enEDLanguageCode { get; set; }
        public int? enEDWhiteLabelCode { get; set; }
        public string enEDUserAssigned { get; set; }
        public int? enEDUserAssignedCode { get; set; }
        /// <summary>
        /// A date and its time of day are kept as separate properties: a DateTime? for the date and
        /// a string for the time. No format is enforced on the time string, so combining the two
        /// means parsing whatever text was stored.
        /// </summary>
        public DateTime? enEDDateAdded { get; set; }
        public string enEDTimeAdded { get; set; }
        public string enEDTimeNextAction { get; set; }
        public DateTime? enEDDateLastActioned { get; set; }
        public string enEDTimeLastActioned { get; set; }
        public DateTime? enEDDateNextAction { get; set; }
        public string enEDSpecificApartment { get; set; }
        public int? enEDCountryCode { get; set; }
        public int? enEDCityCode { get; set; }
        public string enEDMaxDistance { get; set; }
        public string enEDDesiredLocation { get; set; }
        public string enEDDesiredLocationInfo { get; set; }
        public string enEDOrderRef { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string enEDTripType { get; set; }
        public int? enEDApartmentTypeCode { get; set; }
        public int? enEDBudgetCategoryCode { get; set; }
        /// <summary>
        /// Arrival, departure and nights are set independently. For example, arrival 1 March and
        /// departure 4 March imply 3 nights, but enEDNights can hold any value, or null,
        /// regardless.
        /// </summary>
        public DateTime? enEDDateOfArrival { get; set; }
        public string enEDTimeOfArrival { get; set; }
        public DateTime? enEDDepartureDate { get; set; }
        public int? enEDNights { get; set; }
        /// <summary>
        /// There are two fixed guest slots, ED1 and ED2, and only the first carries a
        /// primary-contact value.
        /// </summary>
        public int? enED1PrimaryContact { get; set; }
        public string enED1Title { get; set; }
        public string enED1FirstName { get; set; }
        public string enED1LastName { get; set; }
        public int? enED1Age { get; set; }
        public string enED1EmailAddress { get; set; }
        public string enED1Relationship { get; set; }
        public string enED2Title { get; set; }
        public string enED2FirstName { get; set; }
        public string enED2LastName { get; set; }
        public int? enED2Age { get; set; }
        public string enED2EmailAddress { get; set; }
        public string enED2Relationship { get; set; }
        /// <summary>
        /// Passenger and child counts are strings here, whereas EnquiryFilter stores the same kind
        /// of counts as int?. Copying between them needs parsing, and stored text may not be
        /// numeric.
        /// </summary>
        public string enEDTotalPassengers { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string enEDPreferredContact { get; set; }
        public string enEDComments { get; set; }
        public string enEDNoAdultPassengers { get; set; }
        public string enEDNoChildren { get; set; }
        public string enEDChildrensAges { get; set; }
        /// <summary>
        /// Bedroom and extra-bed counts are nullable ints, so a missing count (null) is distinct
        /// from zero.
        /// </summary>
        public int? enEDDoubleBedroom { get; set; }
        public int? enEDTwinBedroom { get; set; }
        public int? enEDSingleBedroom { get; set; }
        public int? enEDExtraBeds { get; set; }
        public string enEDCityName { get; set; }
        /// <summary>
        /// Start of the enEC group, which holds home address, ID, flight, transfer and close
        /// details.
        /// </summary>
        public string enECHomeAddress { get; set; }
        public int? enECCountryCode { get; set; }
        public string enECFiveStarRef { get; set; }
        /// <summary>
        /// The close date is held twice: here as a DateTime? and as the string enECCloseDateUTC
        /// further down. Updating one does not change the other.
        /// </summary>
        public DateTime? enECCloseDate { get; set; }
        public int? enECDeadReasonCode { get; set; }
        public string enECDeadReasonOther { get; set; }
        public int? enECReOpen { get; set; }
        public int? enECCityCode { get; set; }
        public string enECPoCode { get; set; }
        public int? enLastTrackingCode { get; set; }
        public string enECTelephone1 { get; set; }
        public string enECTelephone2 { get; set; }
        public string enECIDNumber { get; set; }
        public string enECIDType { get; set; }
        public string enECIDImage { get; set; }
        public string enECEmergencyContact { get; set; }
        public string enECBookingForm { get; set; }
        public string enECBookingNotes { get; set; }
        public string enECFlightNo { get; set; }
        public DateTime? enECFlightDate { get; set; }
        public int? enECTransferRequired { get; set; }
        public string enECTransferBookingInfo { get; set; }
        public DateTime? enEDLastUpdateDateTime { get; set; }
        public string enECIDImage2 { get; set; }
        /// <summary>
        /// Met and miss are separate bool? flags per check, so states like both true, both false or
        /// both null can all be stored. Note the two pairs are declared in opposite orders: Met
        /// then Miss for availability, Miss then Met for proposal.
        /// </summary>
        public bool? enSourceReadOnly { get; set; }
        public bool? enEDCheckAvailabilitySlaMet { get; set; }
        public bool? enEDCheckAvailabilitySlaMiss { get; set; }
        public bool? enEDGenerateProposalSlaMiss { get; set; }
        public bool? enEDGenerateProposalSlaMet { get; set; }
        public string enManualStatus { get; set; }
        public string enGroupName { get; set; }
        public bool? enAcknowledgementSent { get; set; }
        public string enCDGroupName { get; set; }
        public string enTRGroupName { get; set; }
        public string enECArrivingFrom { get; set; }
        public int? enEDCorrectedCityCode { get; set; }
        /// <summary>
        /// UTC stamps are kept as strings, unlike the DateTime? date fields above, so they cannot
        /// be compared as dates without parsing.
        /// </summary>
        public string enEDUTCDateAdded { get; set; }
        public string enEDUTCNextActioned { get; set; }
        public string enEDUTCLastActioned { get; set; }
        public string enECCloseDateUTC { get; set; }
        public string enDuplicates { get; set; }
        /// <summary>
        /// The currency is a numeric code and the amount is a whole number, so fractional budgets
        /// cannot be stored in enEDBudgetAmount. enEDBudgetInGBP is a separate decimal that is not
        /// computed from the other two in this class.
        /// </summary>
        public int? enEDBudgetCurrency { get; set; }
        public int? enEDBudgetAmount { get; set; }
        public decimal? enEDBudgetInGBP { get; set; }
        public bool? enEDIsAutomatedEnquiry { get; set; }
        public bool? enEDParkingRequired { get; set; }
        public bool? enEDPetsRequired { get; set; }
        public string enEDPetsType { get; set; }
        public string enEDState { get; set; }
        public bool? termsAndConditionsIn { get; set; }
        public bool? gdprIn { get; set; }
        public string enEnquiryNotes { get; set; }
        public string enEDRMC { get; set; }
        public bool? enEDIsScriptEnquiry { get; set; }
        /// <summary>
        /// Each is a nullable timestamp, with null meaning that message has no recorded send time.
        /// enPreDeptSent and enPreDeptSent1 are two independent values.
        /// </summary>
        public DateTime? enPreArrSent { get; set; }
        public DateTime? enPostArrSent { get; set; }
        public DateTime? enPostDeptSent { get; set; }
        public DateTime? enPreDeptSent { get; set; }
        public DateTime? enPreDeptSent1 { get; set; }
        public DateTime? enFivewinReminder { get; set; }
        public int? enFivewinCount { get; set; }
        public int? enGuestServiceStatus { get; set; }
        public string enEmployeeID { get; set; }
        /// <summary>
        /// This budget is free text, separate from the numeric enEDBudgetAmount above.
        /// </summary>
        public string enSfBudgetAmount { get; set; }
        public string enSfAssigneeOfficeAddress { get; set; }
        public string enSfInvoiceAddress { get; set; }
        public string enSfInvoiceEmail { get; set; }
        public string enSfOfficeAddress { get; set; }
        /// <summary>
        /// The offered rates are text, paired with a numeric currency code.
        /// </summary>
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public int? enECOfferedCurrency { get; set; }
        public string enLineManagersEmailAddress { get; set; }
        public string enGlCompanyCode { get; set; }
        public string enGlLocationCode { get; set; }
        public string enGlCostCentre { get; set; }
        public string enEmployeeOrContractorId { get; set; }
        public string enSvpName { get; set; }
        public string enTravelTrackingCode { get; set; }
        public string enGender { get; set; }
        /// <summary>
        /// Date of birth is a string, unlike the DateTime? dates elsewhere, so no date validation
        /// applies to it.
        /// </summary>
        public string enDateOfBirth { get; set; }
        public string enFlightComments { get; set; }
        public string enCheckInBagRequired { get; set; }
        public string enAmazonBadgeColour { get; set; }
        public string enDepartureAirport { get; set; }
        public string enReturnAirport { get; set; }
        public string enNumberOfRooms { get; set; }
        public string enAmenities { get; set; }
        public string enIsUrgent { get; set; }
        public string enLineManagerAddress { get; set; }
        public string enAirportStationDepartureDate { get; set; }
        public string enAirportStationReturnDate { get; set; }
        public string enVirtualPaymentRequiredApartment { get; set; }
        public string enRoomRequirement { get; set; }
        public string enEDSpecialRemarks { get; set; }

        /// <summary>
        /// Virtual navigation references to related records, which a derived type may override.
        /// They are not populated by the constructor and start as null.
        /// </summary>
        public virtual ApartmentType ApartmentType { get; set; }
        public virtual BudgetCategory BudgetCategory { get; set; }
        /// <summary>
        /// There are two City and two Country references. Nothing in this class ties either one of
        /// a pair to a particular code property, so keep each pair's meaning consistent wherever
        /// they are set.
        /// </summary>
        public virtual City City { get; set; }
        public virtual City City1 { get; set; }
        public virtual Client Client { get; set; }
        public virtual Country Country { get; set; }
        public virtual Country Country1 { get; set; }
        /// <summary>
        /// The four child collections initialised in the constructor.
        /// </summary>
        public virtual ICollection<EnquiryFilter> EnquiryFilters { get; set; }
        public virtual ICollection<OtherGuest> OtherGuests { get; set; }
        public virtual ICollection<TrackingRecord> TrackingRecords { get; set; }
        public virtual ICollection<UserQuery> UserQueries { get; set; }

        /// <summary>
        /// The day, month and year parts are non-nullable ints, so an unset part reads 0. Nothing
        /// checks that they form a real date (31, 2, 2024 is accepted) or that they match
        /// enEDDateOfArrival and the other DateTime? fields.
        /// </summary>
        public int dayOfArrival { get; set; }
        public int MonthOfArrival { get; set; }
        public int YearOfArrival { get; set; }
        public int DepartureDay { get; set; }
        public int DepartureMonth { get; set; }
        public int DepartureYear { get; set; }
        public int enEDDayLastActioned { get; set; }
        public int enEDMonthLastActioned { get; set; }
        public int enEDYearLastActioned { get; set; }
        public string enEDLastTimeActioned { get; set; }
        public int enEDDayNextActioned { get; set; }
        public int enEDMonthNextActioned { get; set; }
        public int enEDYearNextActioned { get; set; }
        public string enEDNextTimeActioned { get; set; }
        /// <summary>
        /// Display names stored next to their numeric codes, for example enEDCorrectedCity beside
        /// enEDCorrectedCityCode. They are not looked up from the codes here, so the name and the
        /// code can diverge.
        /// </summary>
        public string enEDCorrectedCity { get; set; }
        public string enECCityName { get; set; }
        public string enECClosureCountry { get; set; }
        public string loggedInUser { get; set; }
        /// <summary>
        /// A nullable flag, so null stays distinct from an explicit false.
        /// </summary>
        public bool? setPossibleDuplicatesValue { get; set; }
        public string actionRequiredStatusMessage { get; set; }
        public string enEDSouceCodeName { get; set; }
    }
}
