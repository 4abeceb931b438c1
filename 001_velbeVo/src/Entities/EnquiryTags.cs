/*
 * Holds the full record of one enquiry as independent auto-properties grouped by prefix: enCD and
 * enTR contact blocks, enED details, enEC closing and booking data, enSf and enGl values, and
 * split date parts at the end. Unlike EnquiryResultEntity, codes, counts and many dates are typed
 * as nullable int, bool or DateTime, so null marks a value never set, and only enCode falls back
 * to 0. Many facts are stored twice, as a typed value beside a formatted or named string. No
 * member derives one from the other, so whoever fills the object must set both.
 */
namespace velbeVo.Entities
{
    public class EnquiryTags
    {
       
        public int? enCDPrimaryContact { get; set; }

        /// <summary>
        /// The enCD block holds its codes as nullable ints, each beside a string name, as with
        /// enCDClientGroup and enCDClientGroupName or enCDCountryCode and enCDCountryName. Setting
        /// a code leaves its name untouched.
        /// </summary>
        public int? enCDClientCode { get; set; }
        public string enCDClientGroupName { get; set; }
        public string enCDClientName { get; set; }
        public int? enCDClientGroup { get; set; }
        public string enCDTitle { get; set; }
        public string enCDFirstName { get; set; }
        public string enCDMiddleName { get; set; }
        public string enCDLastName { get; set; }
        public string enCDCompanyName { get; set; }
        public string enCDJobTitle { get; set; }
        public string enCDTelephone1 { get; set; }
        public string enCDSkype { get; set; }
        /// <summary>
        /// enCDTimeZone is a nullable int and enCDClientTimeZone is a string, and the two are
        /// unrelated here. The same split appears as enTRTimeZone and enTRTravellerTimeZone.
        /// </summary>
        public int? enCDTimeZone { get; set; }
        public string enCDClientTimeZone { get; set; }
        public int? enCDCountryCode { get; set; }

        public string enCDCountryName { get; set; }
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
        public string enCDGroupName { get; set; }
        /// <summary>
        /// The enTR block mirrors most of the enCD block, but nothing keeps the two in step. enTR
        /// has no counterparts to enCDSalutation, enCDClientDescription or enCDGroupContact.
        /// </summary>
        public string enTRClientName { get; set; }
        public string enTRCompanyName { get; set; }
        public int? enTRClientGroup { get; set; }
        public string enTRClientGroupName { get; set; }
        public int? enTRPrimaryContact { get; set; }
        public string enTRTitle { get; set; }
        public string enTRFirstName { get; set; }
        public string enTRMiddleName { get; set; }
        public string enTRLastName { get; set; }
        public string enTRJobTitle { get; set; }
        public string enTRAddress1 { get; set; }
        public string enTRAddress2 { get; set; }
        public string enTRAddress3 { get; set; }
        public string enTRAddress4 { get; set; }
        public string enTRAddress5 { get; set; }
        public string enTRPostCode { get; set; }
        public string enTREmailAddress { get; set; }
        public string enTRSkype { get; set; }
        public string enTRTelephone1 { get; set; }
        public int? enTRTimeZone { get; set; }
        public string enTRTravellerTimeZone { get; set; }
        public int? enTRCountryCode { get; set; }
        public string enTRCountryName { get; set; }
        public string enTRFaxNo { get; set; }
        public string enTRTASAccountOwner { get; set; }
        public string enTRNotes { get; set; }
        public int? enTRClientCode { get; set; }
        public string enTRGroupName { get; set; }
        /// <summary>
        /// enCode is the only non-nullable value type. For example, new EnquiryTags().enCode is 0,
        /// while new EnquiryTags().enEDNights is null.
        /// </summary>
        public int enCode { get; set; }
        public string enProgress { get; set; }
        public string enPrimaryContactName { get; set; }
        public string enPrimarySalutation { get; set; }
        /// <summary>
        /// Both duplicate members are plain strings, and no duplicate check runs in this class.
        /// </summary>
        public string enDuplicateCheckKey { get; set; }
        public string enDuplicateWarning { get; set; }
        public int? enEDSourceCode { get; set; }
        public string enEDSourceName { get; set; }
        public string enEDUserAssigned { get; set; }
        /// <summary>
        /// Each typed date in this class has a companion string ending in Format: added, last
        /// actioned, next action, arrival, departure, close and flight. The companion is never
        /// computed from the date, so a date set alone leaves its Format string null.
        /// </summary>
        public System.DateTime? enEDDateAdded { get; set; }
        public string enEDDateAddedFormat { get; set; }
        public string enEDTimeAdded { get; set; }
        public string enEDTimeNextAction { get; set; }
        public System.DateTime? enEDDateLastActioned { get; set; }
        public string enEDDateLastActionedFormat { get; set; }
        public string enEDTimeLastActioned { get; set; }

        public System.DateTime? enEDDateNextAction { get; set; }
        public string enEDDateNextActionFormat { get; set; }

        public string enEDSpecificApartment { get; set; }
        public int? enEDCountryCode { get; set; }
        public string enEDCountryName { get; set; }
        public int? enEDCityCode { get; set; }
        public string enEDEnquiryCityName { get; set; }
        public string enEDMaxDistance { get; set; }
        public string enEDDesiredLocation { get; set; }
        public string enEDDesiredLocationInfo { get; set; }
        public string enEDOrderRef { get; set; }
        public string enEDSpecialInterest { get; set; }
        public string enEDTripType { get; set; }
        public int? enEDApartmentTypeCode { get; set; }
        public string enEDApartmentTypeName { get; set; }
        public int? enEDBudgetCategoryCode { get; set; }
        public string enEDBudgetCategoryName { get; set; }
        /// <summary>
        /// Arrival and departure are typed dates, while enEDNights is a separate nullable int. The
        /// class does not count nights between the two dates, so an arrival on the 1st and a
        /// departure on the 5th leave enEDNights null unless 4 is set explicitly.
        /// </summary>
        public System.DateTime? enEDDateOfArrival { get; set; }
        public string enEDDateOfArrivalFormat { get; set; }
        public string enEDTimeOfArrival { get; set; }
        public System.DateTime? enEDDepartureDate { get; set; }
        public string enEDDepartureDateFormat { get; set; }
        public int? enEDNights { get; set; }
        /// <summary>
        /// Two named travellers are held in the enED1 and enED2 blocks. Only the first has a
        /// PrimaryContact value, and both ages are nullable ints.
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
        /// Passenger numbers come in several unrelated forms. enEDTotalPassengers,
        /// enEDNoAdultPassengers, enEDNoChildren and enEDPassengersCount are strings, and
        /// enEDNoOfGuests is a nullable int. None is summed from the others.
        /// </summary>
        public string enEDTotalPassengers { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string enEDPreferredContact { get; set; }
        public string enEDComments { get; set; }
        public string enEDNoAdultPassengers { get; set; }
        public string enEDNoChildren { get; set; }
        public string enEDChildrensAges { get; set; }
        /// <summary>
        /// Bedroom and extra-bed counts are nullable ints, so null and 0 are distinct values here.
        /// </summary>
        public int? enEDDoubleBedroom { get; set; }
        public int? enEDTwinBedroom { get; set; }
        public int? enEDSingleBedroom { get; set; }
        public int? enEDExtraBeds { get; set; }
        /// <summary>
        /// enEDCityName, enEDEnquiryCityName and enEDCorrectedCityName are three independent
        /// strings. enEDCorrectedCityCode is separate from enEDCityCode.
        /// </summary>
        public string enEDCityName { get; set; }
        public int? enEDCorrectedCityCode { get; set; }
        public string enEDCorrectedCityName { get; set; }
        public string enEDPassengersCount { get; set; }
        public int? enEDNoOfGuests { get; set; }
        /// <summary>
        /// The UTC values are strings stored beside the typed dates, and nothing here converts
        /// between local time and UTC.
        /// </summary>
        public string enEDUTCLastActioned { get; set; }
        public string enEDUTCNextActioned { get; set; }
        
        public string enEDUTCDateAdded { get; set; }
        public string enEDUTCArrival { get; set; }
        public string enEDUTCDeparture { get; set; }
        /// <summary>
        /// The enEC block mixes text with nullable int codes that each have a name string: country,
        /// city, dead reason and offered currency. enECReOpen and enECTransferRequired are nullable
        /// ints, not bools.
        /// </summary>
        public string enECHomeAddress { get; set; }
        public int? enECCountryCode { get; set; }
        public string enECCountryName { get; set; }
        public string enECFiveStarRef { get; set; }
        public System.DateTime? enECCloseDate { get; set; }
        public string enECCloseDateFormat { get; set; }
        public int? enECDeadReasonCode { get; set; }
        public string enECDeadReason { get; set; }
        public int? enECReOpen { get; set; }
        public int? enECCityCode { get; set; }
        public string enECCityName { get; set; }
        public string enECPoCode { get; set; }
        public string enECTelephone1 { get; set; }
        public string enECTelephone2 { get; set; }
        public string enECIDNumber { get; set; }
        public string enECIDType { get; set; }
        /// <summary>
        /// The offered rates are strings, so comparing the lowest against the highest needs parsing
        /// first.
        /// </summary>
        public string enECLowestOfferedRate { get; set; }
        public string enECHighestOfferedRate { get; set; }
        public string enECEmergencyContact { get; set; }
        public int? enECOfferedCurrency { get; set; }
        public string enECOfferedCurrencyName { get; set; }
        public string enECBookingNotes { get; set; }
        public string enECFlightNo { get; set; }
        public System.DateTime? enECFlightDate { get; set; }
        public string enECFlightDateFormat { get; set; }
        public string enECArrivingFrom { get; set; }
        public int? enECTransferRequired { get; set; }
        public string enECTransferBookingInfo { get; set; }
        public string enManualStatus { get; set; }
        public string enGroupName { get; set; }
        public bool? enAcknowledgementSent { get; set; }
        public string enECCloseDateUTC { get; set; }
        /// <summary>
        /// Parking and pets each have a bool? and a separate string, parkingRequired or
        /// petsRequired. Setting the flag does not fill the string.
        /// </summary>
        public bool? enEDParkingRequired { get; set; }
        public bool? enEDPetsRequired { get; set; }
        public string enEDPetsType { get; set; }
        /// <summary>
        /// enEDBudgetAmount is a nullable int paired with enEDBudgetCurrency and currencyName.
        /// enSfBudgetAmount below holds a budget as text, and the two amounts are not linked.
        /// </summary>
        public int? enEDBudgetAmount { get; set; }
        public string currencyName { get; set; }
        public int? enEDBudgetCurrency { get; set; }
        public string petsRequired { get; set; }
        public string parkingRequired { get; set; }
        /// <summary>
        /// termsAndConditions and gdpr each come as a bool? In member and a string Out member,
        /// stored separately. A null In value stays distinct from false.
        /// </summary>
        public bool? termsAndConditionsIn { get; set; }
        public string termsAndConditionsOut { get; set; }
        public bool? gdprIn { get; set; }
        public string gdprOut { get; set; }
        public string enSfBudgetAmount { get; set; }
        public string enSfAssigneeOfficeAddress { get; set; }
        public string enSfInvoiceAddress { get; set; }
        public string enSfInvoiceEmail { get; set; }
        public string enSfOfficeAddress { get; set; }
        public string enEDState { get; set; }

        /// <summary>
        /// From here down to enEmployeeID, every member is a free-form string with no typing or
        /// validation. This includes dates such as enDateOfBirth and the airport or station dates.
        /// </summary>
        public string enLineManagersEmailAddress { get; set; }
        public string enGlCompanyCode { get; set; }
        public string enGlLocationCode { get; set; }
        public string enGlCostCentre { get; set; }
        public string enEmployeeOrContractorId { get; set; }
        public string enSvpName { get; set; }
        public string enTravelTrackingCode { get; set; }
        public string enGender { get; set; }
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
        public string enEmployeeID { get; set; }
        /// <summary>
        /// Dates are also held as separate Day, Month and Year strings. These are neither parsed
        /// into the combined members nor filled from them, so ArrivalDateDay "3" and
        /// ArrivalDateMonth "7" leave enEDDateOfArrival null.
        /// </summary>
        public string AirportStationDepartureDay { get; set; }
        public string AirportStationDepartureMonth { get; set; }
        public string AirportStationDepartureYear { get; set; }
        public string AirportStationReturnDay { get; set; }
        public string AirportStationReturnMonth { get; set; }
        public string AirportStationReturnYear { get; set; }
        public string DateOfBirthDay { get; set; }
        public string DateOfBirthMonth { get; set; }
        public string DateOfBirthYear { get; set; }
        public string ArrivalDateDay { get; set; }
        public string ArrivalDateMonth { get; set; }
        public string ArrivalDateYear { get; set; }
        public string DepartureDateDay { get; set; }
        public string DepartureDateMonth { get; set; }
        public string DepartureDateYear { get; set; }
        public string FlightDateDay { get; set; }
        public string FlightDateMonth { get; set; }
        public string FlightDateYear { get; set; }
        /// <summary>
        /// shortlistedFivewinPropertyId and shortlistedPropertyId are separate nullable ints, each
        /// null when unset. PropertyName is not derived from either of them.
        /// </summary>
        public int? shortlistedFivewinPropertyId { get; set; }
        public int? shortlistedPropertyId { get; set; }
        public string PropertyName { get; set; }
    }
}
