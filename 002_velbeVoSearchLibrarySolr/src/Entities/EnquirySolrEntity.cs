/*
 * Maps one enquiry record to and from a Solr document through SolrNet attributes. Each public
 * property carries the exact index field name it is read from and written to. SolrUniqueKey marks
 * EnCode as the document key, and SolrField marks every other property. The class holds no logic;
 * how the data is converted depends only on each property's type. A nullable value type or a
 * reference type can stay null when a field is absent, while a plain int or Boolean falls back to
 * its C# default.
 */
using SolrNet.Attributes;
using System;
using System.Collections.Generic;

namespace velbeVo.SearchLibrary.Solr.Entities
{
    /// <summary>
    /// Each property here carries an attribute, so each one is part of the document. A new property
    /// is only indexed or filled from results if it gets its own SolrField with a name that exists
    /// in the index.
    /// </summary>
    public class EnquirySolrEntity
    {
        /// <summary>
        /// The unique key for the document. Adding a document whose key is already in the index
        /// replaces the stored one rather than adding a second copy. Because the type is a plain
        /// int, an entity built without setting it carries key 0.
        /// </summary>
        [SolrUniqueKey("enquiry_enCode")]
        public int EnCode { get; set; }

        [SolrField("enquiry_enProgress")]
        public String EnProgress { get; set; }

        [SolrField("enquiry_enProgressWord")]
        public String EnProgressWord { get; set; }

        [SolrField("enquiry_enUserAdded")]
        public String EnUserAdded { get; set; }

        /// <summary>
        /// The property name and the field name differ here (TemplateChosen versus
        /// LastEmailTemplateChosen), so searching for the field by the property's name will not
        /// find it.
        /// </summary>
        [SolrField("enquiry_enTemplateChosen")]
        public Int32? EnLastEmailTemplateChosen { get; set; }

        /// <summary>
        /// The field string is matched literally against the index, so its spelling must stay
        /// exactly as written. Correcting it here alone would point the property at a different,
        /// empty field.
        /// </summary>
        [SolrField("enqiuiry_enLastEmailSentTo")]
        public String EnLastEmailSentTo { get; set; }

        [SolrField("enquiry_enLastEmailCcTo")]
        public String EnLastEmailCcTo { get; set; }

        [SolrField("enquiry_enLastEmailSubject")]
        public String EnLastEmailSubject { get; set; }

        [SolrField("enquiry_enPrimaryContactName")]
        public String EnPrimaryContactName { get; set; }

        [SolrField("enquiry_enPrimarySalutation")]
        public String EnPrimarySalutation { get; set; }

        /// <summary>
        /// The property adds "Name" that the field name lacks. Queries use the field string, not
        /// the property name.
        /// </summary>
        [SolrField("enquiry_enCDPrimaryContact")]
        public String EnCdPrimaryContactName { get; set; }

        /// <summary>
        /// The client code and client group here are nullable ints. A missing field leaves null
        /// rather than 0, so callers can tell "not set" apart from a real code of zero.
        /// </summary>
        [SolrField("enquiry_enCDClientCode")]
        public Int32? EnCdClientCode { get; set; }

        [SolrField("enquiry_enCDClientName")]
        public String EnCdClientName { get; set; }

        [SolrField("enquiry_enCDClientGroup")]
        public Int32? EnCdClientGroup { get; set; }

        [SolrField("enquiry_enCDClientGroupName")]
        public String EnCdClientGroupName { get; set; }



        /// <summary>
        /// Start of the enCD-prefixed block of contact and address fields. The enTR block below
        /// repeats most of these names, so an edit to one block often needs a matching edit in the
        /// other.
        /// </summary>
        [SolrField("enquiry_enCDTitle")]
        public String EnCdTitle { get; set; }

        [SolrField("enquiry_enCDFirstName")]
        public String EnCdFirstName { get; set; }

        /// <summary>
        /// The field and property both carry "MiddleNameYear", whereas the enTR counterpart is
        /// plain "MiddleName". A change made by pattern across the two blocks must keep this name
        /// as it is.
        /// </summary>
        [SolrField("enquiry_enCDMiddleNameYear")]
        public String EnCdMiddleNameYear { get; set; }

        [SolrField("enquiry_enCDLastName")]
        public String EnCdLastName { get; set; }

        [SolrField("enquiry_enCDCompanyName")]
        public String EnCdCompanyName { get; set; }

        [SolrField("enquiry_enCDJobTitle")]
        public String EnCdJobTitle { get; set; }

        [SolrField("enquiry_enCDTelephone1")]
        public String EnCdTelephone1 { get; set; }

        [SolrField("enquiry_enCDTelephone2")]
        public String EnCdTelephone2 { get; set; }

        [SolrField("enquiry_enCDTelephone3")]
        public String EnCdTelephone3 { get; set; }

        [SolrField("enquiry_enCDSkype")]
        public String EnCdSkype { get; set; }

        /// <summary>
        /// Time zone and country are held as nullable integer codes, not text. The readable country
        /// name for this block is a separate field further down (EnCdCountryName).
        /// </summary>
        [SolrField("enquiry_enCDTimeZone")]
        public Int32? EnCdTimeZone { get; set; }

        [SolrField("enquiry_enCDCountryCode")]
        public Int32? EnCdCountryCode { get; set; }

        [SolrField("enquiry_enCDFaxNo")]
        public String EnCdFaxNo { get; set; }

        [SolrField("enquiry_enCDEmailAddress")]
        public String EnCdEmailAddress { get; set; }

        [SolrField("enquiry_enCDAddress1")]
        public String EnCdAddress1 { get; set; }

        [SolrField("enquiry_enCDAddress2")]
        public String EnCdAddress2 { get; set; }

        [SolrField("enquiry_enCDAddress3")]
        public String EnCdAddress3 { get; set; }

        [SolrField("enquiry_enCDAddress4")]
        public String EnCdAddress4 { get; set; }

        [SolrField("enquiry_enCDAddress5")]
        public String EnCdAddress5 { get; set; }

        [SolrField("enquiry_enCDPostCode")]
        public String EnCdPostCode { get; set; }

        [SolrField("enquiry_enCDClientDescription")]
        public String EnCdClientDescription { get; set; }

        [SolrField("enquiry_enCDSalutation")]
        public String EnCdSalutation { get; set; }

        [SolrField("enquiry_enCDTasAccountOwner")]
        public String EnCdTasAccountOwner { get; set; }

        [SolrField("enquiry_enCDGroupContact")]
        public String EnCdGroupContact { get; set; }

        [SolrField("enquiry_enCDNotes")]
        public String EnCdNotes { get; set; }

        [SolrField("enquiry_enCDGroupName")]
        public String EnCdGroupName { get; set; }



        /// <summary>
        /// Start of the enTR-prefixed block. Its primary contact property is named
        /// EnTrPrimaryContact, with no "Name" suffix, unlike EnCdPrimaryContactName above.
        /// </summary>
        [SolrField("enquiry_enTRPrimaryContact")]
        public String EnTrPrimaryContact { get; set; }

        [SolrField("enquiry_enTRClientCode")]
        public Int32? EnTrClientCode { get; set; }

        [SolrField("enquiry_enTRClientName")]
        public String EnTrClientName { get; set; }

        /// <summary>
        /// This client group is a string, while EnCdClientGroup is Int32?. Values from the two
        /// fields cannot be compared or filtered the same way without conversion.
        /// </summary>
        [SolrField("enquiry_enTRClientGroup")]
        public String EnTrClientGroup { get; set; }

        [SolrField("enquiry_enTRTitle")]
        public String EnTrTitle { get; set; }

        [SolrField("enquiry_enTRFirstName")]
        public String EnTrFirstName { get; set; }

        [SolrField("enquiry_enTRMiddleName")]
        public String EnTrMiddleName { get; set; }

        [SolrField("enquiry_enTRLastName")]
        public String EnTrLastName { get; set; }

        [SolrField("enquiry_enTRCompanyName")]
        public String EnTrCompanyName { get; set; }

        [SolrField("enquiry_enTRJobTitle")]
        public String EnTrJobTitle { get; set; }

        [SolrField("enquiry_enTRTelephone1")]
        public String EnTrTelephone1 { get; set; }

        [SolrField("enquiry_enTRTelephone2")]
        public String EnTrTelephone2 { get; set; }

        [SolrField("enquiry_enTRTelephone3")]
        public String EnTrTelephone3 { get; set; }

        [SolrField("enquiry_enTRSkype")]
        public String EnTrSkype { get; set; }

        [SolrField("enquiry_enTRTimeZone")]
        public Int32? EnTrTimeZone { get; set; }

        /// <summary>
        /// Solr field names are case-sensitive. This one is spelled "EnTr" with a capital E, unlike
        /// the lowercase "enTR" of its neighbours, and must stay that way to match the index.
        /// </summary>
        [SolrField("enquiry_EnTrCountryName")]
        public String EnTrCountryName { get; set; }

        [SolrField("enquiry_enTRFaxNo")]
        public String EnTrFaxNo { get; set; }

        [SolrField("enquiry_enTREmailAddress")]
        public String EnTrEmailAddress { get; set; }

        [SolrField("enquiry_enTRAddress1")]
        public String EnTrAddress1 { get; set; }

        [SolrField("enquiry_enTRAddress2")]
        public String EnTrAddress2 { get; set; }

        [SolrField("enquiry_enTRAddress3")]
        public String EnTrAddress3 { get; set; }

        [SolrField("enquiry_enTRAddress4")]
        public String EnTrAddress4 { get; set; }

        [SolrField("enquiry_enTRAddress5")]
        public String EnTrAddress5 { get; set; }

        [SolrField("enquiry_enTRPostCode")]
        public String EnTrPostCode { get; set; }

        [SolrField("enquiry_enTRClientDescription")]
        public String EnTrClientDescription { get; set; }

        [SolrField("enquiry_enTRSalutation")]
        public String EnTrSalutation { get; set; }

        [SolrField("enquiry_enTRTASAccountOwner")]
        public String EnTrTasAccountOwner { get; set; }

        [SolrField("enquiry_enTRNotes")]
        public String EnTrNotes { get; set; }

        [SolrField("enquiry_enTRGroupName")]
        public String EnTrGroupName { get; set; }



        /// <summary>
        /// A List maps to a multi-valued field. Each entry is one value, and an absent field can
        /// leave the property null rather than an empty list.
        /// </summary>
        [SolrField("enquiry_enEDSourceDescription")]
        public List<String> EnEdSourceDescription { get; set; }

        [SolrField("enquiry_enEDSourceCode")]
        public Int32? EnEdSourceCode { get; set; }

        [SolrField("enquiry_enEDSoDescription")]
        public String EnEdSoDescription { get; set; }

        [SolrField("enquiry_enEDLanguageCode")]
        public Int32? EnEdLanguageCode { get; set; }

        [SolrField("enquiry_enEDWhiteLabelCode")]
        public Int32? EnEdWhiteLabelCode { get; set; }

        /// <summary>
        /// The multi-valued assigned-user field sits beside a single-string assigned user and an
        /// integer assigned-user code. The three are separate index fields, and nothing in this
        /// class keeps them in step.
        /// </summary>
        [SolrField("enquiry_enEDUserAssigned")]
        public List<String> EnEdUserAssigned { get; set; }

        [SolrField("enquiry_enEDAssignedUser")]
        public String EnEdAssignedUser { get; set; }

        [SolrField("enquiry_enEDUserAssignedCode")]
        public Int32? EnEdUserAssignedCode { get; set; }

        /// <summary>
        /// Dates are typed as DateTime?, but the matching times of day are plain strings. Combining
        /// them into one moment is left to whatever code reads both.
        /// </summary>
        [SolrField("enquiry_enEDDateAdded")]
        public DateTime? EnEdDateAdded { get; set; }

        [SolrField("enquiry_enEDTimeAdded")]
        public String EnEdTimeAdded { get; set; }

        [SolrField("enquiry_enEDTimeNextAction")]
        public String EnEdTimeNextAction { get; set; }

        [SolrField("enquiry_enEDDateLastActioned")]
        public DateTime? EnEdDateLastActioned { get; set; }

        [SolrField("enquiry_enEDTimeLastActioned")]
        public String EnEdTimeLastActioned { get; set; }

        [SolrField("enquiry_enEDDateNextAction")]
        public DateTime? EnEdDateNextAction { get; set; }

        [SolrField("enquiry_enEDSpecificApartment")]
        public String EnEdSpecificApartment { get; set; }

        [SolrField("enquiry_enEDCountryCode")]
        public Int32? EnEdCountryCode { get; set; }

        [SolrField("enquiry_enEDCountryName")]
        public String EnEdCountryName { get; set; }

        [SolrField("enquiry_enEDCityCode")]
        public Int32? EnEdCityCode { get; set; }

        [SolrField("enquiry_enEDMaxDistance")]
        public String EnEdMaxDistance { get; set; }

        [SolrField("enquiry_enEDDesiredLocation")]
        public String EnEdDesiredLocation { get; set; }

        [SolrField("enquiry_enEDDesiredLocationInfo")]
        public String EnEdDesiredLocationInfo { get; set; }

        [SolrField("enquiry_enEDOrderRef")]
        public String EnEdOrderRef { get; set; }

        [SolrField("enquiry_enEDSpecialInterest")]
        public String EnEdSpecialInterest { get; set; }

        [SolrField("enquiry_enEDTripType")]
        public String EnEdTripType { get; set; }

        [SolrField("enquiry_enEDApartmentTypeCode")]
        public Int32? EnEdApartmentTypeCode { get; set; }

        [SolrField("enquiry_enEDBudgetCategoryCode")]
        public Int32? EnEdBudgetCategoryCode { get; set; }

        /// <summary>
        /// Arrival, departure and night count are stored independently. Nothing here derives
        /// EnEdNights from the two dates, so they can disagree if written separately.
        /// </summary>
        [SolrField("enquiry_enEDDateOfArrival")]
        public DateTime? EnEdDateOfArrival { get; set; }

        [SolrField("enquiry_enEDTimeOfArrival")]
        public String EnEdTimeOfArrival { get; set; }

        [SolrField("enquiry_enEDDepartureDate")]
        public DateTime? EnEdDepartureDate { get; set; }

        [SolrField("enquiry_enEDNights")]
        public Int32? EnEdNights { get; set; }

        /// <summary>
        /// The first guest slot (ED1) has a primary-contact integer and ED2 does not. Otherwise the
        /// two slots share title, names, email, relationship and age.
        /// </summary>
        [SolrField("enquiry_enED1PrimaryContact")]
        public Int32? EnEd1PrimaryContact { get; set; }

        [SolrField("enquiry_enED1Title")]
        public String EnEd1Title { get; set; }

        [SolrField("enquiry_enED1FirstName")]
        public String EnEd1FirstName { get; set; }

        [SolrField("enquiry_enED1LastName")]
        public String EnEd1LastName { get; set; }

        [SolrField("enquiry_enED1Age")]
        public Int32? EnEd1Age { get; set; }

        [SolrField("enquiry_enED1EmailAddress")]
        public String EnEd1EmailAddress { get; set; }

        [SolrField("enquiry_enED1Relationship")]
        public String EnEd1Relationship { get; set; }

        [SolrField("enquiry_enED2Title")]
        public String EnEd2Title { get; set; }

        [SolrField("enquiry_enED2FirstName")]
        public String EnEd2FirstName { get; set; }

        [SolrField("enquiry_enED2LastName")]
        public String EnEd2LastName { get; set; }

        [SolrField("enquiry_enED2EmailAddress")]
        public String EnEd2EmailAddress { get; set; }

        [SolrField("enquiry_enED2Relationship")]
        public String EnEd2Relationship { get; set; }

        [SolrField("enquiry_enED2Age")]
        public Int32? EnEd2Age { get; set; }

        /// <summary>
        /// Passenger, adult and child counts are strings, while the bedroom counts further down are
        /// Int32?. Arithmetic on these needs parsing first, and non-numeric text is possible.
        /// </summary>
        [SolrField("enquiry_enEDTotalPassengers")]
        public String EnEdTotalPassengers { get; set; }

        [SolrField("enquiry_enEDLeadPassengerName")]
        public String EnEdLeadPassengerName { get; set; }

        [SolrField("enquiry_enEDPreferredContact")]
        public String EnEdPreferredContact { get; set; }

        [SolrField("enquiry_enEDComments")]
        public String EnEdComments { get; set; }

        [SolrField("enquiry_enEDNoAdultPassengers")]
        public String EnEdNoAdultPassengers { get; set; }

        [SolrField("enquiry_enEDNoChildren")]
        public String EnEdNoChildren { get; set; }

        /// <summary>
        /// Children's ages are one string, not a list, so any per-child split depends on the format
        /// written by the indexing side.
        /// </summary>
        [SolrField("enquiry_enEDChildrensAges")]
        public String EnEdChildrensAges { get; set; }

        /// <summary>
        /// Bedroom and extra-bed counts are nullable ints, so null means "not given" rather than
        /// zero.
        /// </summary>
        [SolrField("enquiry_enEDDoubleBedroom")]
        public Int32? EnEdDoubleBedroom { get; set; }

        [SolrField("enquiry_enEDTwinBedroom")]
        public Int32? EnEdTwinBedroom { get; set; }

        [SolrField("enquiry_enEDSingleBedroom")]
        public Int32? EnEdSingleBedroom { get; set; }

        [SolrField("enquiry_enEDExtraBeds")]
        public Int32? EnEdExtraBeds { get; set; }

        [SolrField("enquiry_enEDCityName")]
        public String EnEdCityName { get; set; }

        [SolrField("enquiry_enEDLastUpdateDateTime")]
        public String EnEdLastUpdateDateTime { get; set; }

        /// <summary>
        /// This is the only plain, non-nullable Boolean. A document without this field leaves it
        /// false, so false cannot be told apart from absent. The property name also adds "Ed",
        /// which the field name lacks.
        /// </summary>
        [SolrField("enquiry_enSourceReadOnly")]
        public Boolean EnEdSourceReadOnly { get; set; }

        /// <summary>
        /// The SLA met and miss markers are four independent strings. Nothing in the class enforces
        /// that met and miss exclude each other.
        /// </summary>
        [SolrField("enquiry_enEDCheckAvailabilitySlaMet")]
        public String EnEdCheckAvailabilitySlaMet { get; set; }

        [SolrField("enquiry_enEDCheckAvailabilitySlaMiss")]
        public String EnEdCheckAvailabilitySlaMiss { get; set; }

        [SolrField("enquiry_enEDGenerateProposalSlaMiss")]
        public String EnEdGenerateProposalSlaMiss { get; set; }

        [SolrField("enquiry_enEDGenerateProposalSlaMet")]
        public String EnEdGenerateProposalSlaMet { get; set; }

        /// <summary>
        /// The property name includes "Ed" but the field name does not. The field string is the one
        /// queries must use.
        /// </summary>
        [SolrField("enquiry_enManualStatus")]
        public String EnEdManualStatus { get; set; }

        [SolrField("enquiry_enGroupName")]
        public String EnEdGroupName { get; set; }

        /// <summary>
        /// Despite the "Description" in its name, this holds a list of nullable ints, one per field
        /// value.
        /// </summary>
        [SolrField("enquiry_clClientGroupDescription")]
        public List<Int32?> ClClientGroupDescription { get; set; }

        [SolrField("enquiry_enAcknowledgementSent")]
        public String EnEdAcknowledgementSent { get; set; }

        [SolrField("enquiry_enEDCorrectedCity")]
        public String EnEdCorrectedCity { get; set; }

        /// <summary>
        /// UTC added, next-action and last-action values are strings, stored separately from the
        /// DateTime? date fields above. Each field keeps its own representation.
        /// </summary>
        [SolrField("enquiry_enEDUTCDateAdded")]
        public String EnEdUtcDateAdded { get; set; }

        [SolrField("enquiry_enEDUTCNextActioned")]
        public String EnEdUtcNextActioned { get; set; }

        [SolrField("enquiry_enEDUTCLastActioned")]
        public String EnEdUtcLastActioned { get; set; }

        [SolrField("enquiry_enDuplicates")]
        public String EnDuplicates { get; set; }

        /// <summary>
        /// Budget currency, amount and GBP amount are all strings. Any sum, comparison or
        /// conversion requires parsing the amount text first.
        /// </summary>
        [SolrField("enquiry_enEDBudgetCurrency")]
        public String EnEdBudgetCurrency { get; set; }

        [SolrField("enquiry_enEDBudgetAmount")]
        public String EnEdBudgetAmount { get; set; }

        [SolrField("enquiry_enEDBudgetInGBP")]
        public String EnEdBudgetInGbp { get; set; }

        [SolrField("enquiry_enLastTrackingCode")]
        public String EnLastTrackingCode { get; set; }

        [SolrField("enquiry_enECHomeAddress")]
        public String EnEcHomeAddress { get; set; }

        [SolrField("enquiry_enECCountryCode")]
        public Int32? EnEcCountryCode { get; set; }

        [SolrField("enquiry_enECFiveStarRef")]
        public String EnEcFiveStarRef { get; set; }

        /// <summary>
        /// Close date and close date-time are both DateTime? and are separate fields, alongside a
        /// string UTC close date further down.
        /// </summary>
        [SolrField("enquiry_enECCloseDate")]
        public DateTime? EnEcCloseDate { get; set; }

        [SolrField("enquiry_enECCloseDateTime")]
        public DateTime? EnEcCloseDateTime { get; set; }

        [SolrField("enquiry_enECDateAddedDateTime")]
        public DateTime? EnEcDateAddedDateTime { get; set; }
        /// <summary>
        /// The dead-reason code is an int, and its readable name is the separate EnEcDeadReasonName
        /// field near the end.
        /// </summary>
        [SolrField("enquiry_enECDeadReasonCode")]
        public Int32? EnEcDeadReasonCode { get; set; }
        [SolrField("enquiry_enECDeadReasonOther")]
        public String EnEcDeadReasonOther { get; set; }
        [SolrField("enquiry_enECReOpen")]
        public String EnEcReOpen { get; set; }
        [SolrField("enquiry_enECCityCode")]
        public Int32? EnEcCityCode { get; set; }
        [SolrField("enquiry_enECPoCode")]
        public String EnEcPoCode { get; set; }
        [SolrField("enquiry_enECTelephone1")]
        public String EnEcTelephone1 { get; set; }
        [SolrField("enquiry_enECTelephone2")]
        public String EnEcTelephone2 { get; set; }
        [SolrField("enquiry_enECIDNumber")]
        public String EnEcIdNumber { get; set; }
        [SolrField("enquiry_enECIDType")]
        public String EnEcIdType { get; set; }
        [SolrField("enquiry_enECLowestOfferedRate")]
        public String EnEcLowestOfferedRate { get; set; }
        [SolrField("enquiry_enECHighestOfferedRate")]
        public String EnEcHighestOfferedRate { get; set; }
        /// <summary>
        /// The offered currency is an integer code, and its name is held in EnEcOfferedCurrencyName
        /// at the end of the class. The offered rates just above are strings.
        /// </summary>
        [SolrField("enquiry_enECOfferedCurrency")]
        public Int32? EnEcOfferedCurrency { get; set; }
        [SolrField("enquiry_enECIDImage")]
        public String EnEcIdImage { get; set; }
        [SolrField("enquiry_enECEmergencyContact")]
        public String EnEcEmergencyContact { get; set; }
        [SolrField("enquiry_enECBookingForm")]
        public String EnEcBookingForm { get; set; }
        [SolrField("enquiry_enECBookingNotes")]
        public String EnEcBookingNotes { get; set; }
        [SolrField("enquiry_enECFlightNo")]
        public String EnEcFlightNo { get; set; }
        [SolrField("enquiry_enECFlightDate")]
        public String EnEcFlightDate { get; set; }
        [SolrField("enquiry_enECTransferRequired")]
        public String EnEcTransferRequired { get; set; }
        [SolrField("enquiry_enECTransferBookingInfo")]
        public String EnEcTransferBookingInfo { get; set; }
        [SolrField("enquiry_enECIDImage2")]
        public String EnEcIdImage2 { get; set; }
        [SolrField("enquiry_enECArrivingFrom")]
        public String EnEcArrivingFrom { get; set; }
        [SolrField("enquiry_enECCloseDateUTC")]
        public String EnEcCloseDateUtc { get; set; }
        [SolrField("enquiry_enChecked")]
        public String EnChecked { get; set; }
        /// <summary>
        /// The field string is matched literally, so its spelling here must stay in step with the
        /// index even though the property name is spelled differently.
        /// </summary>
        [SolrField("enquiry_clComapanyName")]
        public List<String> ClCompanyName { get; set; }
        [SolrField("enquiry_clClientGroup")]
        public Int32? ClClientGroup { get; set; }
        [SolrField("enquiry_clEmailAddress")]
        public String ClEmailAddress { get; set; }
        /// <summary>
        /// This user code is a string, unlike the integer EnEdUserAssignedCode, so the two cannot
        /// be joined on value without conversion.
        /// </summary>
        [SolrField("enquiry_usCode")]
        public String UserCode { get; set; }
        [SolrField("enquiry_usFirstName")]
        public String UsFirstName { get; set; }
        [SolrField("enquiry_usLastName")]
        public String UsLastName { get; set; }
        /// <summary>
        /// A nullable Boolean, unlike EnEdSourceReadOnly, so an absent field leaves null instead of
        /// false.
        /// </summary>
        [SolrField("enquiry_enEDIsAutomatedEnquiry")]
        public Boolean? EnEdIsAutomatedEnquiry { get; set; }

        /// <summary>
        /// The related property names, private notes and turn-down reasons are multi-valued fields.
        /// Each list element is one indexed value.
        /// </summary>
        [SolrField("enquiry_relatedPropertyNames")]
        public List<String> RelatedPropertyNames { get; set; }

        [SolrField("enquiry_relatedPropertyPrivateNotes")]
        public List<String> RelatedPropertyPrivateNotes { get; set; }

        [SolrField("enquiry_turnDownReasons")]
        public List<String> TurnDownReasons { get; set; }

        /// <summary>
        /// These properties start with a lowercase letter. C# names are case-sensitive, so code
        /// using them must keep that exact casing.
        /// </summary>
        [SolrField("enquiry_enEDState")]
        public String enEDState { get; set; }

        [SolrField("enquiry_enEDRMC")]
        public String enEDRMC { get; set; }

        /// <summary>
        /// The field carries "TR" and is multi-valued, while enEdEmployeeId below is a single
        /// string in a separate field. The two are not kept in step here.
        /// </summary>
        [SolrField("enquiry_enTREmployeeID")]
        public List<String> enEmployeeID { get; set; }

        /// <summary>
        /// These enSf-prefixed budget and address values are all plain strings.
        /// </summary>
        [SolrField("enquiry_enSfBudgetAmount")]
        public String enSfBudgetAmount { get; set; }

        [SolrField("enquiry_enSfAssigneeOfficeAddress")]
        public String enSfAssigneeOfficeAddress { get; set; }

        [SolrField("enquiry_enSfInvoiceAddress")]
        public String enSfInvoiceAddress { get; set; }

        [SolrField("enquiry_enSfInvoiceEmail")]
        public String enSfInvoiceEmail { get; set; }

        [SolrField("enquiry_enEdEmployeeId")]
        public String enEdEmployeeId { get; set; }

        [SolrField("enquiry_enSfOfficeAddress")]
        public String enSfOfficeAddress { get; set; }


        /// <summary>
        /// The user's full name is its own field, separate from UsFirstName and UsLastName. It is
        /// not built from them by this class.
        /// </summary>
        [SolrField("enquiry_usFullName")]
        public String UserFullName { get; set; }

        [SolrField("enquiry_enEDBudgetCategoryName")]
        public String EnEdBudgetCategoryName { get; set; }

        /// <summary>
        /// The setter is internal, so code in other assemblies can read this name but cannot assign
        /// it.
        /// </summary>
        [SolrField("enquiry_enEcDeadReasonName")]
        public String EnEcDeadReasonName { get; internal set; }

        [SolrField("enquiry_clClientGroupName")]
        public String ClClientGroupName { get; set; }

        [SolrField("enquiry_enEDApartmentTypeDescription")]
        public String EnEdApartmentTypeDescription { get; set; }

        /// <summary>
        /// Also has an internal setter. It is the readable name beside the integer EnCdCountryCode.
        /// </summary>
        [SolrField("enquiry_enCDCountryName")]
        public String EnCdCountryName { get; internal set; }

        /// <summary>
        /// The readable name that goes with the integer EnEcOfferedCurrency code.
        /// </summary>
        [SolrField("enquiry_enECOfferedCurrencyName")]
        public String EnEcOfferedCurrencyName { get; set; }
    }
}
