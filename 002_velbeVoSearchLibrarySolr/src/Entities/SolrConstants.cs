/*
 * Gives a compile-time C# name to each enquiry key string, so code refers to a key through a
 * constant rather than a raw literal. Most values share one prefix followed by a tag, and the
 * constants are roughly grouped by that tag: plain en and us keys, then the EnCd, EnTr, EnEd and
 * EnEc sets, the Cl set, three related-item keys, and a region of mostly lower-case-named extras.
 * The string value is what identifies a key. Constant names and values don't follow one pattern,
 * so look a key up here instead of composing it.
 */
namespace velbeVo.SearchLibrary.Solr.Entities
{
    /// <summary>
    /// The class is not static, but it holds only constants, so members are read as
    /// SolrConstants.Name and no instance is needed. Because const values are copied into each
    /// assembly that uses them at compile time, changing a value here has no effect on other
    /// assemblies until they are rebuilt.
    /// </summary>
    public class SolrConstants
    {
        /// <summary>
        /// Keys in this run carry only the en or us tag, with no sub-set tag. The user's full name
        /// has its own key next to the separate first-name and last-name keys, making three
        /// independent keys.
        /// </summary>
        public const string EnCode = "enquiry_enCode";
        public const string EnUserFullName = "enquiry_usFullName";
        public const string UserCode = "enquiry_usCode";
        public const string UsFirstName = "enquiry_usFirstName";
        public const string UsLastName = "enquiry_usLastName";
        /// <summary>
        /// Named and tagged like the EnEd set, yet declared in this run.
        /// </summary>
        public const string EnEdIsAutomatedEnquiry = "enquiry_enEDIsAutomatedEnquiry";
        /// <summary>
        /// EnProgress and EnProgressWord are two distinct keys, and nothing here links their
        /// values.
        /// </summary>
        public const string EnProgress = "enquiry_enProgress";
        public const string EnProgressWord = "enquiry_enProgressWord";
        public const string EnChecked = "enquiry_enChecked";
        public const string EnUserAdded = "enquiry_enUserAdded";
        /// <summary>
        /// The value drops the "LastEmail" part of the constant's name, so it can't be rebuilt from
        /// the name.
        /// </summary>
        public const string EnLastEmailTemplateChosen = "enquiry_enTemplateChosen";
        public const string EnLastEmailSentTo = "enqiuiry_enLastEmailSentTo";
        public const string EnLastEmailCcTo = "enquiry_enLastEmailCcTo";
        public const string EnLastEmailSubject = "enquiry_enLastEmailSubject";
        /// <summary>
        /// EnPrimaryContactName and EnPrimarySalutation have look-alikes in the EnCd set,
        /// EnCdPrimaryContactName and EnCdSalutation, whose values differ, so they are separate
        /// keys.
        /// </summary>
        public const string EnPrimaryContactName = "enquiry_enPrimaryContactName";
        public const string EnPrimarySalutation = "enquiry_enPrimarySalutation";


        /// <summary>
        /// The EnCd set holds 32 keys whose values use an upper-case "enCD" tag, although the
        /// constant names use "Cd". This value ends in "PrimaryContact" with no "Name", the same
        /// ending as EnTrPrimaryContact.
        /// </summary>
        public const string EnCdPrimaryContactName = "enquiry_enCDPrimaryContact";
        public const string EnCdClientCode = "enquiry_enCDClientCode";
        public const string EnCdClientName = "enquiry_enCDClientName";
        /// <summary>
        /// EnCdClientGroup and EnCdClientGroupName are separate keys, and only the first has an
        /// EnTr counterpart.
        /// </summary>
        public const string EnCdClientGroup = "enquiry_enCDClientGroup";
        public const string EnCdClientGroupName = "enquiry_enCDClientGroupName";
        public const string EnCdTitle = "enquiry_enCDTitle";
        public const string EnCdFirstName = "enquiry_enCDFirstName";
        /// <summary>
        /// The value keeps the "MiddleNameYear" ending, while the EnTr counterpart, EnTrMiddleName,
        /// ends in "MiddleName".
        /// </summary>
        public const string EnCdMiddleNameYear = "enquiry_enCDMiddleNameYear";
        public const string EnCdLastName = "enquiry_enCDLastName";
        public const string EnCdCompanyName = "enquiry_enCDCompanyName";
        public const string EnCdJobTitle = "enquiry_enCDJobTitle";
        public const string EnCdTelephone1 = "enquiry_enCDTelephone1";
        public const string EnCdTelephone2 = "enquiry_enCDTelephone2";
        public const string EnCdTelephone3 = "enquiry_enCDTelephone3";
        public const string EnCdSkype = "enquiry_enCDSkype";
        public const string EnCdTimeZone = "enquiry_enCDTimeZone";
        /// <summary>
        /// EnCdCountryCode has no EnTr counterpart; only the country name key exists in both sets.
        /// </summary>
        public const string EnCdCountryCode = "enquiry_enCDCountryCode";
        public const string EnCdCountryName = "enquiry_enCDCountryName";
        public const string EnCdFaxNo = "enquiry_enCDFaxNo";
        public const string EnCdEmailAddress = "enquiry_enCDEmailAddress";
        /// <summary>
        /// In both the EnCd and EnTr sets, an address is stored as five separate keys, Address1 to
        /// Address5.
        /// </summary>
        public const string EnCdAddress1 = "enquiry_enCDAddress1";
        public const string EnCdAddress2 = "enquiry_enCDAddress2";
        public const string EnCdAddress3 = "enquiry_enCDAddress3";
        public const string EnCdAddress4 = "enquiry_enCDAddress4";
        public const string EnCdAddress5 = "enquiry_enCDAddress5";
        public const string EnCdPostCode = "enquiry_enCDPostCode";
        public const string EnCdClientDescription = "enquiry_enCDClientDescription";
        public const string EnCdSalutation = "enquiry_enCDSalutation";
        public const string EnCdTasAccountOwner = "enquiry_enCDTasAccountOwner";
        /// <summary>
        /// EnCdGroupContact has no EnTr counterpart.
        /// </summary>
        public const string EnCdGroupContact = "enquiry_enCDGroupContact";
        public const string EnCdNotes = "enquiry_enCDNotes";
        /// <summary>
        /// There are three GroupName keys, one each under EnCd, EnTr and EnEd, and each has a
        /// different value.
        /// </summary>
        public const string EnCdGroupName = "enquiry_enCDGroupName";

        /// <summary>
        /// The EnTr set has 29 keys and matches the EnCd set name for name, except that it has no
        /// CountryCode, ClientGroupName or GroupContact key.
        /// </summary>
        public const string EnTrPrimaryContact = "enquiry_enTRPrimaryContact";
        public const string EnTrClientCode = "enquiry_enTRClientCode";
        public const string EnTrClientName = "enquiry_enTRClientName";
        public const string EnTrClientGroup = "enquiry_enTRClientGroup";
        public const string EnTrTitle = "enquiry_enTRTitle";
        public const string EnTrFirstName = "enquiry_enTRFirstName";
        public const string EnTrMiddleName = "enquiry_enTRMiddleName";
        public const string EnTrLastName = "enquiry_enTRLastName";
        public const string EnTrCompanyName = "enquiry_enTRCompanyName";
        public const string EnTrJobTitle = "enquiry_enTRJobTitle";
        public const string EnTrTelephone1 = "enquiry_enTRTelephone1";
        public const string EnTrTelephone2 = "enquiry_enTRTelephone2";
        public const string EnTrTelephone3 = "enquiry_enTRTelephone3";
        public const string EnTrSkype = "enquiry_enTRSkype";
        public const string EnTrTimeZone = "enquiry_enTRTimeZone";
        public const string EnTrCountryName = "enquiry_EnTrCountryName";
        public const string EnTrFaxNo = "enquiry_enTRFaxNo";
        public const string EnTrEmailAddress = "enquiry_enTREmailAddress";
        public const string EnTrAddress1 = "enquiry_enTRAddress1";
        public const string EnTrAddress2 = "enquiry_enTRAddress2";
        public const string EnTrAddress3 = "enquiry_enTRAddress3";
        public const string EnTrAddress4 = "enquiry_enTRAddress4";
        public const string EnTrAddress5 = "enquiry_enTRAddress5";
        public const string EnTrPostCode = "enquiry_enTRPostCode";
        public const string EnTrClientDescription = "enquiry_enTRClientDescription";
        public const string EnTrSalutation = "enquiry_enTRSalutation";
        /// <summary>
        /// Swapping CD for TR in an EnCd value does not always give the EnTr value. For example,
        /// "enquiry_enCDTasAccountOwner" becomes "enquiry_enTRTasAccountOwner", while this
        /// constant's value is "enquiry_enTRTASAccountOwner".
        /// </summary>
        public const string EnTrTasAccountOwner = "enquiry_enTRTASAccountOwner";

        public const string EnTrNotes = "enquiry_enTRNotes";
        public const string EnTrGroupName = "enquiry_enTRGroupName";

        /// <summary>
        /// The EnEd set is the largest run, and most of its values use the "enED" tag.
        /// EnEdSourceReadOnly, EnEdManualStatus, EnEdGroupName and EnEdAcknowledgementSent use a
        /// plain "en" instead.
        /// </summary>
        public const string EnEdSourceCode = "enquiry_enEDSourceCode";
        /// <summary>
        /// EnEdSoDescription and EnEdSourceDescription are two distinct keys.
        /// </summary>
        public const string EnEdSoDescription = "enquiry_enEDSoDescription";
        public const string EnEdSourceDescription = "enquiry_enEDSourceDescription";
        public const string EnEdLanguageCode = "enquiry_enEDLanguageCode";
        public const string EnEdWhiteLabelCode = "enquiry_enEDWhiteLabelCode";
        /// <summary>
        /// EnEdUserAssigned, EnEdAssignedUser and EnEdUserAssignedCode are three separate keys, so
        /// choosing the wrong one addresses a different key.
        /// </summary>
        public const string EnEdUserAssigned = "enquiry_enEDUserAssigned";
        public const string EnEdAssignedUser = "enquiry_enEDAssignedUser";
        public const string EnEdUserAssignedCode = "enquiry_enEDUserAssignedCode";
        /// <summary>
        /// Added, last-actioned and next-action each have a Date key and a Time key here. Each also
        /// has a separate Utc key later in this set, whose value is written with an upper-case
        /// "UTC".
        /// </summary>
        public const string EnEdDateAdded = "enquiry_enEDDateAdded";
        public const string EnEdTimeAdded = "enquiry_enEDTimeAdded";
        public const string EnEdTimeNextAction = "enquiry_enEDTimeNextAction";
        public const string EnEdDateLastActioned = "enquiry_enEDDateLastActioned";
        public const string EnEdTimeLastActioned = "enquiry_enEDTimeLastActioned";
        public const string EnEdDateNextAction = "enquiry_enEDDateNextAction";
        public const string EnEdSpecificApartment = "enquiry_enEDSpecificApartment";
        public const string EnEdCountryCode = "enquiry_enEDCountryCode";
        public const string EnEdCountryName = "enquiry_enEDCountryName";
        /// <summary>
        /// A city has several keys: this code key, EnEdCityName, EnEdCorrectedCity, and
        /// EnEcCityCode in the EnEc set.
        /// </summary>
        public const string EnEdCityCode = "enquiry_enEDCityCode";
        public const string EnEdMaxDistance = "enquiry_enEDMaxDistance";
        public const string EnEdDesiredLocation = "enquiry_enEDDesiredLocation";
        public const string EnEdDesiredLocationInfo = "enquiry_enEDDesiredLocationInfo";
        public const string EnEdOrderRef = "enquiry_enEDOrderRef";
        public const string EnEdSpecialInterest = "enquiry_enEDSpecialInterest";
        public const string EnEdTripType = "enquiry_enEDTripType";
        public const string EnEdApartmentTypeCode = "enquiry_enEDApartmentTypeCode";
        /// <summary>
        /// Budget data is spread over several keys: the category code and name here,
        /// EnEdBudgetCurrency, EnEdBudgetAmount and EnEdBudgetInGbp later in this set, and
        /// enSfBudgetAmount in the region at the end.
        /// </summary>
        public const string EnEdBudgetCategoryCode = "enquiry_enEDBudgetCategoryCode";
        public const string EnEdBudgetCategoryName = "enquiry_enEDBudgetCategoryName";
        /// <summary>
        /// Declared in the EnEd run, apart from EnEcDeadReasonCode and EnEcDeadReasonOther in the
        /// EnEc set. Its value's tag is written "enEc" rather than "enEC".
        /// </summary>
        public const string EnEcDeadReasonName = "enquiry_enEcDeadReasonName";
        /// <summary>
        /// Arrival has both a date key and a time key, while departure has only a date key.
        /// EnEdNights is its own key and isn't computed from them here.
        /// </summary>
        public const string EnEdDateOfArrival = "enquiry_enEDDateOfArrival";
        public const string EnEdTimeOfArrival = "enquiry_enEDTimeOfArrival";
        public const string EnEdDepartureDate = "enquiry_enEDDepartureDate";
        public const string EnEdNights = "enquiry_enEDNights";
        /// <summary>
        /// The two numbered sets, EnEd1 and EnEd2, have seven and six keys. Only set 1 has a
        /// PrimaryContact key.
        /// </summary>
        public const string EnEd1PrimaryContact = "enquiry_enED1PrimaryContact";
        public const string EnEd1Title = "enquiry_enED1Title";
        public const string EnEd1FirstName = "enquiry_enED1FirstName";
        public const string EnEd1LastName = "enquiry_enED1LastName";
        public const string EnEd1Age = "enquiry_enED1Age";
        public const string EnEd1EmailAddress = "enquiry_enED1EmailAddress";
        public const string EnEd1Relationship = "enquiry_enED1Relationship";
        public const string EnEd2Title = "enquiry_enED2Title";
        public const string EnEd2FirstName = "enquiry_enED2FirstName";
        public const string EnEd2LastName = "enquiry_enED2LastName";
        public const string EnEd2Age = "enquiry_enED2Age";
        public const string EnEd2EmailAddress = "enquiry_enED2EmailAddress";
        public const string EnEd2Relationship = "enquiry_enED2Relationship";
        /// <summary>
        /// EnEdTotalPassengers, EnEdNoAdultPassengers and EnEdNoChildren are separate keys, and
        /// nothing here ties the total to the other two.
        /// </summary>
        public const string EnEdTotalPassengers = "enquiry_enEDTotalPassengers";
        public const string EnEdLeadPassengerName = "enquiry_enEDLeadPassengerName";
        public const string EnEdPreferredContact = "enquiry_enEDPreferredContact";
        public const string EnEdComments = "enquiry_enEDComments";
        public const string EnEdNoAdultPassengers = "enquiry_enEDNoAdultPassengers";
        public const string EnEdNoChildren = "enquiry_enEDNoChildren";
        public const string EnEdChildrensAges = "enquiry_enEDChildrensAges";
        /// <summary>
        /// The double, twin and single bedroom keys and the extra beds key are four independent
        /// keys.
        /// </summary>
        public const string EnEdDoubleBedroom = "enquiry_enEDDoubleBedroom";
        public const string EnEdTwinBedroom = "enquiry_enEDTwinBedroom";
        public const string EnEdSingleBedroom = "enquiry_enEDSingleBedroom";
        public const string EnEdExtraBeds = "enquiry_enEDExtraBeds";
        public const string EnEdCityName = "enquiry_enEDCityName";
        public const string EnEdLastUpdateDateTime = "enquiry_enEDLastUpdateDateTime";
        public const string EnEdSourceReadOnly = "enquiry_enSourceReadOnly";
        /// <summary>
        /// CheckAvailability and GenerateProposal each get a separate Met key and Miss key, four
        /// keys in all. Nothing here makes a Met key and its Miss key exclusive.
        /// </summary>
        public const string EnEdCheckAvailabilitySlaMet = "enquiry_enEDCheckAvailabilitySlaMet";
        public const string EnEdCheckAvailabilitySlaMiss = "enquiry_enEDCheckAvailabilitySlaMiss";
        public const string EnEdGenerateProposalSlaMiss = "enquiry_enEDGenerateProposalSlaMiss";
        public const string EnEdGenerateProposalSlaMet = "enquiry_enEDGenerateProposalSlaMet";
        public const string EnEdManualStatus = "enquiry_enManualStatus";
        public const string EnEdGroupName = "enquiry_enGroupName";
        public const string EnEdAcknowledgementSent = "enquiry_enAcknowledgementSent";
        public const string EnEdCorrectedCity = "enquiry_enEDCorrectedCity";
        public const string EnEdUtcDateAdded = "enquiry_enEDUTCDateAdded";
        public const string EnEdUtcNextActioned = "enquiry_enEDUTCNextActioned";
        public const string EnEdUtcLastActioned = "enquiry_enEDUTCLastActioned";
        public const string EnDuplicates = "enquiry_enDuplicates";
        public const string EnEdBudgetCurrency = "enquiry_enEDBudgetCurrency";
        public const string EnEdBudgetAmount = "enquiry_enEDBudgetAmount";
        public const string EnEdBudgetInGbp = "enquiry_enEDBudgetInGBP";
        public const string EnLastTrackingCode = "enquiry_enLastTrackingCode";

        /// <summary>
        /// The EnEc set holds 29 keys with the "enEC" tag. EnEcOfferedCurrencyName, which belongs
        /// with it by name, is declared in the region at the end.
        /// </summary>
        public const string EnEcHomeAddress = "enquiry_enECHomeAddress";
        public const string EnEcCountryCode = "enquiry_enECCountryCode";
        public const string EnEcFiveStarRef = "enquiry_enECFiveStarRef";
        /// <summary>
        /// Close date has three keys: EnEcCloseDate, EnEcCloseDateTime and EnEcCloseDateUtc, the
        /// last declared at the end of this set.
        /// </summary>
        public const string EnEcCloseDate = "enquiry_enECCloseDate";
        public const string EnEcCloseDateTime = "enquiry_enECCloseDateTime";
        public const string EnEcDateAddedDateTime = "enquiry_enECDateAddedDateTime";
        public const string EnEcDeadReasonCode = "enquiry_enECDeadReasonCode";
        public const string EnEcDeadReasonOther = "enquiry_enECDeadReasonOther";
        public const string EnEcReOpen = "enquiry_enECReOpen";
        public const string EnEcCityCode = "enquiry_enECCityCode";
        public const string EnEcPoCode = "enquiry_enECPoCode";
        public const string EnEcTelephone1 = "enquiry_enECTelephone1";
        public const string EnEcTelephone2 = "enquiry_enECTelephone2";
        public const string EnEcIdNumber = "enquiry_enECIDNumber";
        public const string EnEcIdType = "enquiry_enECIDType";
        /// <summary>
        /// The lowest and highest offered rates are separate keys, next to a single
        /// EnEcOfferedCurrency key.
        /// </summary>
        public const string EnEcLowestOfferedRate = "enquiry_enECLowestOfferedRate";
        public const string EnEcHighestOfferedRate = "enquiry_enECHighestOfferedRate";
        public const string EnEcOfferedCurrency = "enquiry_enECOfferedCurrency";
        /// <summary>
        /// There are two ID image keys, EnEcIdImage and EnEcIdImage2, besides EnEcIdNumber and
        /// EnEcIdType.
        /// </summary>
        public const string EnEcIdImage = "enquiry_enECIDImage";
        public const string EnEcEmergencyContact = "enquiry_enECEmergencyContact";
        public const string EnEcBookingForm = "enquiry_enECBookingForm";
        public const string EnEcBookingNotes = "enquiry_enECBookingNotes";
        public const string EnEcFlightNo = "enquiry_enECFlightNo";
        public const string EnEcFlightDate = "enquiry_enECFlightDate";
        public const string EnEcTransferRequired = "enquiry_enECTransferRequired";
        public const string EnEcTransferBookingInfo = "enquiry_enECTransferBookingInfo";
        public const string EnEcIdImage2 = "enquiry_enECIDImage2";
        public const string EnEcArrivingFrom = "enquiry_enECArrivingFrom";
        public const string EnEcCloseDateUtc = "enquiry_enECCloseDateUTC";

        /// <summary>
        /// The Cl set has five keys with the "cl" tag. ClClientGroup and ClClientGroupName parallel
        /// EnCdClientGroup and EnCdClientGroupName but are different keys.
        /// </summary>
        public const string ClCompanyName = "enquiry_clComapanyName";
        public const string ClClientGroup = "enquiry_clClientGroup";
        public const string ClClientGroupName = "enquiry_clClientGroupName";
        public const string ClClientGroupDescription = "enquiry_clClientGroupDescription";
        public const string ClEmailAddress = "enquiry_clEmailAddress";

        /// <summary>
        /// These three keys carry no en or cl tag after the prefix.
        /// </summary>
        public const string RelatedPropertyNames = "enquiry_relatedPropertyNames";
        public const string RelatedPropertyPrivateNotes = "enquiry_relatedPropertyPrivateNotes";
        public const string TurnDownReasons = "enquiry_turnDownReasons";


        #region customFields 
        /// <summary>
        /// Constants in this region start with a lower-case letter, unlike the rest of the class.
        /// The exceptions are EnEdApartmentTypeDescription and EnEcOfferedCurrencyName, which pair
        /// with EnEdApartmentTypeCode and EnEcOfferedCurrency.
        /// </summary>
        public const string enEDState = "enquiry_enEDState";
        public const string enEDRMC = "enquiry_enEDRMC";
        /// <summary>
        /// enEmployeeID's value carries the "enTR" tag and enEdEmployeeId's carries "enEd", so
        /// despite their similar names they are two keys.
        /// </summary>
        public const string enEmployeeID = "enquiry_enTREmployeeID";
        public const string enEdEmployeeId = "enquiry_enEdEmployeeId";
        /// <summary>
        /// The five enSf keys share the "enSf" tag, which nothing else in this class uses.
        /// </summary>
        public const string enSfBudgetAmount = "enquiry_enSfBudgetAmount";
        public const string enSfAssigneeOfficeAddress = "enquiry_enSfAssigneeOfficeAddress";
        public const string enSfInvoiceAddress = "enquiry_enSfInvoiceAddress";
        public const string enSfInvoiceEmail = "enquiry_enSfInvoiceEmail";
        public const string enSfOfficeAddress = "enquiry_enSfOfficeAddress";

        public const string EnEdApartmentTypeDescription = "enquiry_enEDApartmentTypeDescription";
        public const string EnEcOfferedCurrencyName = "enquiry_enECOfferedCurrencyName";
        #endregion
    }
}
