using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Text.RegularExpressions;
using System.Net.Mail;
using Newtonsoft.Json;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;

namespace velbeVo.Entities
{
    /// <summary>
    /// Builds enquiry views from the data layer: a JSON snapshot of a single enquiry with lookup
    /// names and split dates added, and template text with its ##Tag## placeholders filled from an
    /// EnquiryTags object.
    /// </summary>
    public class EnquiryDetails
    {
        /// <summary>
        /// Returns the serialized EnquiryTags for one enquiry, or null on any failure. "Not found"
        /// and "error" both reach the caller as null, because every exception is swallowed by the
        /// catch below.
        /// </summary>
        public static string GetAllEnquiryDetails(int? enCode)
        {
            try
            {
                Common.LoggingManager.Info("Get all enquiry details of id: " + enCode);
                using (velbeVoEntities dataLyr = new Dal.velbeVoLazyDisabledEntities())
                {

                    // Projects straight into EnquiryTags, so only these columns are read. A new
                    // field must be copied here as well as filled in ReplaceEnquiryTags, or its
                    // tag renders empty. If no row matches, enquiry is null, the first dereference
                    // below throws, and the method returns null through the catch.
                    var enquiry = dataLyr.Enquiries.Where(x => x.enCode == enCode)
                          .Select(x => new EnquiryTags()
                          {
                              enCode = x.enCode,
                              enCDPrimaryContact = x.enCDPrimaryContact,
                              enCDClientCode = x.enCDClientCode,
                              enCDClientGroup = x.enCDClientGroup,
                              enCDClientName = x.enCDClientName,
                              enCDTitle = x.enCDTitle,
                              enCDFirstName = x.enCDFirstName,
                              enCDMiddleName = x.enCDMiddleName,
                              enCDLastName = x.enCDLastName,
                              enCDCompanyName = x.enCDCompanyName,
                              enCDJobTitle = x.enCDJobTitle,
                              enCDTelephone1 = x.enCDTelephone1,
                              enCDSkype = x.enCDSkype,
                              enCDTimeZone = x.enCDTimeZone,
                              enCDFaxNo = x.enCDFaxNo,
                              enCDCountryCode = x.enCDCountryCode,
                              enCDEmailAddress = x.enCDEmailAddress,
                              enCDAddress1 = x.enCDAddress1,
                              enCDAddress2 = x.enCDAddress2,
                              enCDAddress3 = x.enCDAddress3,
                              enCDAddress4 = x.enCDAddress4,
                              enCDAddress5 = x.enCDAddress5,
                              enCDPostCode = x.enCDPostCode,
                              enCDClientDescription = x.enCDClientDescription,
                              enCDSalutation = x.enCDSalutation,
                              enCDTASAccountOwner = x.enCDTASAccountOwner,
                              enCDGroupContact = x.enCDGroupContact,
                              enCDNotes = x.enCDNotes,
                              enCDGroupName = x.enCDGroupName,
                              enTRClientName = x.enTRClientName,
                              enTRCompanyName = x.enTRCompanyName,
                              enTRClientGroup = x.enTRClientGroup,
                              enTRPrimaryContact = x.enTRPrimaryContact,
                              enTRTitle = x.enTRTitle,
                              enTRFirstName = x.enTRFirstName,
                              enTRMiddleName = x.enTRMiddleName,
                              enTRLastName = x.enTRLastName,
                              enTRJobTitle = x.enTRJobTitle,
                              enTRAddress1 = x.enTRAddress1,
                              enTRAddress2 = x.enTRAddress2,
                              enTRAddress3 = x.enTRAddress3,
                              enTRAddress4 = x.enTRAddress4,
                              enTRAddress5 = x.enTRAddress5,
                              enTRPostCode = x.enTRPostCode,
                              enTREmailAddress = x.enTREmailAddress,
                              enTRSkype = x.enTRSkype,
                              enTRTelephone1 = x.enTRTelephone1,
                              enTRTimeZone = x.enTRTimeZone,
                              enTRCountryCode = x.enTRCountryCode,
                              enTRFaxNo = x.enTRFaxNo,
                              enTRTASAccountOwner = x.enTRTASAccountOwner,
                              enTRNotes = x.enTRNotes,
                              enTRGroupName = x.enTRGroupName,
                              enTRClientCode = x.enTRClientCode,
                              enProgress = x.enProgress,
                              enPrimaryContactName = x.enPrimaryContactName,
                              enPrimarySalutation = x.enPrimarySalutation,
                              enDuplicateCheckKey = x.enDuplicateCheckKey,
                              enDuplicateWarning = x.enDuplicateWarning,
                              enEDSourceCode = x.enEDSourceCode,
                              enEDUserAssigned = x.enEDUserAssigned,
                              enEDDateAdded = x.enEDDateAdded,
                              enEDTimeAdded = x.enEDTimeAdded,
                              enEDTimeNextAction = x.enEDTimeNextAction,
                              enEDDateLastActioned = x.enEDDateLastActioned,
                              enEDTimeLastActioned = x.enEDTimeLastActioned,
                              enEDDateOfArrival = x.enEDDateOfArrival,
                              enEDDepartureDate = x.enEDDepartureDate,
                              enEDDateNextAction = x.enEDDateNextAction,
                              enEDSpecificApartment = x.enEDSpecificApartment,
                              enEDCountryCode = x.enEDCountryCode,
                              enEDCityCode = x.enEDCityCode,
                              enEDMaxDistance = x.enEDMaxDistance,
                              enEDDesiredLocation = x.enEDDesiredLocation,
                              enEDDesiredLocationInfo = x.enEDDesiredLocationInfo,
                              enEDOrderRef = x.enEDOrderRef,
                              enEDSpecialInterest = x.enEDSpecialInterest,
                              enEDTripType = x.enEDTripType,
                              enEDApartmentTypeCode = x.enEDApartmentTypeCode,
                              enEDBudgetCategoryCode = x.enEDBudgetCategoryCode,
                              enEDTimeOfArrival = x.enEDTimeOfArrival,
                              enEDNights = x.enEDNights,
                              enED1PrimaryContact = x.enED1PrimaryContact,
                              enED1Title = x.enED1Title,
                              enED1FirstName = x.enED1FirstName,
                              enED1LastName = x.enED1LastName,
                              enED1Age = x.enED1Age,
                              enED1EmailAddress = x.enED1EmailAddress,
                              enED1Relationship = x.enED1Relationship,
                              enED2Title = x.enED2Title,
                              enED2FirstName = x.enED2FirstName,
                              enED2LastName = x.enED2LastName,
                              enED2Age = x.enED2Age,
                              enED2EmailAddress = x.enED2EmailAddress,
                              enED2Relationship = x.enED2Relationship,
                              enEDTotalPassengers = x.enEDTotalPassengers,
                              enEDLeadPassengerName = x.enEDLeadPassengerName,
                              enEDPreferredContact = x.enEDPreferredContact,
                              enEDComments = x.enEDComments,
                              enEDNoAdultPassengers = x.enEDNoAdultPassengers,
                              enEDNoChildren = x.enEDNoChildren,
                              enEDChildrensAges = x.enEDChildrensAges,
                              enEDDoubleBedroom = x.enEDDoubleBedroom,
                              enEDTwinBedroom = x.enEDTwinBedroom,
                              enEDSingleBedroom = x.enEDSingleBedroom,
                              enEDExtraBeds = x.enEDExtraBeds,
                              enEDCityName = x.enEDCityName,
                              enEDCorrectedCityCode = x.enEDCorrectedCityCode,
                              enEDUTCDateAdded = x.enEDUTCDateAdded,
                              enEDUTCLastActioned = x.enEDUTCLastActioned,
                              enEDUTCNextActioned = x.enEDUTCNextActioned,
                              enECHomeAddress = x.enECHomeAddress,
                              enECCountryCode = x.enECCountryCode,
                              enECFiveStarRef = x.enECFiveStarRef,
                              enECCloseDate = x.enECCloseDate,
                              enECCloseDateUTC = x.enECCloseDateUTC,
                              enECDeadReasonCode = x.enECDeadReasonCode,
                              enECReOpen = x.enECReOpen,
                              enECCityCode = x.enECCityCode,
                              enECPoCode = x.enECPoCode,
                              enECTelephone1 = x.enECTelephone1,
                              enECTelephone2 = x.enECTelephone2,
                              enECIDNumber = x.enECIDNumber,
                              enECIDType = x.enECIDType,
                              enECLowestOfferedRate = x.enECLowestOfferedRate,
                              enECHighestOfferedRate = x.enECHighestOfferedRate,
                              enECOfferedCurrency = x.enECOfferedCurrency,
                              enECEmergencyContact = x.enECEmergencyContact,
                              enECBookingNotes = x.enECBookingNotes,
                              enECFlightNo = x.enECFlightNo,
                              enECFlightDate = x.enECFlightDate,
                              enECArrivingFrom = x.enECArrivingFrom,
                              enECTransferRequired = x.enECTransferRequired,
                              enECTransferBookingInfo = x.enECTransferBookingInfo,
                              enManualStatus = x.enManualStatus,
                              enGroupName = x.enGroupName,
                              enAcknowledgementSent = x.enAcknowledgementSent,
                              enEDPetsRequired = x.enEDPetsRequired,
                              enEDParkingRequired = x.enEDParkingRequired,
                              enEDPetsType = x.enEDPetsType,
                              enEDBudgetAmount = x.enEDBudgetAmount,
                              enEDBudgetCurrency = x.enEDBudgetCurrency,
                              termsAndConditionsIn = x.termsAndConditionsIn,
                              gdprIn = x.gdprIn,
                              enSfAssigneeOfficeAddress = x.enSfAssigneeOfficeAddress,
                              enSfBudgetAmount = x.enSfBudgetAmount,
                              enSfInvoiceAddress = x.enSfInvoiceAddress,
                              enSfInvoiceEmail = x.enSfInvoiceEmail,
                              enSfOfficeAddress = x.enSfOfficeAddress,
                              enEDState = x.enEDState,
                              enLineManagersEmailAddress = x.enLineManagersEmailAddress,
                              enGlCompanyCode = x.enGlCompanyCode,
                              enGlLocationCode = x.enGlLocationCode,
                              enGlCostCentre = x.enGlCostCentre,
                              enEmployeeOrContractorId = x.enEmployeeOrContractorId,
                              enSvpName = x.enSvpName,
                              enTravelTrackingCode = x.enTravelTrackingCode,
                              enGender = x.enGender,
                              enDateOfBirth = x.enDateOfBirth,
                              enFlightComments = x.enFlightComments,
                              enCheckInBagRequired = x.enCheckInBagRequired,
                              enAmazonBadgeColour = x.enAmazonBadgeColour,
                              enDepartureAirport = x.enDepartureAirport,
                              enReturnAirport = x.enReturnAirport,
                              enNumberOfRooms = x.enNumberOfRooms,
                              enAmenities = x.enAmenities,
                              enIsUrgent = x.enIsUrgent,
                              enLineManagerAddress = x.enLineManagerAddress,
                              enAirportStationDepartureDate=x.enAirportStationDepartureDate,
                              enAirportStationReturnDate=x.enAirportStationReturnDate,
                              enVirtualPaymentRequiredApartment=x.enVirtualPaymentRequiredApartment,
                              enRoomRequirement=x.enRoomRequirement,
                              enEDSpecialRemarks=x.enEDSpecialRemarks,
                              enEmployeeID = x.enEmployeeID
                          }).FirstOrDefault();
                    // A time zone code with no UserTimeZones row gives a null description because
                    // of ?.; it does not throw.
                    enquiry.enTRTravellerTimeZone = dataLyr.UserTimeZones.Where(y => y.tzCode == enquiry.enTRTimeZone).FirstOrDefault()?.tzDescription;
                    enquiry.enCDClientTimeZone = dataLyr.UserTimeZones.Where(y => y.tzCode == enquiry.enCDTimeZone).FirstOrDefault()?.tzDescription;

                    // The *Format fields must be filled before the split-date blocks below, which
                    // parse these strings rather than the raw columns.
                    enquiry.enECFlightDateFormat = Common.Utilities.ConvertToDateTimeString(enquiry.enECFlightDate);
                    enquiry.enECCityName = CityService.GetCityName(enquiry.enECCityCode);
                    enquiry.enECDeadReason = DeadReasonService.GetDeadReasonName(enquiry.enECDeadReasonCode);
                    enquiry.enECCloseDateFormat = Common.Utilities.ConvertToDateTimeString(enquiry.enECCloseDate);
                    enquiry.enECCountryName = CountryService.GetCountryName(enquiry.enECCountryCode);
                    enquiry.enEDCorrectedCityName = CityService.GetCityName(enquiry.enEDCorrectedCityCode);
                    // Arrival and departure use ConvertDisplayableDateTime, while the other dates
                    // use ConvertToDateTimeString. The split-date blocks depend on this output
                    // being parseable by Convert.ToDateTime.
                    enquiry.enEDDepartureDateFormat = Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDepartureDate);
                    enquiry.enEDDateOfArrivalFormat = Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDateOfArrival);
                    // Convert.ToDateTime parses with the current culture, so the stored text must
                    // be in a form that culture accepts. A parse failure ends in the catch, and
                    // the whole result becomes null, not just this field.
                    if (!string.IsNullOrEmpty(enquiry.enAirportStationDepartureDate))
                    {
                        // Day, month and year are emitted as unpadded numbers, for example "3"
                        // rather than "03".
                        var dt = Convert.ToDateTime(enquiry.enAirportStationDepartureDate);
                        enquiry.AirportStationDepartureDay = dt.Day.ToString();
                        enquiry.AirportStationDepartureMonth = dt.Month.ToString();
                        enquiry.AirportStationDepartureYear = dt.Year.ToString();
                    }
                    if (!string.IsNullOrEmpty(enquiry.enAirportStationReturnDate))
                    {
                        var dt = Convert.ToDateTime(enquiry.enAirportStationReturnDate);
                        enquiry.AirportStationReturnDay = dt.Day.ToString();
                        enquiry.AirportStationReturnMonth = dt.Month.ToString();
                        enquiry.AirportStationReturnYear = dt.Year.ToString();
                    }
                    if (!string.IsNullOrEmpty(enquiry.enDateOfBirth))
                    {
                        var dt = Convert.ToDateTime(enquiry.enDateOfBirth);
                        enquiry.DateOfBirthDay = dt.Day.ToString();
                        enquiry.DateOfBirthMonth = dt.Month.ToString();
                        enquiry.DateOfBirthYear = dt.Year.ToString();
                    }
                    // Parses the formatted arrival text set above, not enEDDateOfArrival itself.
                    // Moving this block above that assignment would leave the Format field empty
                    // and skip the split.
                    if (!string.IsNullOrEmpty(enquiry.enEDDateOfArrivalFormat))
                    {
                        var dt = Convert.ToDateTime(enquiry.enEDDateOfArrivalFormat);
                        enquiry.ArrivalDateDay = dt.Day.ToString();
                        enquiry.ArrivalDateMonth = dt.Month.ToString();
                        enquiry.ArrivalDateYear = dt.Year.ToString();
                    }
                    if (!string.IsNullOrEmpty(enquiry.enEDDepartureDateFormat))
                    {
                        var dt = Convert.ToDateTime(enquiry.enEDDepartureDateFormat);
                        enquiry.DepartureDateDay = dt.Day.ToString();
                        enquiry.DepartureDateMonth = dt.Month.ToString();
                        enquiry.DepartureDateYear = dt.Year.ToString();
                    }
                    if (!string.IsNullOrEmpty(enquiry.enECFlightDateFormat))
                    {
                        var dt = Convert.ToDateTime(enquiry.enECFlightDateFormat);
                        enquiry.FlightDateDay = dt.Day.ToString();
                        enquiry.FlightDateMonth = dt.Month.ToString();
                        enquiry.FlightDateYear = dt.Year.ToString();
                    }

                    enquiry.enEDBudgetCategoryName = BudgetCategoryService.GetBudgetCategoryName(enquiry.enEDBudgetCategoryCode);
                    enquiry.enEDApartmentTypeName = ApartmentTypeService.GetApartmentType(enquiry.enEDApartmentTypeCode);
                    enquiry.enEDEnquiryCityName = CityService.GetCityName(enquiry.enEDCityCode);
                    enquiry.enEDCountryName = CountryService.GetCountryName(enquiry.enEDCountryCode);
                    enquiry.enEDDateNextActionFormat = Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateNextAction);
                    enquiry.enEDDateLastActionedFormat = Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateLastActioned);
                    enquiry.enEDDateAddedFormat = Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateAdded);
                    enquiry.enEDSourceName = SourceService.GetSourceName(enquiry.enEDSourceCode);
                    enquiry.enTRCountryName = CountryService.GetCountryName(enquiry.enTRCountryCode);
                    enquiry.enTRClientGroupName = ClientGroupService.GetClientGroupName(enquiry.enTRClientGroup);
                    enquiry.enCDCountryName = CountryService.GetCountryName(enquiry.enCDCountryCode);
                    enquiry.enCDClientGroupName = ClientGroupService.GetClientGroupName(enquiry.enCDClientGroup);
                    enquiry.currencyName = BudgetCategoryService.GetCurrencyName(enquiry.enEDBudgetCurrency);
                    enquiry.enECOfferedCurrencyName = BudgetCategoryService.GetCurrencyName(enquiry.enECOfferedCurrency);
                    // The flag has three states. Null leaves petsRequired unset, and
                    // ReplaceEnquiryTags then renders the tag as an empty string instead of "No".
                    if (enquiry.enEDPetsRequired == true)
                    {
                        enquiry.petsRequired = "Yes";
                    }
                    if (enquiry.enEDPetsRequired == false)
                    {
                        enquiry.petsRequired = "No";
                    }
                    // The same three-state mapping applies to parking: true gives "Yes", false
                    // gives "No", and null leaves it unset.
                    if (enquiry.enEDParkingRequired == true)
                    {
                        enquiry.parkingRequired = "Yes";
                    }
                    if (enquiry.enEDParkingRequired == false)
                    {
                        enquiry.parkingRequired = "No";
                    }
                    // Null counts as "Not Agreed". Only an explicit true gives "Agreed".
                    enquiry.termsAndConditionsOut = enquiry.termsAndConditionsIn == true ? "Agreed" : "Not Agreed";
                    enquiry.gdprOut = enquiry.gdprIn == true ? "Agreed" : "Not Agreed";
                    // A stored total is kept as it is. The count below runs only when the column
                    // is null, so an empty string is not recalculated.
                    if (enquiry.enEDTotalPassengers == null)
                    {
                        // Each Enquiries query counts matching rows that have a named guest in
                        // that slot. With a single row for enCode, each term is 0 or 1. Example:
                        // guest 1 named, guest 2 blank, and three OtherGuests rows with a first or
                        // last name gives "4".
                        int TotalPassengers = (dataLyr.Enquiries.Where(x => x.enCode == enCode && (x.enED1FirstName != null || x.enED1LastName != null)).ToList().Count);
                        TotalPassengers += dataLyr.Enquiries.Where(x => x.enCode == enCode && (x.enED2FirstName != null || x.enED2LastName != null)).ToList().Count;
                        // OtherGuests rows count here only if they carry a first or last name.
                        TotalPassengers += dataLyr.OtherGuests.Where(x => x.enCode == enCode && (x.enEDOtherFirstName != null || x.enEDOtherLastName != null)).ToList().Count;

                        enquiry.enEDTotalPassengers = TotalPassengers.ToString();
                    }
                    // Unlike the passenger tally, this counts every OtherGuests row for the
                    // enquiry, named or not.
                    int guestCount = dataLyr.OtherGuests.Where(x => x.enCode == enCode).ToList().Count();
                    enquiry.enEDNoOfGuests = guestCount;

                    // Serialized while the context is still open. The result is a string, so
                    // nothing returned depends on the context after disposal.
                    return JsonConvert.SerializeObject(enquiry);
                }
            }
            catch (Exception ex)
            {
                Common.LoggingManager.Error(ex);
            }
            // Reached only after an exception has been logged.
            return null;
        }

        /// <summary>
        /// Fills ##Tag## placeholders in template from enquiry. Null, empty or whitespace templates
        /// come back unchanged without touching the database. Any exception, including a null
        /// enquiry, is logged and yields null.
        /// </summary>
        public static string ReplaceEnquiryTags(string template, EnquiryTags enquiry)
        {
            try
            {
                Common.LoggingManager.Info("ReplaceEnquiryTags Method");
                if (!string.IsNullOrWhiteSpace(template))
                {
                    // The currency name is looked up from the code, not read from
                    // enquiry.currencyName. This lets the tag work for EnquiryTags objects that
                    // were not built by GetAllEnquiryDetails.
                    string budgetCurrencyName = BudgetCategoryService.GetCurrencyName(enquiry.enEDBudgetCurrency);
                    using (var context = new Dal.velbeVoLazyDisabledEntities())
                    {
                        // Only generic tags with gtStatus "L" are used. They are loaded once, and
                        // each tag is then looked up in memory.
                        List<GenericTemplatetag> genericTemplatetags = context.GenericTemplatetags.Where(x => x.gtStatus == "L").ToList();
                        // The tag names are collected from the template before any replacement.
                        // HTML inserted by a generic tag is not rescanned by this loop, but its
                        // fixed ##Tag## text is still filled by the Replace calls that follow. The
                        // pattern also matches "####".
                        foreach (string tag in Regex.Matches(template, @"##\w*##").Cast<Match>().Select(m => m.Value).ToList())
                        {
                            // If several rows share a tag name, the first in list order wins. No
                            // OrderBy is applied, so that order is whatever the query returns.
                            var Tag = genericTemplatetags.FirstOrDefault(x => x.gtTagName == tag);
                            // Unknown ##Tag## names are left in place here, so the fixed
                            // replacements below can still fill them. A generic tag with the same
                            // name as a fixed tag takes precedence, because it runs first.
                            if (Tag != null) template = template.Replace(tag, Tag.gtHtml);
                        }
                    }

                    // Each Replace is ordinal and case-sensitive and replaces every occurrence.
                    // Template tag text must match these literals exactly, including their
                    // spelling. A null value removes the tag, because string.Replace treats a null
                    // replacement as empty.
                    template = template.Replace("##EnquiryRef##", enquiry.enCode.ToString());
                    template = template.Replace("##EnquiryStatus##", enquiry.enProgress);
                    template = template.Replace("##ClientName##", enquiry.enCDClientName);
                    template = template.Replace("##DuplicateWarning##", enquiry.enDuplicateWarning);
                    template = template.Replace("##CompanyName##", enquiry.enCDCompanyName);
                    template = template.Replace("##ClientGroup##", enquiry.enCDClientGroupName);
                    // Null renders empty; otherwise the tag shows the value's own ToString text.
                    template = template.Replace("##PrimaryContactAsClient##", !enquiry.enCDPrimaryContact.HasValue ? "" : enquiry.enCDPrimaryContact.ToString());
                    template = template.Replace("##ClientTitle##", enquiry.enCDTitle);
                    template = template.Replace("##ClientFirstName##", enquiry.enCDFirstName);
                    template = template.Replace("##ClientLastName##", enquiry.enCDLastName);
                    template = template.Replace("##ClientJobTitle##", enquiry.enCDJobTitle);
                    template = template.Replace("##ClientAddress1##", enquiry.enCDAddress1);
                    template = template.Replace("##ClientAddress2##", enquiry.enCDAddress2);
                    template = template.Replace("##ClientAddress3##", enquiry.enCDAddress3);
                    template = template.Replace("##ClientAddress4##", enquiry.enCDAddress4);
                    template = template.Replace("##ClientAddress5##", enquiry.enCDAddress5);
                    template = template.Replace("##ClientPostCode##", enquiry.enCDPostCode);
                    template = template.Replace("##ClientEmailAddress##", enquiry.enCDEmailAddress);
                    template = template.Replace("##ClientSkype##", enquiry.enCDSkype);
                    template = template.Replace("##ClientTelephone##", enquiry.enCDTelephone1);
                    // This uses the time zone description resolved in GetAllEnquiryDetails, not
                    // the code. It is empty if that lookup found nothing.
                    template = template.Replace("##ClientTimeZone##", enquiry.enCDClientTimeZone);
                    template = template.Replace("##ClientCountry##", enquiry.enCDCountryName);
                    template = template.Replace("##ClientFaxNumber##", enquiry.enCDFaxNo);
                    template = template.Replace("##ClientTASAccountOwner##", enquiry.enCDTASAccountOwner);
                    template = template.Replace("##ClientGroupContact##", enquiry.enCDGroupContact);
                    template = template.Replace("##ClientGroupName##", enquiry.enCDGroupName);
                    // Null means the flag was unknown, so the tag is blanked.
                    template = template.Replace("##ParkingRequired##", enquiry.parkingRequired == null ? "" : enquiry.parkingRequired.ToString());
                    template = template.Replace("##PetsRequired##", enquiry.petsRequired == null ? "" : enquiry.petsRequired.ToString());
                    template = template.Replace("##PetsType##", enquiry.enEDPetsType);
                    template = template.Replace("##ClientNotes##", enquiry.enCDNotes);
                    template = template.Replace("##TravellerClientName##", enquiry.enTRClientName);
                    template = template.Replace("##TravellerCompanyName##", enquiry.enTRCompanyName);
                    template = template.Replace("##TravellerGroup##", enquiry.enTRClientGroupName);
                    template = template.Replace("##PrimaryContactAsTraveller##", !enquiry.enTRPrimaryContact.HasValue ? "" : enquiry.enTRPrimaryContact.ToString());
                    template = template.Replace("##TravellerTitle##", enquiry.enTRTitle);
                    template = template.Replace("##TravellerFirstName##", enquiry.enTRFirstName);
                    template = template.Replace("##TravellerLastName##", enquiry.enTRLastName);
                    template = template.Replace("##TravellerJobTitle##", enquiry.enTRJobTitle);
                    template = template.Replace("##TravellerAddress1##", enquiry.enTRAddress1);
                    template = template.Replace("##TravellerAddress2##", enquiry.enTRAddress2);
                    template = template.Replace("##TravellerAddress3##", enquiry.enTRAddress3);
                    template = template.Replace("##TravellerAddress4##", enquiry.enTRAddress4);
                    template = template.Replace("##TravellerAddress5##", enquiry.enTRAddress5);
                    template = template.Replace("##TravellerPostCode##", enquiry.enTRPostCode);
                    template = template.Replace("##TravellerEmailAddress##", enquiry.enTREmailAddress);
                    template = template.Replace("##TravellerSkype##", enquiry.enTRSkype);
                    template = template.Replace("##TravellerTelephone##", enquiry.enTRTelephone1);
                    // This is the traveller time zone description, resolved from enTRTimeZone.
                    template = template.Replace("##TravellerTimeZone##", enquiry.enTRTravellerTimeZone);
                    template = template.Replace("##TravellerCountry##", enquiry.enTRCountryName);
                    template = template.Replace("##TravellerFaxNumber##", enquiry.enTRFaxNo);
                    template = template.Replace("##TravellerTASAccountOwner##", enquiry.enTRTASAccountOwner);
                    template = template.Replace("##TravellerNotes##", enquiry.enTRNotes);
                    template = template.Replace("##TravellerGroupName##", enquiry.enTRGroupName);
                    template = template.Replace("##EnquirySource##", enquiry.enEDSourceName);
                    template = template.Replace("##PrimaryContactName##", enquiry.enPrimaryContactName);
                    // When set by GetAllEnquiryDetails, this is the count of all OtherGuests rows,
                    // not the passenger total.
                    template = template.Replace("##NoOfGuests##", !enquiry.enEDNoOfGuests.HasValue ? "" : enquiry.enEDNoOfGuests.ToString());
                    template = template.Replace("##AssignedUser##", enquiry.enEDUserAssigned);
                    template = template.Replace("##PreferredContact##", enquiry.enEDPreferredContact);
                    template = template.Replace("##OrderReference##", enquiry.enEDOrderRef);
                    template = template.Replace("##SpecialInterest##", enquiry.enEDSpecialInterest);
                    // The UTC text is appended in brackets only when it is non-blank. A formatted
                    // date "X" with UTC "Y" gives "X (Y)"; with no UTC it gives just "X".
                    template = template.Replace("##EnquiryAddedDate##", enquiry.enEDDateAddedFormat + (string.IsNullOrWhiteSpace(enquiry.enEDUTCDateAdded) ? "" : " (" + enquiry.enEDUTCDateAdded + ")"));
                    template = template.Replace("##LastActioned##", enquiry.enEDDateLastActionedFormat + (string.IsNullOrWhiteSpace(enquiry.enEDUTCLastActioned) ? "" : " (" + enquiry.enEDUTCLastActioned + ")"));
                    template = template.Replace("##NextAction##", enquiry.enEDDateNextActionFormat + (string.IsNullOrWhiteSpace(enquiry.enEDUTCNextActioned) ? "" : " (" + enquiry.enEDUTCNextActioned + ")"));
                    template = template.Replace("##TripType##", enquiry.enEDTripType);
                    template = template.Replace("##EnquiryApartmentType##", enquiry.enEDApartmentTypeName);
                    template = template.Replace("##BudgetCategeory##", enquiry.enEDBudgetCategoryName);
                    template = template.Replace("##BudgetAmount##", enquiry.enEDBudgetAmount.ToString());
                    template = template.Replace("##BudgetCurrency##", budgetCurrencyName);
                    template = template.Replace("##SpecificApartment##", enquiry.enEDSpecificApartment);
                    template = template.Replace("##EnquiryCountry##", enquiry.enEDCountryName);
                    template = template.Replace("##EnquiryCity##", enquiry.enEDEnquiryCityName);
                    template = template.Replace("##EnquiryCorrectedCity##", enquiry.enEDCorrectedCityName);
                    // The closed date follows the same "X (Y)" pattern, using enECCloseDateUTC.
                    template = template.Replace("##EnquiryClosedDate##", enquiry.enECCloseDateFormat + (string.IsNullOrWhiteSpace(enquiry.enECCloseDateUTC) ? "" : " (" + enquiry.enECCloseDateUTC + ")"));
                    // Arrival and departure tags get only the display text, with no UTC suffix.
                    template = template.Replace("##ArrivalDate##", enquiry.enEDDateOfArrivalFormat);
                    template = template.Replace("##DepartureDate##", enquiry.enEDDepartureDateFormat);
                    template = template.Replace("##MaximumDistance##", enquiry.enEDMaxDistance);
                    template = template.Replace("##DesiredLocationInfo##", enquiry.enEDDesiredLocationInfo);
                    template = template.Replace("##ManualStatus##", enquiry.enManualStatus);
                    // This tag always renders the fixed text "Book Now", whatever the enquiry
                    // holds.
                    template = template.Replace("##ManualStatusForBooking##", "Book Now");
                    template = template.Replace("##Nights##", !enquiry.enEDNights.HasValue ? "" : enquiry.enEDNights.ToString());
                    template = template.Replace("##PrimaryContactAsGuest##", !enquiry.enED1PrimaryContact.HasValue ? "" : enquiry.enED1PrimaryContact.ToString());
                    template = template.Replace("##Guest1Title##", enquiry.enED1Title);
                    template = template.Replace("##Guest1FirstName##", enquiry.enED1FirstName);
                    template = template.Replace("##Guest1LastName##", enquiry.enED1LastName);
                    template = template.Replace("##Guest1Age##", !enquiry.enED1Age.HasValue ? "" : enquiry.enED1Age.ToString());
                    template = template.Replace("##Guest1RelationShip##", enquiry.enED1Relationship);
                    template = template.Replace("##Guest2Title##", enquiry.enED2Title);
                    template = template.Replace("##Guest2FirstName##", enquiry.enED2FirstName);
                    template = template.Replace("##Guest2LastName##", enquiry.enED2LastName);
                    template = template.Replace("##Guest2Age##", !enquiry.enED2Age.HasValue ? "" : enquiry.enED2Age.ToString());
                    template = template.Replace("##Guest2RelationShip##", enquiry.enED2Relationship);
                    // Uses the stored total, or the count computed in GetAllEnquiryDetails when
                    // the stored value was null.
                    template = template.Replace("##TotalPassengers##", enquiry.enEDTotalPassengers);
                    template = template.Replace("##ChildrenAges##", enquiry.enEDChildrensAges);
                    template = template.Replace("##DoubleBedroom##", !enquiry.enEDDoubleBedroom.HasValue ? "" : enquiry.enEDDoubleBedroom.ToString());
                    template = template.Replace("##TwinBedroom##", !enquiry.enEDTwinBedroom.HasValue ? "" : enquiry.enEDTwinBedroom.ToString());
                    template = template.Replace("##SingleBedroom##", !enquiry.enEDSingleBedroom.HasValue ? "" : enquiry.enEDSingleBedroom.ToString());
                    template = template.Replace("##ExtraBeds##", !enquiry.enEDExtraBeds.HasValue ? "" : enquiry.enEDExtraBeds.ToString());
                    template = template.Replace("##SpecialRequestNotes##", enquiry.enEDComments);
                    template = template.Replace("##AdultPassengersCount##", enquiry.enEDNoAdultPassengers);
                    template = template.Replace("##ChildrenCount##", enquiry.enEDNoChildren);
                    template = template.Replace("##Guest1Email##", enquiry.enED1EmailAddress);
                    template = template.Replace("##TimeOfArrival##", enquiry.enEDTimeOfArrival);
                    template = template.Replace("##Guest2Email##", enquiry.enED2EmailAddress);
                    template = template.Replace("##EnquiryGroupName##", enquiry.enGroupName);
                    // These take the "Agreed"/"Not Agreed" text, so they are empty unless the
                    // outputs were filled beforehand.
                    template = template.Replace("##TermsandConditions##", enquiry.termsAndConditionsOut);
                    template = template.Replace("##Gdpr##", enquiry.gdprOut);
                    template = template.Replace("##ClosureHomeAddress##", enquiry.enECHomeAddress);
                    template = template.Replace("##ClosureCountry##", enquiry.enECCountryName);
                    template = template.Replace("##ClosureCity##", enquiry.enECCityName);
                    template = template.Replace("##ClosurePostCode##", enquiry.enECPoCode);
                    template = template.Replace("##FivestarReference##", enquiry.enECFiveStarRef);
                    template = template.Replace("##ClosureReason##", enquiry.enECDeadReason);
                    template = template.Replace("##EnquiryReOpen##", !enquiry.enECReOpen.HasValue ? "" : enquiry.enECReOpen.ToString());
                    template = template.Replace("##ClosureTelephone##", enquiry.enECTelephone1);
                    template = template.Replace("##ECIDNumber##", enquiry.enECIDNumber);
                    template = template.Replace("##EmergencyContact##", enquiry.enECEmergencyContact);
                    template = template.Replace("##ECIDType##", enquiry.enECIDType);
                    template = template.Replace("##ECLowestOfferedRate##", enquiry.enECLowestOfferedRate);
                    template = template.Replace("##ECHighestOfferedRate##", enquiry.enECHighestOfferedRate);
                    // The offered currency is resolved from its code here rather than taken from
                    // enECOfferedCurrencyName.
                    template = template.Replace("##ECOfferedCurrency##", BudgetCategoryService.GetCurrencyName(enquiry.enECOfferedCurrency));
                    template = template.Replace("##FlightNumber##", enquiry.enECFlightNo);
                    // Drops a literal " 00:00", so a flight date with no time part shows as the
                    // date only. Any other time is kept. A null date stays null and removes the
                    // tag.
                    template = template.Replace("##FlightDate##", enquiry.enECFlightDateFormat?.Replace(" 00:00", ""));
                    template = template.Replace("##ArrivalFrom##", enquiry.enECArrivingFrom);
                    template = template.Replace("##TransferRequired##", !enquiry.enECTransferRequired.HasValue ? "" : enquiry.enECTransferRequired.ToString());
                    template = template.Replace("##TransferBookingInfo##", enquiry.enECTransferBookingInfo);
                    // Built from the traveller's title and names, not from enEDLeadPassengerName.
                    // Null parts become empty but the spaces stay. For example, no title with
                    // first name "A" and last name "B" gives " A B".
                    template = template.Replace("##LeadPassengerName##", enquiry.enTRTitle + " " + enquiry.enTRFirstName + " " + enquiry.enTRLastName);
                    template = template.Replace("##BookingNotes##", enquiry.enECBookingNotes);
                    template = template.Replace("##Salutation##", enquiry.enPrimarySalutation);
                    template = template.Replace("##EnquiryTimeAdded##", enquiry.enEDTimeAdded);
                    template = template.Replace("##NextActionTime##", enquiry.enEDTimeNextAction);
                    template = template.Replace("##LastActionTime##", enquiry.enEDTimeLastActioned);
                    template = template.Replace("##AcknowledgementSent##", !enquiry.enAcknowledgementSent.HasValue ? "" : enquiry.enAcknowledgementSent.ToString());
                    template = template.Replace("##LineManagersEmailAddress##", enquiry.enLineManagersEmailAddress);
                    template = template.Replace("##GlCompanyCode##", enquiry.enGlCompanyCode);
                    template = template.Replace("##GlLocationCode##", enquiry.enGlLocationCode);
                    template = template.Replace("##GlCostCentre##", enquiry.enGlCostCentre);
                    template = template.Replace("##EmployeeOrContractorId##", enquiry.enEmployeeOrContractorId);
                    template = template.Replace("##SvpName##", enquiry.enSvpName);
                    template = template.Replace("##TravelTrackingCode##", enquiry.enTravelTrackingCode);
                    template = template.Replace("##Gender##", enquiry.enGender);
                    // The raw stored date-of-birth text is inserted, not the split day, month and
                    // year.
                    template = template.Replace("##DateOfBirth##", enquiry.enDateOfBirth);
                    template = template.Replace("##FlightComments##", enquiry.enFlightComments);
                    template = template.Replace("##CheckInBagRequired##", enquiry.enCheckInBagRequired);
                    template = template.Replace("##AmazonBadgeColour##", enquiry.enAmazonBadgeColour);
                    template = template.Replace("##DepartureAirport##", enquiry.enDepartureAirport);
                    template = template.Replace("##ReturnAirport##", enquiry.enReturnAirport);
                    template = template.Replace("##NumberOfRooms##", enquiry.enNumberOfRooms);
                    template = template.Replace("##Amenities##", enquiry.enAmenities);
                    template = template.Replace("##IsUrgent##", enquiry.enIsUrgent);
                    template = template.Replace("##LineManagerAddress##", enquiry.enLineManagerAddress);
                    // The airport and station dates are inserted as stored text, unparsed.
                    template = template.Replace("##AirportStationDepartureDate##", enquiry.enAirportStationDepartureDate);
                    template = template.Replace("##AirportStationReturnDate##", enquiry.enAirportStationReturnDate);
                    template = template.Replace("##VirtualPaymentRequiredApartment##", enquiry.enVirtualPaymentRequiredApartment);
                    template = template.Replace("##RoomRequirement##", enquiry.enRoomRequirement);
                    template = template.Replace("##SpecialRemarks##", enquiry.enEDSpecialRemarks);
                    template = template.Replace("##EmployeeId##", enquiry.enEmployeeID);
                }

                // Returns the filled template, or the original when it was null or whitespace.
                return template;
            }
            catch (Exception ex)
            {
                // The exception text is appended to the message, and the caller receives null.
                Common.LoggingManager.Error("Error occurred while replacing enquiry tags with exception " + ex);
            }
            return null;
        }
    }
}
