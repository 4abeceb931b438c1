using velbeVo.Dal;
using velbeVo.Dal.Models;
using velbeVo.Dal.Services;
using velbeVo.WindowsService.Services;
using System;
using System.Configuration;
using System.Linq;

namespace velbeVo.ContinuousService.Common.Entities
{
    public class EnquiryTags
    {
        /// <summary>
        /// Fills ##Name## placeholders in an email template from one enquiry, and looks up display
        /// names for coded fields. A null, empty or whitespace template comes back unchanged, and
        /// no data context is opened for it. Any exception is logged and null is returned, so
        /// callers must handle a null result as well as a string. The passed enquiry can be changed
        /// (see the passenger count below).
        /// </summary>
        public static string ReplaceEnquiryTags(string template, Enquiry enquiry)
        {
            try
            {
                velbeVo.Common.LoggingManager.Info("Entered into Replace Enquiry Tags Method");

                if (!string.IsNullOrWhiteSpace(template))
                {
                    // The time zone lookups and guest counts share this context. It is disposed
                    // only after every replacement is done.
                    using (var _dataContext = new velbeVoLazyDisabledEntities())
                    {
                        // time zone
                        string traveller_TimeZoneDetails = _dataContext.UserTimeZones
                                  .Where(y => y.tzCode == enquiry.enTRTimeZone)
                                  .FirstOrDefault()?.tzDescription;

                        // time zone
                        string client_TimeZoneDetails = _dataContext.UserTimeZones
                                  .Where(y => y.tzCode == enquiry.enCDTimeZone)
                                  .FirstOrDefault()?.tzDescription;

                        // converted values
                        string convertFiveStar_Flight_Date = velbeVo.Common.Utilities.ConvertToDateTimeString(enquiry.enECFlightDate);
                        string convertClosureCity = CityService.GetCityName(enquiry.enECCityCode);
                        string convertClosureReason = DeadReasonService.GetDeadReasonName(enquiry.enECDeadReasonCode);
                        string convertClosureDate = velbeVo.Common.Utilities.ConvertToDateTimeString(enquiry.enECCloseDate);
                        string convertClosureCountry = CountryService.GetCountryName(enquiry.enECCountryCode);
                        string convertCorrectedCity = CityService.GetCityName(enquiry.enEDCorrectedCityCode);
                        string convertDepartureDate = velbeVo.Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDepartureDate);
                        string convertArrivalDate = velbeVo.Common.Utilities.ConvertDisplayableDateTime(enquiry.enEDDateOfArrival);
                        string convertBudget = BudgetCategoryService.GetBudgetCategoryName(enquiry.enEDBudgetCategoryCode);
                        string convertApartmentType = ApartmentTypeService.GetApartmentType(enquiry.enEDApartmentTypeCode);
                        string convertCity = CityService.GetCityName(enquiry.enEDCityCode);
                        string convertCountry = CountryService.GetCountryName(enquiry.enEDCountryCode);
                        string convertNextAction = velbeVo.Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateNextAction);
                        string convertLastActioned = velbeVo.Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateLastActioned);
                        string dateAdded = velbeVo.Common.Utilities.ConvertToDateTimeString(enquiry.enEDDateAdded);
                        string convertSource = SourceService.GetSourceName(enquiry.enEDSourceCode);
                        string convertTraveller_Country = CountryService.GetCountryName(enquiry.enTRCountryCode);
                        string convertTraveller_ClientGroup = ClientGroupService.GetClientGroupName(enquiry.enTRClientGroup);
                        string convertClient_Country = CountryService.GetCountryName(enquiry.enCDCountryCode);
                        string convertClient_ClientGroup = ClientGroupService.GetClientGroupName(enquiry.enCDClientGroup);
                        string convertOfferedCurrency = BudgetCategoryService.GetCurrencyName(enquiry.enECOfferedCurrency);

                        // When no total is stored, one is derived and written back onto the
                        // caller's enquiry object. Each stored row for this enquiry with a named
                        // first guest counts once, each with a named second guest counts once, and
                        // each other guest with a first or last name counts once. Example: guest 1
                        // named, guest 2 blank, and three other guests of which two are named
                        // gives "3".
                        if (enquiry.enEDTotalPassengers == null)
                        {
                            int noOfGuests = _dataContext.Enquiries.Where(x => x.enCode == enquiry.enCode && (x.enED1FirstName != null || x.enED1LastName != null)).ToList().Count;
                            noOfGuests = noOfGuests + _dataContext.Enquiries.Where(x => x.enCode == enquiry.enCode && (x.enED2FirstName != null || x.enED2LastName != null)).ToList().Count;
                            noOfGuests = noOfGuests + _dataContext.OtherGuests.Where(x => x.enCode == enquiry.enCode && (x.enEDOtherFirstName != null || x.enEDOtherLastName != null)).ToList().Count;
                            enquiry.enEDTotalPassengers = noOfGuests.ToString();
                        }

                        // This counts every other-guest row, named or not, unlike the derived
                        // total above. Zero renders ##NoOfGuests## as empty.
                        int guestCount = _dataContext.OtherGuests.Where(x => x.enCode == enquiry.enCode).ToList().Count;

                        // If the velbeVoUrl setting is missing, the indexer returns null, ToString
                        // throws, and the whole method returns null.
                        string enquiryReferenceLink = "<a href=" + ConfigurationManager.AppSettings["velbeVoUrl"].ToString() + "/#/Details-Tab/" + enquiry.enCode.ToString() + " >" + enquiry.enCode.ToString() + "</a>";

                        // String.Replace treats a null replacement as empty, so a null field
                        // removes its tag. Replacements run in order over the growing text, so a
                        // value that holds a later tag is substituted too. For example, notes
                        // containing "##EmployeeId##" get the employee id. Tags with a shared
                        // start, such as ##EnquiryRef## and ##EnquiryRefLink##, do not clash
                        // because the closing ## is part of each match.
                        template = template.Replace("##EnquiryRef##", enquiry.enCode.ToString());
                        template = template.Replace("##EnquiryRefLink##", enquiryReferenceLink);
                        template = template.Replace("##EnquiryStatus##", enquiry.enProgress);
                        template = template.Replace("##ClientName##", enquiry.enCDClientName);
                        template = template.Replace("##DuplicateWarning##", enquiry.enDuplicateWarning);
                        template = template.Replace("##CompanyName##", enquiry.enCDCompanyName);
                        template = template.Replace("##ClientGroup##", convertClient_ClientGroup);
                        // Nullable values render as empty when missing, and otherwise as their
                        // default ToString text.
                        template = template.Replace("##PrimaryContactAsClient##", (!enquiry.enCDPrimaryContact.HasValue) ? "" : enquiry.enCDPrimaryContact.ToString());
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
                        template = template.Replace("##ClientTimeZone##", client_TimeZoneDetails);
                        template = template.Replace("##ClientCountry##", convertClient_Country);
                        template = template.Replace("##ClientFaxNumber##", enquiry.enCDFaxNo);
                        template = template.Replace("##ClientTASAccountOwner##", enquiry.enCDTASAccountOwner);
                        template = template.Replace("##ClientGroupContact##", enquiry.enCDGroupContact);
                        template = template.Replace("##ClientGroupName##", enquiry.enCDGroupName);
                        template = template.Replace("##ClientNotes##", enquiry.enCDNotes);
                        template = template.Replace("##TravellerClientName##", enquiry.enTRClientName);
                        template = template.Replace("##TravellerCompanyName##", enquiry.enTRCompanyName);
                        template = template.Replace("##TravellerGroup##", convertTraveller_ClientGroup);
                        template = template.Replace("##PrimaryContactAsTraveller##", (!enquiry.enTRPrimaryContact.HasValue) ? "" : enquiry.enTRPrimaryContact.ToString());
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
                        template = template.Replace("##TravellerTimeZone##", traveller_TimeZoneDetails);
                        template = template.Replace("##TravellerCountry##", convertTraveller_Country);
                        template = template.Replace("##TravellerFaxNumber##", enquiry.enTRFaxNo);
                        template = template.Replace("##TravellerTASAccountOwner##", enquiry.enTRTASAccountOwner);
                        template = template.Replace("##TravellerNotes##", enquiry.enTRNotes);
                        template = template.Replace("##TravellerGroupName##", enquiry.enTRGroupName);
                        template = template.Replace("##EnquirySource##", convertSource);
                        template = template.Replace("##PrimaryContactName##", enquiry.enPrimaryContactName);
                        template = template.Replace("##NoOfGuests##", (guestCount == 0) ? "" : guestCount.ToString());
                        template = template.Replace("##AssignedUser##", enquiry.enEDUserAssigned);
                        template = template.Replace("##PreferredContact##", enquiry.enEDPreferredContact);
                        template = template.Replace("##OrderReference##", enquiry.enEDOrderRef);
                        template = template.Replace("##SpecialInterest##", enquiry.enEDSpecialInterest);
                        // Date tags append the stored UTC text in brackets when it is present.
                        // Local "A" with UTC "B" renders "A (B)", and a blank UTC text leaves just
                        // "A".
                        template = template.Replace("##EnquiryAddedDate##", dateAdded + (string.IsNullOrWhiteSpace(enquiry.enEDUTCDateAdded) ? "" : " (" + enquiry.enEDUTCDateAdded + ")"));
                        template = template.Replace("##LastActioned##", convertLastActioned + (string.IsNullOrWhiteSpace(enquiry.enEDUTCLastActioned) ? "" : " (" + enquiry.enEDUTCLastActioned + ")"));
                        template = template.Replace("##NextAction##", convertNextAction + (string.IsNullOrWhiteSpace(enquiry.enEDUTCNextActioned) ? "" : " (" + enquiry.enEDUTCNextActioned + ")"));
                        template = template.Replace("##TripType##", enquiry.enEDTripType);
                        template = template.Replace("##EnquiryApartmentType##", convertApartmentType);
                        // Templates must use this exact tag text, spelling included, for it to
                        // match.
                        template = template.Replace("##BudgetCategeory##", convertBudget);
                        template = template.Replace("##SpecificApartment##", enquiry.enEDSpecificApartment);
                        template = template.Replace("##EnquiryCountry##", convertCountry);
                        template = template.Replace("##EnquiryCity##", convertCity);
                        template = template.Replace("##EnquiryCorrectedCity##", convertCorrectedCity);
                        template = template.Replace("##EnquiryClosedDate##", convertClosureDate + (string.IsNullOrWhiteSpace(enquiry.enECCloseDateUTC) ? "" : " (" + enquiry.enECCloseDateUTC + ")"));
                        template = template.Replace("##ArrivalDate##", convertArrivalDate);
                        template = template.Replace("##DepartureDate##", convertDepartureDate);
                        template = template.Replace("##MaximumDistance##", enquiry.enEDMaxDistance);
                        template = template.Replace("##DesiredLocationInfo##", enquiry.enEDDesiredLocationInfo);
                        template = template.Replace("##ManualStatus##", enquiry.enManualStatus);
                        // This is always the fixed text "Book Now", whatever the enquiry holds.
                        template = template.Replace("##ManualStatusForBooking##", "Book Now");
                        template = template.Replace("##Nights##", (!enquiry.enEDNights.HasValue) ? "" : enquiry.enEDNights.ToString());
                        template = template.Replace("##PrimaryContactAsGuest##", (!enquiry.enED1PrimaryContact.HasValue) ? "" : enquiry.enED1PrimaryContact.ToString());
                        template = template.Replace("##Guest1Title##", enquiry.enED1Title);
                        template = template.Replace("##Guest1FirstName##", enquiry.enED1FirstName);
                        template = template.Replace("##Guest1LastName##", enquiry.enED1LastName);
                        template = template.Replace("##Guest1Age##", (enquiry.enED1Age.HasValue?(enquiry.enED1Age.ToString()):""));
                        template = template.Replace("##Guest1RelationShip##", enquiry.enED1Relationship);
                        template = template.Replace("##Guest2Title##", enquiry.enED2Title);
                        template = template.Replace("##Guest2FirstName##", enquiry.enED2FirstName);
                        template = template.Replace("##Guest2LastName##", enquiry.enED2LastName);
                        template = template.Replace("##Guest2Age##", (enquiry.enED2Age.HasValue ? (enquiry.enED2Age.ToString()) : ""));
                        template = template.Replace("##Guest2RelationShip##", enquiry.enED2Relationship);
                        // This holds either the stored total or the count derived above.
                        template = template.Replace("##TotalPassengers##", enquiry.enEDTotalPassengers);
                        template = template.Replace("##ParkingRequired##", (!enquiry.enEDParkingRequired.HasValue) ? "" : enquiry.enEDParkingRequired.ToString());
                        template = template.Replace("##PetsRequired##", (!enquiry.enEDPetsRequired.HasValue) ? "" : enquiry.enEDPetsRequired.ToString());
                        template = template.Replace("##PetsType##", enquiry.enEDPetsType);
                        template = template.Replace("##ChildrenAges##", enquiry.enEDChildrensAges);
                        template = template.Replace("##DoubleBedroom##", (!enquiry.enEDDoubleBedroom.HasValue) ? "" : enquiry.enEDDoubleBedroom.ToString());
                        template = template.Replace("##TwinBedroom##", (!enquiry.enEDTwinBedroom.HasValue) ? "" : enquiry.enEDTwinBedroom.ToString());
                        template = template.Replace("##SingleBedroom##", (!enquiry.enEDSingleBedroom.HasValue) ? "" : enquiry.enEDSingleBedroom.ToString());
                        template = template.Replace("##ExtraBeds##", (!enquiry.enEDExtraBeds.HasValue) ? "" : enquiry.enEDExtraBeds.ToString());
                        template = template.Replace("##SpecialRequestNotes##", enquiry.enEDComments);
                        template = template.Replace("##AdultPassengersCount##", enquiry.enEDNoAdultPassengers);
                        template = template.Replace("##ChildrenCount##", enquiry.enEDNoChildren);
                        template = template.Replace("##Guest1Email##", enquiry.enED1EmailAddress);
                        template = template.Replace("##TimeOfArrival##", enquiry.enEDTimeOfArrival);
                        template = template.Replace("##Guest2Email##", enquiry.enED2EmailAddress);
                        template = template.Replace("##EnquiryGroupName##", enquiry.enGroupName);
                        // The host comes from AppSettings.StreTrakUrl, not from the velbeVoUrl
                        // setting used for ##EnquiryRefLink##, so the two links can point at
                        // different hosts.
                        template = template.Replace("##VelbevoUrl##", AppSettings.StreTrakUrl + "/#/Details-Tab/" + enquiry.enCode.ToString());
                        template = template.Replace("##ClosureHomeAddress##", enquiry.enECHomeAddress);
                        template = template.Replace("##ClosureCountry##", convertClosureCountry);
                        template = template.Replace("##ClosureCity##", convertClosureCity);
                        template = template.Replace("##ClosurePostCode##", enquiry.enECPoCode);
                        // This reads the same field as ##FiveStarRef## below, so both tags render
                        // identical text.
                        template = template.Replace("##FivestarReference##", enquiry.enECFiveStarRef);
                        template = template.Replace("##ClosureReason##", convertClosureReason);
                        template = template.Replace("##EnquiryReOpen##", (!enquiry.enECReOpen.HasValue) ? "" : enquiry.enECReOpen.ToString());
                        template = template.Replace("##ClosureTelephone##", enquiry.enECTelephone1);
                        template = template.Replace("##ECIDNumber##", enquiry.enECIDNumber);
                        template = template.Replace("##ECLowestOfferedRate##", enquiry.enECLowestOfferedRate);
                        template = template.Replace("##ECHighestOfferedRate##", enquiry.enECHighestOfferedRate);
                        template = template.Replace("##ECOfferedCurrency##", convertOfferedCurrency);
                        template = template.Replace("##EmergencyContact##", enquiry.enECEmergencyContact);
                        template = template.Replace("##ECIDType##", enquiry.enECIDType);
                        template = template.Replace("##FlightNumber##", enquiry.enECFlightNo);
                        template = template.Replace("##FlightDate##", convertFiveStar_Flight_Date);
                        template = template.Replace("##ArrivalFrom##", enquiry.enECArrivingFrom);
                        template = template.Replace("##TransferRequired##", (!enquiry.enECTransferRequired.HasValue) ? "" : enquiry.enECTransferRequired.ToString());
                        template = template.Replace("##TransferBookingInfo##", enquiry.enECTransferBookingInfo);
                        // The parts are joined with single spaces even when some are missing. No
                        // title gives " Ann Lee", with a leading space.
                        template = template.Replace("##LeadPassengerName##", enquiry.enTRTitle + " " + enquiry.enTRFirstName + " " + enquiry.enTRLastName);
                        template = template.Replace("##BookingNotes##", enquiry.enECBookingNotes);
                        template = template.Replace("##Salutation##", enquiry.enPrimarySalutation);
                        template = template.Replace("##EnquiryTimeAdded##", enquiry.enEDTimeAdded);
                        template = template.Replace("##NextActionTime##", enquiry.enEDTimeNextAction);
                        template = template.Replace("##LastActionTime##", enquiry.enEDTimeLastActioned);
                        template = template.Replace("##AcknowledgementSent##", (!enquiry.enAcknowledgementSent.HasValue) ? "" : enquiry.enAcknowledgementSent.ToString());
                        template = template.Replace("##FiveStarRef##", enquiry.enECFiveStarRef);
                        template = template.Replace("##LineManagersEmailAddress##", enquiry.enLineManagersEmailAddress);
                        template = template.Replace("##GlCompanyCode##", enquiry.enGlCompanyCode);
                        template = template.Replace("##GlLocationCode##", enquiry.enGlLocationCode);
                        template = template.Replace("##GlCostCentre##", enquiry.enGlCostCentre);
                        template = template.Replace("##EmployeeOrContractorId##", enquiry.enEmployeeOrContractorId);
                        template = template.Replace("##SvpName##", enquiry.enSvpName);
                        template = template.Replace("##TravelTrackingCode##", enquiry.enTravelTrackingCode);
                        template = template.Replace("##Gender##", enquiry.enGender);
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
                        template = template.Replace("##AirportStationDepartureDate##", enquiry.enAirportStationDepartureDate);
                        template = template.Replace("##AirportStationReturnDate##", enquiry.enAirportStationReturnDate);
                        template = template.Replace("##VirtualPaymentRequiredApartment##", enquiry.enVirtualPaymentRequiredApartment);
                        template = template.Replace("##RoomRequirement##", enquiry.enRoomRequirement);
                        template = template.Replace("##SpecialRemarks##", enquiry.enEDSpecialRemarks);
                        template = template.Replace("##EmployeeId##", enquiry.enEmployeeID);
                    }
                }
                // Whitespace-only templates also reach this line and are returned untouched.
                return template;
            }
            catch (Exception e)
            {
                // A failure in any lookup or replacement loses the entire template, and the caller
                // receives null below.
                velbeVo.Common.LoggingManager.Error("Error occurred while replacing enquiry tags: " + e);
            }
            return null;
        }
    }
}
