/*
 * Flat result row for an enquiries dashboard, where one instance carries the header, booker,
 * client, enquiry-contact, progress and closing fields of a single enquiry, grouped by the tab
 * comments above each block. Many dates appear twice or more, as a raw DateTime? and as one or
 * more string fields, and the class never derives one from another. It has no constructor or
 * logic, so reference properties start null and the few non-nullable value types start at 0 or
 * false until whatever fills the row sets them.
 */
using System;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// Apart from enSourceReadOnly, enCode and EnquiriesCount, every value-type property here is
    /// nullable, so those three are the only ones that cannot hold null.
    /// </summary>
    public class EnquiriesDashboard_Result
    {
        //Tab :: Email
        public string clEmailAddress { get; set; }

        //Tab :: Warnings - Source
        public bool enSourceReadOnly { get; set; }

        //Tab :: Booker
        public string enCDLastName { get; set; }
        public string enCDFirstName { get; set; }
        public string enCDTitle { get; set; }

        //Header section...
        public int enCode { get; set; }
        public string usFullName { get; set; }
        public string enFullName { get; set; }
        public string clCompanyName { get; set; }
        public string enClientName { get; set; }
        public string coName { get; set; }
        public string ciDescription { get; set; }
        /// <summary>
        /// Two city description strings are carried side by side, and this class does not compute
        /// one from the other.
        /// </summary>
        public string correctedCiDescription { get; set; }

        public string enEDSpecialInterest { get; set; }
        public int? enEDCountryCode { get; set; }
        public int? enEDCityCode { get; set; }
        public int? enCDClientCode { get; set; }
        public int? clClientGroup { get; set; }
        public int? enEcCityCode { get; set; }
        public int? enEDBudgetCategoryCode { get; set; }
        public int? enEDSourceCode { get; set; }

        public int? enECDeadReasonCode { get; set; }
        public int? enECDeadReasonName { get; set; }


        //Semi Fixed section
        public string disDateOfArrival { get; set; }
        public string isoDateArrival { get; set; }
        public int? enEDNights { get; set; }
        /// <summary>
        /// enProgress comes with two companion strings, disProgressClass and disProgressWord, as
        /// disChecked does with disCheckedClass, so a change to one value does not update its
        /// companions.
        /// </summary>
        public string enProgress { get; set; }
        public string disProgressClass { get; set; }
        public string disProgressWord { get; set; }
        public string disChecked { get; set; }
        public string disCheckedClass { get; set; }
        public string enEDUserAssigned { get; set; }
        /// <summary>
        /// The added date exists both as this DateTime? and as the string enEDUTCDateAdded, while
        /// last and next action also have UTC strings here and DateTime? fields further down.
        /// </summary>
        public DateTime? enEDDateAdded { get; set; }
        public string enEDUTCDateAdded { get; set; }
        public string enEDUTCLastActioned { get; set; }
        public string enEDUTCNextActioned { get; set; }
        public DateTime? enEDDateOfArrival { get; set; }
        public int? wlCode { get; set; }
        public string wlName { get; set; }
        public string enEDTimeNextAction { get; set; }
        public string disHighlight { get; set; }

        //Booker & Contact
        public string enCDCompanyName { get; set; }
        public string soDescription { get; set; }
        public string enCDClientGroupName { get; set; }

        //Booker
        public string bcDescription { get; set; }

        public string drReason { get; set; }
        public DateTime? enECCloseDate { get; set; }
        public string enEDLeadPassengerName { get; set; }



        //TAB: Primary contact
        //TAB: Booker
        public string enPrimaryContactName { get; set; }
        public string enPrimarySalutation { get; set; }
        public string enCDJobTitle { get; set; }
        public string enCDTelephone1 { get; set; }
        public string enCDSkype { get; set; }
        public int? enCDTimeZone { get; set; }
        public string enCDFaxNo { get; set; }
        public string enCDEmailAddress { get; set; }
        public string enCDAddress1 { get; set; }
        public string enCDAddress2 { get; set; }
        public string enCDAddress3 { get; set; }
        public string enCDAddress4 { get; set; }
        public string enCDAddress5 { get; set; }
        public string enCDPostCode { get; set; }
        public string enCDTASAccountOwner { get; set; }
        public string enCDGroupContact { get; set; }
        /// <summary>
        /// The booker has both a country code and a country name, while the client block below has
        /// only a name.
        /// </summary>
        public int? enCDCountryCode { get; set; }
        public string enCDCountryName { get; set; }
        public string enCDNotes { get; set; }

        //TAB: Client
        public int? enTRClientCode { get; set; }
        public string enTRClientGroupName { get; set; }
        public string enTRTitle { get; set; }
        public string enTRFirstName { get; set; }
        public string enTRMiddleName { get; set; }
        public string enTRLastName { get; set; }
        public string enTRCompanyName { get; set; }
        public string enTRJobTitle { get; set; }
        public string enTRTelephone1 { get; set; }
        public string enTRSkype { get; set; }
        public int? enTRTimeZone { get; set; }
        public string enTRCountryName { get; set; }
        public string enTRFaxNo { get; set; }
        public string enTREmailAddress { get; set; }
        public string enTRAddress1 { get; set; }
        public string enTRAddress2 { get; set; }
        public string enTRAddress3 { get; set; }
        public string enTRAddress4 { get; set; }
        public string enTRAddress5 { get; set; }
        public string enTRPostCode { get; set; }
        public string enTRTASAccountOwner { get; set; }
        public string enTRNotes { get; set; }

        //TAB: Enquiry contact
        public string enEDTimeAdded { get; set; }

        public string enEDSpecificApartment { get; set; }
        public string enEDMaxDistance { get; set; }
        public string enEDDesiredLocation { get; set; }
        public string enEDDesiredLocationInfo { get; set; }
        public string enEDOrderRef { get; set; }
        public string enEDTripType { get; set; }
        public string atDescription { get; set; }
        public string enEDTimeOfArrival { get; set; }
        /// <summary>
        /// Passenger details exist for two slots, ED1 and ED2, and only the first has a
        /// primary-contact field.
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
        /// The total, adult and child counts are strings, so any arithmetic on them needs parsing
        /// first, unlike the int? bedroom counts below.
        /// </summary>
        public string enEDTotalPassengers { get; set; }
        public string enEDPreferredContact { get; set; }
        public string enEDComments { get; set; }
        public string enEDNoAdultPassengers { get; set; }
        public string enEDNoChildren { get; set; }
        public string enEDChildrensAges { get; set; }
        public int? enEDDoubleBedroom { get; set; }
        public int? enEDTwinBedroom { get; set; }
        public int? enEDSingleBedroom { get; set; }
        public int? enEDExtraBeds { get; set; }

        /// <summary>
        /// Departure is carried as this string and as the DateTime? enEDDepartureDate further down.
        /// </summary>
        public string disDepartureDate { get; set; }

        public string disDateAdded { get; set; }
        public string disDateLastAction { get; set; }
        /// <summary>
        /// The closed date appears as this string, as disClosedDateTime, as enECCloseDate and as
        /// the string enECCloseDateUTC.
        /// </summary>
        public string disClosedDate { get; set; }
        public DateTime? disClosedDateTime { get; set; }
        public DateTime? disDateAddedDateTime { get; set; }
        public string disNextAction { get; set; }

        public string enManualStatus { get; set; }

        public string enECFiveStarRef { get; set; }

        /// <summary>
        /// As a plain int it defaults to 0, and a null from the source cannot be stored here.
        /// </summary>
        public int EnquiriesCount { get; set; }

        /// <summary>
        /// These raw dates pair with the string fields disNextAction, disDateLastAction and
        /// disDepartureDate declared above.
        /// </summary>
        public DateTime? enEDDateNextAction { get; set; }
        public DateTime? enEDDateLastAction { get; set; }
        public DateTime? enEDDepartureDate { get; set; }

        public string enECCloseDateUTC { get; set; }

        public string enDuplicates { get; set; }
        /// <summary>
        /// The budget is stored as text, so comparing or summing budgets needs parsing.
        /// </summary>
        public string enEDBudgetInGBP { get; set; }
        public string userCode { get; set; }
        public string usFirstName { get; set; }
        public string usLastName { get; set; }
        /// <summary>
        /// Nullable bool, so a row can say yes, no or unknown.
        /// </summary>
        public bool? enEDIsAutomatedEnquiry { get; set; }

        public string enEDState { get; set; }
        public string enEDRMC { get; set; }

        public string enEmployeeID { get; set; }

        /// <summary>
        /// Every enSf field is a string, including the budget amount.
        /// </summary>
        public string enSfBudgetAmount { get; set; }
        public string enSfAssigneeOfficeAddress { get; set; }
        public string enSfInvoiceAddress { get; set; }
        public string enSfInvoiceEmail { get; set; }
        public string enSfOfficeAddress { get; set; }

        /// <summary>
        /// The offered currency is an int? while the lowest and highest offered rates are strings,
        /// so comparing rates needs parsing.
        /// </summary>
        public int? enECOfferedCurrency { get; set; }

        public string enECLowestOfferedRate { get; set; }

        public string enECHighestOfferedRate { get; set; }
    }
}
