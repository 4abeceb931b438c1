/*
 * Runs the EnquiriesDashboard stored procedure with optional filter, sort and paging inputs, and
 * turns each returned row into an EnquiriesDashboard_Result for a dashboard list. The public
 * method adds a parameter only for inputs that hold a value. It checks the requested sort column
 * against the fixed list in IsSortColumnSupported, then opens a connection with the inherited
 * ConnectionString and reads the rows forward once. Each row passes through Utilities converters
 * and through name lookups in several other services, so the work grows with rows times lookups.
 * No state is kept between calls: the connection, command and reader live only inside one call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using velbeVo.Common;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    /// <summary>
    /// Has only static members, so callers never create an instance. ConnectionString is inherited
    /// from VelbeVoServiceBase, and since a static method reads it, it must be static or constant
    /// there.
    /// </summary>
    public class EnquiryService : VelbeVoServiceBase
    {
        /// <summary>
        /// Every argument is optional, and a missing value means that filter is not applied.
        /// Strings count as missing when blank; most integer codes when null or 0; dates, floats,
        /// flags, skip, pageSize and the offered currency only when null. A parameter left out here
        /// must have a default in the procedure, because SQL Server rejects a call that omits a
        /// parameter without a default.
        /// </summary>
        public static List<EnquiriesDashboard_Result> GetEnquiriesDashboardResults(string searchValue, string sortColumn, string sortColumnDir, int? skip, int? pageSize, int? enCode, string userCode, string specialInterestCode, int? countryCode, int? cityCode, int? correctedCityCode, DateTime? arrivalFromDate, DateTime? arrivalToDate, DateTime? departureFromDate, DateTime? departureToDate, DateTime? dateClosedFrom, DateTime? dateClosedTo, int? nightsFrom, int? nightsTo, int? budgetCategoryCode, float? budgetCurrencyFrom, float? budgetCurrencyTo, int? closedReasonCode, string clientName, string companyName, string leadPassengerName, int? sourceCode, bool? sourceStatus, int? clientGroup, bool? newStatus, bool? assignedStatus, bool? actionedStatus, bool? closedStatus, bool? possibleDuplicatesStatus, bool? actionRequiredStatus, DateTime? dateAddedFrom, DateTime? dateAddedTo, string manualStatus, string userBuddyCode, string propertyName, string privateNotes, string enECAvailabilityReason, string enEDRMC, string enEmployeeID, string enECLowestOfferedRate, string enECHighestOfferedRate, int? enECOfferedCurrency)
        {
            // Filled in reader order and returned to the caller; it is empty rather than null when
            // the procedure yields no rows.
            var enquiriesDashboardResults = new List<EnquiriesDashboard_Result>();

            // The nested using blocks dispose the reader, then the command, then the connection.
            // This happens even when a read, a conversion or a lookup throws, so the connection is
            // closed on every path.
            using (var conn = new SqlConnection(ConnectionString))
            {
                // Must be opened before ExecuteReader, which throws InvalidOperationException on a
                // closed connection.
                conn.Open();

                // The command text is only the procedure name. That works because CommandType is
                // set to StoredProcedure before execution; as plain text the name alone would run
                // as a batch without these parameters.
                using (var cmd = new SqlCommand("EnquiriesDashboard", conn))
                {
                    // The parameter block below begins with the free-text searchValue, which is
                    // dropped when null, empty or whitespace like most string inputs.
                    cmd.CommandType = CommandType.StoredProcedure;

                    //INPUTS
                    if (!string.IsNullOrWhiteSpace(searchValue))
                        cmd.Parameters.AddWithValue("@searchValue", searchValue);

                    // A blank sort column sends no @sortColumn, so ordering is left to the
                    // procedure. A non-blank one is never passed through unchecked.
                    if (!string.IsNullOrWhiteSpace(sortColumn))
                    {
                        // Only names on the fixed list pass through. Anything else, such as
                        // "ENCODE" (the match is case-sensitive) or "enCode desc", is replaced
                        // rather than raising an error, so a bad request quietly sorts by enCode.
                        if (IsSortColumnSupported(sortColumn))
                        {
                            cmd.Parameters.AddWithValue("@sortColumn", sortColumn);
                        }
                        else
                        {
                            // The substitute keeps the call valid for unknown names. A non-blank
                            // sortColumnDir is still sent on its own and applies to this fallback
                            // as well.
                            cmd.Parameters.AddWithValue("@sortColumn", "enCode");
                        }
                    }

                    // Sent as given whenever it has non-blank text; this code does not check it,
                    // so the values accepted are whatever the procedure handles.
                    if (!string.IsNullOrWhiteSpace(sortColumnDir))
                        cmd.Parameters.AddWithValue("@sortColumnDir", sortColumnDir);

                    // Only null is treated as missing, so skip 0 is sent as 0 and its meaning is
                    // left to the procedure.
                    if (skip != null)
                        cmd.Parameters.AddWithValue("@skip", skip);

                    // Also only null-checked, so 0 or a negative page size reaches the procedure
                    // unchanged.
                    if (pageSize != null)
                        cmd.Parameters.AddWithValue("@pageSize", pageSize);

                    // Code filters treat 0 the same as null: enCode 0 adds nothing, so a literal
                    // code of 0 cannot be filtered for. The same rule covers the country, city,
                    // nights, budget category, closed reason, source and client group values
                    // below.
                    if (enCode != null && enCode != 0)
                        cmd.Parameters.AddWithValue("@enCode", enCode);

                    // A text code, so only the blank test applies; there is no zero rule.
                    if (!string.IsNullOrWhiteSpace(userCode))
                        cmd.Parameters.AddWithValue("@userCode", userCode);

                    // Sent as text even though its name suggests a code, so "0" is a real filter
                    // value here, unlike an integer 0.
                    if (!string.IsNullOrWhiteSpace(specialInterestCode))
                        cmd.Parameters.AddWithValue("@specialInterestCode", specialInterestCode);

                    // Argument and parameter names differ from here on: countryCode goes to
                    // @coCode, cityCode to @ciCode and correctedCityCode to @correctedCiCode. A
                    // rename has to be made on both sides.
                    if (countryCode != null && countryCode != 0)
                        cmd.Parameters.AddWithValue("@coCode", countryCode);

                    if (cityCode != null && cityCode != 0)
                        cmd.Parameters.AddWithValue("@ciCode", cityCode);

                    // The corrected city is a separate filter from cityCode, and both can be sent
                    // together.
                    if (correctedCityCode != null && correctedCityCode != 0)
                        cmd.Parameters.AddWithValue("@correctedCiCode", correctedCityCode);

                    // Each date bound is added on its own, so supplying only a From value leaves
                    // the range open at the other end. AddWithValue infers the SQL type from the
                    // boxed DateTime.
                    if (arrivalFromDate != null)
                        cmd.Parameters.AddWithValue("@arrivalFromDate", arrivalFromDate);

                    if (arrivalToDate != null)
                        cmd.Parameters.AddWithValue("@arrivalToDate", arrivalToDate);

                    // Departure bounds follow the same independent, null-only rule as the arrival
                    // bounds.
                    if (departureFromDate != null)
                        cmd.Parameters.AddWithValue("@departureFromDate", departureFromDate);

                    if (departureToDate != null)
                        cmd.Parameters.AddWithValue("@departureToDate", departureToDate);

                    // Argument names are swapped here too: dateClosedFrom goes to @closedFromDate
                    // and dateClosedTo to @closedToDate.
                    if (dateClosedFrom != null)
                        cmd.Parameters.AddWithValue("@closedFromDate", dateClosedFrom);

                    if (dateClosedTo != null)
                        cmd.Parameters.AddWithValue("@closedToDate", dateClosedTo);

                    // nightsFrom 0 is dropped, so "from 0 nights" acts the same as no lower bound.
                    if (nightsFrom != null && nightsFrom != 0)
                        cmd.Parameters.AddWithValue("@nightsFrom", nightsFrom);

                    // nightsTo 0 likewise removes the upper bound instead of asking for zero
                    // nights; for example, 3 and 0 send only @nightsFrom = 3.
                    if (nightsTo != null && nightsTo != 0)
                        cmd.Parameters.AddWithValue("@nightsTo", nightsTo);

                    if (budgetCategoryCode != null && budgetCategoryCode != 0)
                        cmd.Parameters.AddWithValue("@budgetCategoryCode", budgetCategoryCode);

                    // Budget bounds are floats checked only for null, so 0 is a real bound here,
                    // unlike nights. AddWithValue sends a float as the SQL real type.
                    if (budgetCurrencyFrom != null)
                        cmd.Parameters.AddWithValue("@budgetCurrencyFrom", budgetCurrencyFrom);

                    // The upper budget bound is independent of the lower one, so either can be
                    // sent alone.
                    if (budgetCurrencyTo != null)
                        cmd.Parameters.AddWithValue("@budgetCurrencyTo", budgetCurrencyTo);

                    if (closedReasonCode != null && closedReasonCode != 0)
                        cmd.Parameters.AddWithValue("@closedReasonCode", closedReasonCode);

                    // Name filters are sent exactly as typed, without trimming: " Doe" with a
                    // leading space reaches the procedure with the space.
                    if (!string.IsNullOrWhiteSpace(clientName))
                        cmd.Parameters.AddWithValue("@clientName", clientName);

                    if (!string.IsNullOrWhiteSpace(companyName))
                        cmd.Parameters.AddWithValue("@companyName", companyName);

                    // The lead passenger name follows the same blank test and is sent untrimmed.
                    if (!string.IsNullOrWhiteSpace(leadPassengerName))
                        cmd.Parameters.AddWithValue("@leadPassengerName", leadPassengerName);

                    // Source code 0 is dropped like the other integer codes, while the separate
                    // sourceStatus flag below follows the three-state rule.
                    if (sourceCode != null && sourceCode != 0)
                        cmd.Parameters.AddWithValue("@sourceCode", sourceCode);

                    // Flags are three-state: null leaves the flag out, but false is sent. That
                    // allows filtering for the negative case, unlike the integer codes, where 0
                    // disappears.
                    if (sourceStatus != null)
                        cmd.Parameters.AddWithValue("@sourceStatus", sourceStatus);

                    if (clientGroup != null && clientGroup != 0)
                        cmd.Parameters.AddWithValue("@clientGroup", clientGroup);

                    // The five workflow flags from here to actionRequiredStatus share that rule,
                    // and any combination of them can be sent together.
                    if (newStatus != null)
                        cmd.Parameters.AddWithValue("@newStatus", newStatus);

                    if (assignedStatus != null)
                        cmd.Parameters.AddWithValue("@assignedStatus", assignedStatus);

                    if (actionedStatus != null)
                        cmd.Parameters.AddWithValue("@actionedStatus", actionedStatus);

                    if (closedStatus != null)
                        cmd.Parameters.AddWithValue("@closedStatus", closedStatus);

                    if (possibleDuplicatesStatus != null)
                        cmd.Parameters.AddWithValue("@possibleDuplicatesStatus", possibleDuplicatesStatus);

                    if (actionRequiredStatus != null)
                        cmd.Parameters.AddWithValue("@actionRequiredStatus", actionRequiredStatus);

                    // The date-added bounds follow the same null-only rule as the other date
                    // ranges.
                    if (dateAddedFrom != null)
                        cmd.Parameters.AddWithValue("@dateAddedFrom", dateAddedFrom);

                    if (dateAddedTo != null)
                        cmd.Parameters.AddWithValue("@dateAddedTo", dateAddedTo);

                    // Manual status is free text; blank means no manual-status filter.
                    if (!string.IsNullOrWhiteSpace(manualStatus))
                        cmd.Parameters.AddWithValue("@manualStatus", manualStatus);

                    // Sent under its own parameter name, separate from userCode, so both filters
                    // can apply in one call.
                    if (!string.IsNullOrWhiteSpace(userBuddyCode))
                        cmd.Parameters.AddWithValue("@userBuddyCode", userBuddyCode);

                    if (!string.IsNullOrWhiteSpace(propertyName))
                        cmd.Parameters.AddWithValue("@propertyName", propertyName);

                    // Private notes use the whitespace test, so notes made only of spaces cannot
                    // be searched for.
                    if (!string.IsNullOrWhiteSpace(privateNotes))
                        cmd.Parameters.AddWithValue("@privateNotes", privateNotes);

                    if (!string.IsNullOrWhiteSpace(enECAvailabilityReason))
                        cmd.Parameters.AddWithValue("@enECAvailabilityReason", enECAvailabilityReason);

                    // The last string checked with IsNullOrWhiteSpace.
                    if (!string.IsNullOrWhiteSpace(enEDRMC))
                        cmd.Parameters.AddWithValue("@enEDRMC", enEDRMC);
                    // The emptiness test switches to IsNullOrEmpty here. A value of only spaces,
                    // such as "  ", is sent for enEmployeeID and the two offered-rate strings,
                    // while the same input is dropped for every string filter above.
                    if (!string.IsNullOrEmpty(enEmployeeID))
                        cmd.Parameters.AddWithValue("@enEmployeeID", enEmployeeID);

                    // Offered rates arrive as strings, not numbers, so any numeric parsing or
                    // comparison happens in the procedure.
                    if (!string.IsNullOrEmpty(enECLowestOfferedRate))
                        cmd.Parameters.AddWithValue("@enECLowestOfferedRate", enECLowestOfferedRate);
                    if (!string.IsNullOrEmpty(enECHighestOfferedRate))
                        cmd.Parameters.AddWithValue("@enECHighestOfferedRate", enECHighestOfferedRate);
                    // Checked only for null, so a currency of 0 is sent, unlike the integer codes
                    // handled above.
                    if (enECOfferedCurrency != null)
                        cmd.Parameters.AddWithValue("@enECOfferedCurrency", enECOfferedCurrency);

                    // CommandTimeout is in seconds, so this allows 100 seconds instead of the
                    // default 30. It is set before ExecuteReader, which is where it takes effect.
                    cmd.CommandTimeout = 100;

                    // The reader moves forward once over the results and stays open while each
                    // row's lookups run, so the connection is held for the whole mapping.
                    using (var reader = cmd.ExecuteReader())
                    {
                        // With no rows the loop is skipped and the empty list created above is
                        // returned.
                        if (reader.HasRows)
                        {
                            // Values are read by column name. The procedure must return every
                            // column named in the initializer, or the indexer throws
                            // IndexOutOfRangeException. Several columns are read more than once:
                            // enEDDateOfArrival fills the raw date, disDateOfArrival and
                            // isoDateArrival, and enProgress fills enProgress, disProgressClass
                            // and disProgressWord.
                            while (reader.Read())
                            {
                                // enCode and EnquiriesCount use ConvertToIntOnly, while other
                                // integers use ConvertToInt. Each lookup field calls another
                                // service once per row: enEDSourceCode alone drives wlCode, wlName
                                // and soDescription, and usFullName comes from enEDUserAssigned
                                // while usFirstName and usLastName come straight from columns.
                                // enClientName is built as title, space, first name, " / ", last
                                // name; for example "Ms", "Jo" and "Doe" give "Ms Jo / Doe".
                                var enquiriesDashboardResult = new EnquiriesDashboard_Result
                                {
                                    enCode = Utilities.ConvertToIntOnly(reader["enCode"]),
                                    usFullName = UserService.GetUserFullName(Utilities.ConvertToString(reader["enEDUserAssigned"])),
                                    enFullName = Utilities.ConvertToString(reader["enPrimaryContactName"]),
                                    enCDTitle = Utilities.ConvertToString(reader["enCDTitle"]),
                                    enCDFirstName = Utilities.ConvertToString(reader["enCDFirstName"]),
                                    enCDLastName = Utilities.ConvertToString(reader["enCDLastName"]),
                                    clCompanyName = Utilities.ConvertToString(reader["clCompanyName"]),
                                    enClientName = Utilities.ConvertToString(reader["enCDTitle"]) + " " + Utilities.ConvertToString(reader["enCDFirstName"]) + " / " + Utilities.ConvertToString(reader["enCDLastName"]),
                                    enCDCountryCode = Utilities.ConvertToInt(reader["enCDCountryCode"]),
                                    enCDCountryName = CountryService.GetCountryName(Utilities.ConvertToInt(reader["enCDCountryCode"])),
                                    coName = CountryService.GetCountryName(Utilities.ConvertToInt(reader["enEDCountryCode"])),
                                    enTRCountryName = CountryService.GetCountryName(Utilities.ConvertToInt(reader["enTRCountryCode"])),
                                    ciDescription = CityService.GetCityName(Utilities.ConvertToInt(reader["enEDCityCode"])),
                                    correctedCiDescription = CityService.GetCityName(Utilities.ConvertToInt(reader["enEDCorrectedCityCode"])),
                                    enEDSpecialInterest = Utilities.ConvertToString(reader["enEDSpecialInterest"]),
                                    enEDCountryCode = Utilities.ConvertToInt(reader["enEDCountryCode"]),
                                    enEcCityCode = Utilities.ConvertToInt(reader["enEcCityCode"]),
                                    enEDCityCode = Utilities.ConvertToInt(reader["enEDCityCode"]),
                                    enCDClientCode = Utilities.ConvertToInt(reader["enCDClientCode"]),
                                    clClientGroup = Utilities.ConvertToInt(reader["clClientGroup"]),
                                    enEDBudgetCategoryCode = Utilities.ConvertToInt(reader["enEDBudgetCategoryCode"]),
                                    enEDSourceCode = Utilities.ConvertToInt(reader["enEDSourceCode"]),
                                    enECDeadReasonCode = Utilities.ConvertToInt(reader["enECDeadReasonCode"]),
                                    disDateOfArrival = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateOfArrival"])),
                                    isoDateArrival = Utilities.ConvertIsoDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateOfArrival"])),
                                    disDepartureDate = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDepartureDate"])),
                                    disDateAdded = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateAdded"])),
                                    disDateLastAction = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateLastActioned"])),
                                    disNextAction = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateNextAction"])),
                                    disClosedDate = Utilities.ConvertDisplayableDateTime(Utilities.ConvertToDaTimeFromDatabase(reader["enECCloseDate"])),
                                    enEDNights = Utilities.ConvertToInt(reader["enEDNights"]),
                                    enProgress = Utilities.ConvertToString(reader["enProgress"]),
                                    disProgressClass = Utilities.ConvertToProgressClass(Utilities.ConvertToString(reader["enProgress"])),
                                    disProgressWord = Utilities.ConvertToProgressWord(Utilities.ConvertToString(reader["enProgress"])),
                                    disChecked = Utilities.ConvertToChecked(Utilities.ConvertToString(reader["enChecked"])),
                                    disCheckedClass = Utilities.ConvertToCheckedClass(Utilities.ConvertToString(reader["enChecked"])),
                                    enEDUserAssigned = Utilities.ConvertToString(reader["enEDUserAssigned"]),
                                    enEDDateAdded = Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateAdded"]),
                                    enECCloseDate = Utilities.ConvertToDaTimeFromDatabase(reader["enECCloseDate"]),
                                    enEDDateOfArrival = Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateOfArrival"]),
                                    enEDDateLastAction = Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateLastActioned"]),
                                    enEDDateNextAction = Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateNextAction"]),
                                    enEDDepartureDate = Utilities.ConvertToDaTimeFromDatabase(reader["enEDDepartureDate"]),
                                    wlCode = WhiteLabelService.GetWhitelabelCodeFromSource(Utilities.ConvertToInt(reader["enEDSourceCode"])),
                                    wlName = WhiteLabelService.GetWhitelabelNameFromSource(Utilities.ConvertToInt(reader["enEDSourceCode"])),
                                    enEDTimeNextAction = Utilities.ConvertToString(reader["enEDTimeNextAction"]),
                                    disHighlight = Utilities.HighlightCssIfNextActionTimeHasCrossed(Utilities.ConvertToDaTimeFromDatabase(reader["enEDDateNextAction"]), Utilities.ConvertToString(reader["enEDTimeNextAction"])),
                                    enCDCompanyName = Utilities.ConvertToString(reader["enCDCompanyName"]),
                                    soDescription = SourceService.GetSourceName(Utilities.ConvertToInt(reader["enEDSourceCode"])),
                                    enCDClientGroupName = ClientGroupService.GetClientGroupName(Utilities.ConvertToInt(reader["clClientGroup"])),
                                    bcDescription = BudgetCategoryService.GetBudgetCategoryName(Utilities.ConvertToInt(reader["enEDBudgetCategoryCode"])),
                                    drReason = DeadReasonService.GetDeadReasonName(Utilities.ConvertToInt(reader["enECDeadReasonCode"])),
                                    enEDLeadPassengerName = Utilities.ConvertToString(reader["enEDLeadPassengerName"]),
                                    enPrimaryContactName = Utilities.ConvertToString(reader["enPrimaryContactName"]),
                                    enPrimarySalutation = Utilities.ConvertToString(reader["enPrimarySalutation"]),
                                    enCDJobTitle = Utilities.ConvertToString(reader["enCDJobTitle"]),
                                    enCDTelephone1 = Utilities.ConvertToString(reader["enCDTelephone1"]),
                                    enCDSkype = Utilities.ConvertToString(reader["enCDSkype"]),
                                    enCDTimeZone = Utilities.ConvertToInt(reader["enCDTimeZone"]),
                                    enCDFaxNo = Utilities.ConvertToString(reader["enCDFaxNo"]),
                                    enCDEmailAddress = Utilities.ConvertToString(reader["enCDEmailAddress"]),
                                    enCDAddress1 = Utilities.ConvertToString(reader["enCDAddress1"]),
                                    enSourceReadOnly = Utilities.ConvertToBool(reader["enSourceReadOnly"]),
                                    clEmailAddress = Utilities.ConvertToString(reader["clEmailAddress"]),
                                    enCDAddress2 = Utilities.ConvertToString(reader["enCDAddress2"]),
                                    enCDAddress3 = Utilities.ConvertToString(reader["enCDAddress3"]),
                                    enCDAddress4 = Utilities.ConvertToString(reader["enCDAddress4"]),
                                    enCDAddress5 = Utilities.ConvertToString(reader["enCDAddress5"]),
                                    enCDPostCode = Utilities.ConvertToString(reader["enCDPostCode"]),
                                    enCDTASAccountOwner = Utilities.ConvertToString(reader["enCDTASAccountOwner"]),
                                    enCDGroupContact = Utilities.ConvertToString(reader["enCDGroupContact"]),
                                    enCDNotes = Utilities.ConvertToString(reader["enCDNotes"]),
                                    enTRClientCode = Utilities.ConvertToInt(reader["enTRClientCode"]),
                                    enTRClientGroupName = ClientGroupService.GetClientGroupName(Utilities.ConvertToInt(reader["enTRClientGroup"])),
                                    enTRTitle = Utilities.ConvertToString(reader["enTRTitle"]),
                                    enTRFirstName = Utilities.ConvertToString(reader["enTRFirstName"]),
                                    enTRMiddleName = Utilities.ConvertToString(reader["enTRMiddleName"]),
                                    enTRLastName = Utilities.ConvertToString(reader["enTRLastName"]),
                                    enTRCompanyName = Utilities.ConvertToString(reader["enTRCompanyName"]),
                                    enTRJobTitle = Utilities.ConvertToString(reader["enTRJobTitle"]),
                                    enTRTelephone1 = Utilities.ConvertToString(reader["enTRTelephone1"]),
                                    enTRSkype = Utilities.ConvertToString(reader["enTRSkype"]),
                                    enTRTimeZone = Utilities.ConvertToInt(reader["enTRTimeZone"]),
                                    enTRFaxNo = Utilities.ConvertToString(reader["enTRFaxNo"]),
                                    enTREmailAddress = Utilities.ConvertToString(reader["enTREmailAddress"]),
                                    enTRAddress1 = Utilities.ConvertToString(reader["enTRAddress1"]),
                                    enTRAddress2 = Utilities.ConvertToString(reader["enTRAddress2"]),
                                    enTRAddress3 = Utilities.ConvertToString(reader["enTRAddress3"]),
                                    enTRAddress4 = Utilities.ConvertToString(reader["enTRAddress4"]),
                                    enTRAddress5 = Utilities.ConvertToString(reader["enTRAddress5"]),
                                    enTRPostCode = Utilities.ConvertToString(reader["enTRPostCode"]),
                                    enTRTASAccountOwner = Utilities.ConvertToString(reader["enTRTASAccountOwner"]),
                                    enTRNotes = Utilities.ConvertToString(reader["enTRNotes"]),
                                    enEDTimeAdded = Utilities.ConvertToString(reader["enEDTimeAdded"]),
                                    enEDSpecificApartment = Utilities.ConvertToString(reader["enEDSpecificApartment"]),
                                    enEDMaxDistance = Utilities.ConvertToString(reader["enEDMaxDistance"]),
                                    enEDDesiredLocation = Utilities.ConvertToString(reader["enEDDesiredLocation"]),
                                    enEDDesiredLocationInfo = Utilities.ConvertToString(reader["enEDDesiredLocationInfo"]),
                                    enEDOrderRef = Utilities.ConvertToString(reader["enEDOrderRef"]),
                                    enEDTripType = Utilities.ConvertToString(reader["enEDTripType"]),
                                    atDescription = ApartmentTypeService.GetApartmentType(Utilities.ConvertToInt(reader["enEDApartmentTypeCode"])),
                                    enEDTimeOfArrival = Utilities.ConvertToString(reader["enEDTimeOfArrival"]),
                                    enED1PrimaryContact = Utilities.ConvertToInt(reader["enED1PrimaryContact"]),
                                    enED1Title = Utilities.ConvertToString(reader["enED1Title"]),
                                    enED1FirstName = Utilities.ConvertToString(reader["enED1FirstName"]),
                                    enED1LastName = Utilities.ConvertToString(reader["enED1LastName"]),
                                    enED1Age = Utilities.ConvertToInt(reader["enED1Age"]),
                                    enED1EmailAddress = Utilities.ConvertToString(reader["enED1EmailAddress"]),
                                    enED1Relationship = Utilities.ConvertToString(reader["enED1Relationship"]),
                                    enED2Title = Utilities.ConvertToString(reader["enED2Title"]),
                                    enED2FirstName = Utilities.ConvertToString(reader["enED2FirstName"]),
                                    enED2LastName = Utilities.ConvertToString(reader["enED2LastName"]),
                                    enED2Age = Utilities.ConvertToInt(reader["enED2Age"]),
                                    enED2EmailAddress = Utilities.ConvertToString(reader["enED2EmailAddress"]),
                                    enED2Relationship = Utilities.ConvertToString(reader["enED2Relationship"]),
                                    enEDTotalPassengers = Utilities.ConvertToString(reader["enEDTotalPassengers"]),
                                    enEDPreferredContact = Utilities.ConvertToString(reader["enEDPreferredContact"]),
                                    enEDComments = Utilities.ConvertToString(reader["enEDComments"]),
                                    enEDNoAdultPassengers = Utilities.ConvertToString(reader["enEDNoAdultPassengers"]),
                                    enEDNoChildren = Utilities.ConvertToString(reader["enEDNoChildren"]),
                                    enEDChildrensAges = Utilities.ConvertToString(reader["enEDChildrensAges"]),
                                    enEDDoubleBedroom = Utilities.ConvertToInt(reader["enEDDoubleBedroom"]),
                                    enEDTwinBedroom = Utilities.ConvertToInt(reader["enEDTwinBedroom"]),
                                    enEDSingleBedroom = Utilities.ConvertToInt(reader["enEDSingleBedroom"]),
                                    enEDExtraBeds = Utilities.ConvertToInt(reader["enEDExtraBeds"]),
                                    enManualStatus = Utilities.ConvertToString(reader["enManualStatus"]),
                                    enECFiveStarRef = Utilities.ConvertToString(reader["enECFiveStarRef"]),
                                    enEDUTCDateAdded = Utilities.ConvertToString(reader["enEDUTCDateAdded"]),
                                    enEDUTCLastActioned = Utilities.ConvertToString(reader["enEDUTCLastActioned"]),
                                    enEDUTCNextActioned = Utilities.ConvertToString(reader["enEDUTCNextActioned"]),
                                    enECCloseDateUTC = Utilities.ConvertToString(reader["enECCloseDateUTC"]),
                                    enECOfferedCurrency = Utilities.ConvertToInt(reader["enECOfferedCurrency"]),
                                    enECLowestOfferedRate = Utilities.ConvertToString(reader["enECLowestOfferedRate"]),
                                    enECHighestOfferedRate = Utilities.ConvertToString(reader["enECHighestOfferedRate"]),
                                    enDuplicates = Utilities.ConvertToString(reader["enDuplicates"]),
                                    enEDBudgetInGBP = Utilities.ConvertToString(reader["enEDBudgetInGBP"]),
                                    userCode = Utilities.ConvertToString(reader["UsCode"]),
                                    usFirstName = Utilities.ConvertToString(reader["usFirstName"]),
                                    usLastName = Utilities.ConvertToString(reader["usLastName"]),
                                    enEDIsAutomatedEnquiry = Utilities.ConvertToNullableBool(reader["enEDIsAutomatedEnquiry"]),
                                    EnquiriesCount = Utilities.ConvertToIntOnly(reader["EnquiriesCount"]),
                                    enEDState = Utilities.ConvertToString(reader["enEDState"]),
                                    enEDRMC = Utilities.ConvertToString(reader["enEDRMC"]),
                                    enEmployeeID = Utilities.ConvertToString(reader["enEmployeeID"]),
                                    enSfBudgetAmount = Utilities.ConvertToString(reader["enSfBudgetAmount"]),
                                    enSfAssigneeOfficeAddress = Utilities.ConvertToString(reader["enSfAssigneeOfficeAddress"]),
                                    enSfInvoiceAddress = Utilities.ConvertToString(reader["enSfInvoiceAddress"]),
                                    enSfInvoiceEmail = Utilities.ConvertToString(reader["enSfInvoiceEmail"]),
                                    enSfOfficeAddress = Utilities.ConvertToString(reader["enSfOfficeAddress"]),
                                };
                                // Rows keep the order the reader returns, so the list follows the
                                // procedure's ordering for the chosen sort column and direction.
                                enquiriesDashboardResults.Add(enquiriesDashboardResult);
                            }
                        }
                    }
                }
            }

            // Reached only after the reader, command and connection are disposed. An exception
            // from the query or any lookup propagates out, and no partial list is returned.
            return enquiriesDashboardResults;
        }

        /// <summary>
        /// Checks the sort name against a fixed list. Because a C# string switch compares exactly,
        /// it returns true only for a case-sensitive match and false for anything else, including
        /// null.
        /// </summary>
        private static bool IsSortColumnSupported(string sortColumn)
        {
            // A new sortable column has to be added here by name. The list is kept apart from the
            // columns the mapping reads: enEDSourceStatus and enECAvailabilityReason are listed
            // but not read back, while read columns such as enEDOrderRef and enEDState are not
            // listed, so sorting by them falls back to enCode.
            switch (sortColumn)
            {
                // Stacked case labels share the single return below, so every label down to
                // enManualStatus yields true.
                case "enCode":
                case "enDuplicates":
                case "enEDUserAssigned":
                case "enPrimaryContactName":
                case "clCompanyName":
                case "enEDBudgetInGBP":
                case "enCDTitle":
                case "enCDFirstName":
                case "enCDLastName":
                case "enEDCityCode":
                case "enEDCorrectedCityCode":
                case "enECFiveStarRef":
                case "enEDUTCDateAdded":
                case "enEDUTCLastActioned":
                case "enEDUTCNextActioned":
                case "enECCloseDateUTC":
                case "enECOfferedCurrency":
                case "enECLowestOfferedRate":
                case "enECHighestOfferedRate":
                case "enEDSpecialInterest":
                case "enEDCountryCode":
                case "enCDClientCode":
                case "clClientGroup":
                case "enEDBudgetCategoryCode":
                case "enEDSourceCode":
                case "enEDSourceStatus":
                case "enECDeadReasonCode":
                case "enEDDateOfArrival":
                case "enEDDepartureDate":
                case "enEDDateAdded":
                case "enEDDateLastActioned":
                case "enEDDateNextAction":
                case "enEDNights":
                case "enProgress":
                case "enChecked":
                case "enEDTimeNextAction":
                case "enCDCompanyName":
                case "enCDClientGroup":
                case "enECAvailabilityReason":
                case "enEDLeadPassengerName":
                case "enPrimarySalutation":
                case "enCDJobTitle":
                case "enCDTelephone1":
                case "enCDCountryCode":
                case "enCDSkype":
                case "enCDTimeZone":
                case "enCDFaxNo":
                case "enCDEmailAddress":
                case "enCDAddress1":
                case "enCDAddress2":
                case "enCDAddress3":
                case "enCDAddress4":
                case "enCDAddress5":
                case "enCDPostCode":
                case "enCDTASAccountOwner":
                case "enCDGroupContact":
                case "enCDNotes":
                case "enTRClientCode":
                case "enTRTitle":
                case "enTRFirstName":
                case "enTRMiddleName":
                case "enTRLastName":
                case "enTRCompanyName":
                case "enTRJobTitle":
                case "enTRTelephone1":
                case "enTRSkype":
                case "enTRTimeZone":
                case "enTRCountryCode":
                case "enTRFaxNo":
                case "enTREmailAddress":
                case "enTRAddress1":
                case "enTRAddress2":
                case "enTRAddress3":
                case "enTRAddress4":
                case "enTRAddress5":
                case "enTRPostCode":
                case "enTRTASAccountOwner":
                case "enTRNotes":
                case "enEDTimeAdded":
                case "enEDSpecificApartment":
                case "enEDMaxDistance":
                case "enEDDesiredLocation":
                case "enEDTripType":
                case "enEDApartmentTypeCode":
                case "enEDTimeOfArrival":
                case "enED1PrimaryContact":
                case "enED1Title":
                case "enED1FirstName":
                case "enED1LastName":
                case "enED1Age":
                case "enED1EmailAddress":
                case "enED1Relationship":
                case "enED2Title":
                case "enED2FirstName":
                case "enED2LastName":
                case "enED2Age":
                case "enED2EmailAddress":
                case "enED2Relationship":
                case "enEDTotalPassengers":
                case "enEDPreferredContact":
                case "enEDComments":
                case "enEDNoAdultPassengers":
                case "enEDNoChildren":
                case "enEDChildrensAges":
                case "enEDDoubleBedroom":
                case "enEDTwinBedroom":
                case "enEDSingleBedroom":
                case "enEDExtraBeds":
                case "enManualStatus":
                    return true;
            }

            // Returned for any name not listed above, which makes the caller send "enCode" in its
            // place.
            return false;
        }
    }
}
