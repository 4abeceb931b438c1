/*
 * Gives the program typed access to one database through Entity Framework 6, with a model taken
 * from mapping metadata instead of code. A DbContext subclass gets its connection from a named
 * configuration entry and refuses to build a model by convention. It then exposes one DbSet per
 * mapped entity type for LINQ queries and change tracking. The remaining methods wrap function
 * imports: each turns its .NET arguments into named ObjectParameter values, with a typed database
 * null for every null argument, and runs the import through the ObjectContext behind the
 * DbContext. Every query and call on one instance shares that context and its connection.
 */
namespace velbeVo.Dal.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    
    /// <summary>
    /// The DbSet properties and the function wrappers are all virtual, so a subclass or test double
    /// can override any of them without touching the database.
    /// </summary>
    public class velbeVoEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF look the string up by that key in the application
        /// configuration, and EF fails on first use if no such entry exists rather than treating
        /// the text as a database name. The entry has to be an EntityClient string whose metadata
        /// points at the mapping files, because the model is not built in code.
        /// </summary>
        public velbeVoEntities()
            : base("name=velbeVoEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF calls OnModelCreating only when it would build the model by Code First
            // conventions, which happens when the connection string carries no mapping metadata.
            // Throwing here turns that misconfiguration into an immediate error. Without it, EF
            // would silently guess tables and columns from the entity classes.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// DbContext fills each public settable DbSet property when the context is constructed, so
        /// none needs initialising here. Each set is a query root: LINQ over it runs in the
        /// database when enumerated, and Add or Remove on it reaches the database only through
        /// SaveChanges.
        /// </summary>
        public virtual DbSet<ApartmentType> ApartmentTypes { get; set; }
        public virtual DbSet<Audit> Audits { get; set; }
        public virtual DbSet<AvailabilityReason> AvailabilityReasons { get; set; }
        public virtual DbSet<BookingConfirmation> BookingConfirmations { get; set; }
        public virtual DbSet<BookingForm> BookingForms { get; set; }
        public virtual DbSet<BudgetCategory> BudgetCategories { get; set; }
        public virtual DbSet<City> Cities { get; set; }
        public virtual DbSet<ClientGroup> ClientGroups { get; set; }
        public virtual DbSet<Client> Clients { get; set; }
        public virtual DbSet<CodedNote> CodedNotes { get; set; }
        public virtual DbSet<Country> Countries { get; set; }
        public virtual DbSet<Currency> Currencies { get; set; }
        public virtual DbSet<DeadReason> DeadReasons { get; set; }
        public virtual DbSet<Domain> Domains { get; set; }
        public virtual DbSet<DuplicatesStatu> DuplicatesStatus { get; set; }
        public virtual DbSet<EmailApartmentVerification> EmailApartmentVerifications { get; set; }
        public virtual DbSet<EmailAttachment> EmailAttachments { get; set; }
        public virtual DbSet<Email> Emails { get; set; }
        public virtual DbSet<EmailSend> EmailSends { get; set; }
        public virtual DbSet<EmailTemplate> EmailTemplates { get; set; }
        public virtual DbSet<EnquiryAudit> EnquiryAudits { get; set; }
        public virtual DbSet<EnquiryFilter> EnquiryFilters { get; set; }
        public virtual DbSet<Functionality> Functionalities { get; set; }
        public virtual DbSet<IpAddress> IpAddresses { get; set; }
        public virtual DbSet<LandlordChaseAudit> LandlordChaseAudits { get; set; }
        public virtual DbSet<LanguageCode> LanguageCodes { get; set; }
        public virtual DbSet<OtherGuest> OtherGuests { get; set; }
        public virtual DbSet<PaymentDetail> PaymentDetails { get; set; }
        public virtual DbSet<ProgramAudit> ProgramAudits { get; set; }
        public virtual DbSet<ProgramQuery> ProgramQueries { get; set; }
        public virtual DbSet<Program> Programs { get; set; }
        public virtual DbSet<Property> Properties { get; set; }
        public virtual DbSet<QACheck> QAChecks { get; set; }
        public virtual DbSet<QueriesSchedule> QueriesSchedules { get; set; }
        public virtual DbSet<QueryAudit> QueryAudits { get; set; }
        public virtual DbSet<ReportDefinition> ReportDefinitions { get; set; }
        public virtual DbSet<RequestKey> RequestKeys { get; set; }
        public virtual DbSet<RequestParameter> RequestParameters { get; set; }
        public virtual DbSet<Role> Roles { get; set; }
        public virtual DbSet<SelrovanCity> SelrovanCities { get; set; }
        public virtual DbSet<SelectedColumn> SelectedColumns { get; set; }
        public virtual DbSet<Session> Sessions { get; set; }
        public virtual DbSet<Source> Sources { get; set; }
        public virtual DbSet<Supplier> Suppliers { get; set; }
        public virtual DbSet<SystemControl> SystemControls { get; set; }
        public virtual DbSet<TickerTape> TickerTapes { get; set; }
        public virtual DbSet<TrackingRecord> TrackingRecords { get; set; }
        public virtual DbSet<Traveller> Travellers { get; set; }
        public virtual DbSet<UserQuery> UserQueries { get; set; }
        public virtual DbSet<UserRequest> UserRequests { get; set; }
        public virtual DbSet<UserRole> UserRoles { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<UserTimeZone> UserTimeZones { get; set; }
        public virtual DbSet<WhiteLabel> WhiteLabels { get; set; }
        public virtual DbSet<PV_MyEmails> PV_MyEmails { get; set; }
        public virtual DbSet<PV_TrackingEntries> PV_TrackingEntries { get; set; }
        public virtual DbSet<V_Cities> V_Cities { get; set; }
        public virtual DbSet<V_Countries> V_Countries { get; set; }
        public virtual DbSet<V_DeadReasons> V_DeadReasons { get; set; }
        public virtual DbSet<V_EmailAddresses> V_EmailAddresses { get; set; }
        public virtual DbSet<V_EmailTemplates> V_EmailTemplates { get; set; }
        public virtual DbSet<V_velbeVoUsers> V_velbeVoUsers { get; set; }
        public virtual DbSet<V_LanguageCodes> V_LanguageCodes { get; set; }
        public virtual DbSet<V_LiveClients> V_LiveClients { get; set; }
        public virtual DbSet<V_QAChecks> V_QAChecks { get; set; }
        public virtual DbSet<V_Sources> V_Sources { get; set; }
        public virtual DbSet<V_WhiteLabels> V_WhiteLabels { get; set; }
        public virtual DbSet<GenericTemplatetag> GenericTemplatetags { get; set; }
        public virtual DbSet<tbl_UserStatus> tbl_UserStatus { get; set; }
        public virtual DbSet<EmailsBlackList> EmailsBlackLists { get; set; }
        public virtual DbSet<ScriptVisibilityRole> ScriptVisibilityRoles { get; set; }
        public virtual DbSet<GuestServiceNotification> GuestServiceNotifications { get; set; }
        public virtual DbSet<GuestServiceReason> GuestServiceReasons { get; set; }
        public virtual DbSet<ssisjobhistory> ssisjobhistories { get; set; }
        public virtual DbSet<TripType> TripTypes { get; set; }
        public virtual DbSet<ClientVariableDetail> ClientVariableDetails { get; set; }
        public virtual DbSet<ClientVariable> ClientVariables { get; set; }
        public virtual DbSet<TinyUrl> TinyUrls { get; set; }
        public virtual DbSet<Enquiry> Enquiries { get; set; }
        public virtual DbSet<EmailSendAttachment> EmailSendAttachments { get; set; }
    
        /// <summary>
        /// Runs the ClientsSearch function import and maps each returned row onto
        /// ClientsSearch_Result. Its eleven filters are forwarded unchanged, so what a null filter
        /// means is decided by the procedure, not here. The group filter clClientGroup travels as
        /// text, whereas TravellerSearch sends its group as an int.
        /// </summary>
        public virtual ObjectResult<ClientsSearch_Result> ClientsSearch(string clFileImportCode, string clFirstName, string clLastName, string clCompanyName, string clFiveStarCode, string clPostCode, string clAddress, string clEmailAddress, string clClientGroup, Nullable<int> clPreviousEnquiriesFrom, Nullable<int> clPreviousEnquiriesTo)
        {
            // Every argument in this class follows this pattern. A non-null value becomes a
            // parameter carrying that value, and a null becomes a parameter carrying only its CLR
            // type, which EF sends as a database null of that type. The type is needed because a
            // bare null gives EF nothing to infer the parameter type from. Only null takes this
            // path; an empty string is sent as an empty string.
            var clFileImportCodeParameter = clFileImportCode != null ?
                new ObjectParameter("clFileImportCode", clFileImportCode) :
                new ObjectParameter("clFileImportCode", typeof(string));
    
            var clFirstNameParameter = clFirstName != null ?
                new ObjectParameter("clFirstName", clFirstName) :
                new ObjectParameter("clFirstName", typeof(string));
    
            var clLastNameParameter = clLastName != null ?
                new ObjectParameter("clLastName", clLastName) :
                new ObjectParameter("clLastName", typeof(string));
    
            var clCompanyNameParameter = clCompanyName != null ?
                new ObjectParameter("clCompanyName", clCompanyName) :
                new ObjectParameter("clCompanyName", typeof(string));
    
            var clFiveStarCodeParameter = clFiveStarCode != null ?
                new ObjectParameter("clFiveStarCode", clFiveStarCode) :
                new ObjectParameter("clFiveStarCode", typeof(string));
    
            var clPostCodeParameter = clPostCode != null ?
                new ObjectParameter("clPostCode", clPostCode) :
                new ObjectParameter("clPostCode", typeof(string));
    
            var clAddressParameter = clAddress != null ?
                new ObjectParameter("clAddress", clAddress) :
                new ObjectParameter("clAddress", typeof(string));
    
            var clEmailAddressParameter = clEmailAddress != null ?
                new ObjectParameter("clEmailAddress", clEmailAddress) :
                new ObjectParameter("clEmailAddress", typeof(string));
    
            var clClientGroupParameter = clClientGroup != null ?
                new ObjectParameter("clClientGroup", clClientGroup) :
                new ObjectParameter("clClientGroup", typeof(string));
    
            // Nullable<int> arguments use HasValue instead of a null test. Boxing a Nullable<int>
            // that has a value yields the plain int, so the parameter has type int either way.
            // Example: clPreviousEnquiriesFrom = 2 and clPreviousEnquiriesTo = null send 2 and a
            // typed int null.
            var clPreviousEnquiriesFromParameter = clPreviousEnquiriesFrom.HasValue ?
                new ObjectParameter("clPreviousEnquiriesFrom", clPreviousEnquiriesFrom) :
                new ObjectParameter("clPreviousEnquiriesFrom", typeof(int));
    
            var clPreviousEnquiriesToParameter = clPreviousEnquiriesTo.HasValue ?
                new ObjectParameter("clPreviousEnquiriesTo", clPreviousEnquiriesTo) :
                new ObjectParameter("clPreviousEnquiriesTo", typeof(int));
    
            // The cast reaches the ObjectContext that DbContext wraps, which is where
            // ExecuteFunction lives. The string must match a function import in the model's entity
            // container, and each ObjectParameter name must match a parameter of that import. The
            // ObjectResult can be enumerated only once, so callers that need the rows twice must
            // copy them first, for instance with ToList.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<ClientsSearch_Result>("ClientsSearch", clFileImportCodeParameter, clFirstNameParameter, clLastNameParameter, clCompanyNameParameter, clFiveStarCodeParameter, clPostCodeParameter, clAddressParameter, clEmailAddressParameter, clClientGroupParameter, clPreviousEnquiriesFromParameter, clPreviousEnquiriesToParameter);
        }
    
        /// <summary>
        /// Calls the import with a single text argument and yields one nullable int per returned
        /// row. A row whose value is a database null arrives as null rather than being skipped.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> DistinctEnCodesFromEmailsSuffixes(string emailSuffix)
        {
            var emailSuffixParameter = emailSuffix != null ?
                new ObjectParameter("emailSuffix", emailSuffix) :
                new ObjectParameter("emailSuffix", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("DistinctEnCodesFromEmailsSuffixes", emailSuffixParameter);
        }
    
        /// <summary>
        /// Forwards two address strings, an int and a date to the DuplicatesSearch import, and
        /// yields a sequence of nullable ints. Any of the four may be left null and reaches the
        /// procedure as a typed null.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> DuplicatesSearch(string clientEmailAddress, string travellerEmailAddress, Nullable<int> enquiryCityCode, Nullable<System.DateTime> arrivalDate)
        {
            var clientEmailAddressParameter = clientEmailAddress != null ?
                new ObjectParameter("clientEmailAddress", clientEmailAddress) :
                new ObjectParameter("clientEmailAddress", typeof(string));
    
            var travellerEmailAddressParameter = travellerEmailAddress != null ?
                new ObjectParameter("travellerEmailAddress", travellerEmailAddress) :
                new ObjectParameter("travellerEmailAddress", typeof(string));
    
            var enquiryCityCodeParameter = enquiryCityCode.HasValue ?
                new ObjectParameter("enquiryCityCode", enquiryCityCode) :
                new ObjectParameter("enquiryCityCode", typeof(int));
    
            // The null case declares System.DateTime, so a missing date still reaches the database
            // as a null with a date type rather than an untyped one.
            var arrivalDateParameter = arrivalDate.HasValue ?
                new ObjectParameter("arrivalDate", arrivalDate) :
                new ObjectParameter("arrivalDate", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("DuplicatesSearch", clientEmailAddressParameter, travellerEmailAddressParameter, enquiryCityCodeParameter, arrivalDateParameter);
        }
    
        /// <summary>
        /// Forwards forty-six arguments to the EnquiriesDashboard import. It uses the non-generic
        /// ExecuteFunction, so no rows are materialised: the int returned is the rows-affected
        /// count the provider reports, not data. Any result set the procedure produces cannot be
        /// reached through this method.
        /// </summary>
        public virtual int EnquiriesDashboard(string searchValue, string sortColumn, string sortColumnDir, Nullable<int> skip, Nullable<int> pageSize, Nullable<int> enCode, string userCode, string specialInterestCode, Nullable<int> coCode, Nullable<int> ciCode, Nullable<int> correctedCiCode, Nullable<System.DateTime> arrivalFromDate, Nullable<System.DateTime> arrivalToDate, Nullable<System.DateTime> departureFromDate, Nullable<System.DateTime> departureToDate, Nullable<System.DateTime> closedFromDate, Nullable<System.DateTime> closedToDate, Nullable<int> nightsFrom, Nullable<int> nightsTo, Nullable<int> budgetCategoryCode, Nullable<decimal> budgetCurrencyFrom, Nullable<decimal> budgetCurrencyTo, Nullable<int> closedReasonCode, string clientName, string companyName, string leadPassengerName, Nullable<int> sourceCode, Nullable<bool> sourceStatus, Nullable<int> clientGroup, Nullable<bool> newStatus, Nullable<bool> assignedStatus, Nullable<bool> actionedStatus, Nullable<bool> closedStatus, Nullable<bool> possibleDuplicatesStatus, Nullable<bool> actionRequiredStatus, Nullable<System.DateTime> dateAddedFrom, Nullable<System.DateTime> dateAddedTo, string manualStatus, string userBuddyCode, string propertyName, string privateNotes, string enEDRMC, string enEmployeeID, Nullable<int> offeredCurrency, string lowestOfferedRate, string highestOfferedRate)
        {
            var searchValueParameter = searchValue != null ?
                new ObjectParameter("searchValue", searchValue) :
                new ObjectParameter("searchValue", typeof(string));
    
            var sortColumnParameter = sortColumn != null ?
                new ObjectParameter("sortColumn", sortColumn) :
                new ObjectParameter("sortColumn", typeof(string));
    
            var sortColumnDirParameter = sortColumnDir != null ?
                new ObjectParameter("sortColumnDir", sortColumnDir) :
                new ObjectParameter("sortColumnDir", typeof(string));
    
            // skip and pageSize are sent independently. For example, skip = 20 with pageSize = 10
            // sends 20 and 10. skip = 20 with pageSize = null sends 20 and a typed int null, and
            // the procedure decides what a missing page size means.
            var skipParameter = skip.HasValue ?
                new ObjectParameter("skip", skip) :
                new ObjectParameter("skip", typeof(int));
    
            var pageSizeParameter = pageSize.HasValue ?
                new ObjectParameter("pageSize", pageSize) :
                new ObjectParameter("pageSize", typeof(int));
    
            var enCodeParameter = enCode.HasValue ?
                new ObjectParameter("enCode", enCode) :
                new ObjectParameter("enCode", typeof(int));
    
            var userCodeParameter = userCode != null ?
                new ObjectParameter("userCode", userCode) :
                new ObjectParameter("userCode", typeof(string));
    
            var specialInterestCodeParameter = specialInterestCode != null ?
                new ObjectParameter("specialInterestCode", specialInterestCode) :
                new ObjectParameter("specialInterestCode", typeof(string));
    
            var coCodeParameter = coCode.HasValue ?
                new ObjectParameter("coCode", coCode) :
                new ObjectParameter("coCode", typeof(int));
    
            var ciCodeParameter = ciCode.HasValue ?
                new ObjectParameter("ciCode", ciCode) :
                new ObjectParameter("ciCode", typeof(int));
    
            var correctedCiCodeParameter = correctedCiCode.HasValue ?
                new ObjectParameter("correctedCiCode", correctedCiCode) :
                new ObjectParameter("correctedCiCode", typeof(int));
    
            // Each From/To pair is two separate parameters, and nothing here checks their order.
            // For example, an arrivalFromDate later than arrivalToDate is forwarded exactly as
            // given.
            var arrivalFromDateParameter = arrivalFromDate.HasValue ?
                new ObjectParameter("arrivalFromDate", arrivalFromDate) :
                new ObjectParameter("arrivalFromDate", typeof(System.DateTime));
    
            var arrivalToDateParameter = arrivalToDate.HasValue ?
                new ObjectParameter("arrivalToDate", arrivalToDate) :
                new ObjectParameter("arrivalToDate", typeof(System.DateTime));
    
            var departureFromDateParameter = departureFromDate.HasValue ?
                new ObjectParameter("departureFromDate", departureFromDate) :
                new ObjectParameter("departureFromDate", typeof(System.DateTime));
    
            var departureToDateParameter = departureToDate.HasValue ?
                new ObjectParameter("departureToDate", departureToDate) :
                new ObjectParameter("departureToDate", typeof(System.DateTime));
    
            var closedFromDateParameter = closedFromDate.HasValue ?
                new ObjectParameter("closedFromDate", closedFromDate) :
                new ObjectParameter("closedFromDate", typeof(System.DateTime));
    
            var closedToDateParameter = closedToDate.HasValue ?
                new ObjectParameter("closedToDate", closedToDate) :
                new ObjectParameter("closedToDate", typeof(System.DateTime));
    
            var nightsFromParameter = nightsFrom.HasValue ?
                new ObjectParameter("nightsFrom", nightsFrom) :
                new ObjectParameter("nightsFrom", typeof(int));
    
            var nightsToParameter = nightsTo.HasValue ?
                new ObjectParameter("nightsTo", nightsTo) :
                new ObjectParameter("nightsTo", typeof(int));
    
            var budgetCategoryCodeParameter = budgetCategoryCode.HasValue ?
                new ObjectParameter("budgetCategoryCode", budgetCategoryCode) :
                new ObjectParameter("budgetCategoryCode", typeof(int));
    
            // The budget bounds are the only decimal arguments. Their null case declares decimal,
            // so an unset bound still reaches the database with a numeric type.
            var budgetCurrencyFromParameter = budgetCurrencyFrom.HasValue ?
                new ObjectParameter("budgetCurrencyFrom", budgetCurrencyFrom) :
                new ObjectParameter("budgetCurrencyFrom", typeof(decimal));
    
            var budgetCurrencyToParameter = budgetCurrencyTo.HasValue ?
                new ObjectParameter("budgetCurrencyTo", budgetCurrencyTo) :
                new ObjectParameter("budgetCurrencyTo", typeof(decimal));
    
            var closedReasonCodeParameter = closedReasonCode.HasValue ?
                new ObjectParameter("closedReasonCode", closedReasonCode) :
                new ObjectParameter("closedReasonCode", typeof(int));
    
            var clientNameParameter = clientName != null ?
                new ObjectParameter("clientName", clientName) :
                new ObjectParameter("clientName", typeof(string));
    
            var companyNameParameter = companyName != null ?
                new ObjectParameter("companyName", companyName) :
                new ObjectParameter("companyName", typeof(string));
    
            var leadPassengerNameParameter = leadPassengerName != null ?
                new ObjectParameter("leadPassengerName", leadPassengerName) :
                new ObjectParameter("leadPassengerName", typeof(string));
    
            var sourceCodeParameter = sourceCode.HasValue ?
                new ObjectParameter("sourceCode", sourceCode) :
                new ObjectParameter("sourceCode", typeof(int));
    
            // Nullable<bool> arguments have three states at this layer: true, false, or a typed
            // bool null when the caller leaves the flag unset. The same holds for every status
            // flag below.
            var sourceStatusParameter = sourceStatus.HasValue ?
                new ObjectParameter("sourceStatus", sourceStatus) :
                new ObjectParameter("sourceStatus", typeof(bool));
    
            var clientGroupParameter = clientGroup.HasValue ?
                new ObjectParameter("clientGroup", clientGroup) :
                new ObjectParameter("clientGroup", typeof(int));
    
            var newStatusParameter = newStatus.HasValue ?
                new ObjectParameter("newStatus", newStatus) :
                new ObjectParameter("newStatus", typeof(bool));
    
            var assignedStatusParameter = assignedStatus.HasValue ?
                new ObjectParameter("assignedStatus", assignedStatus) :
                new ObjectParameter("assignedStatus", typeof(bool));
    
            var actionedStatusParameter = actionedStatus.HasValue ?
                new ObjectParameter("actionedStatus", actionedStatus) :
                new ObjectParameter("actionedStatus", typeof(bool));
    
            var closedStatusParameter = closedStatus.HasValue ?
                new ObjectParameter("closedStatus", closedStatus) :
                new ObjectParameter("closedStatus", typeof(bool));
    
            var possibleDuplicatesStatusParameter = possibleDuplicatesStatus.HasValue ?
                new ObjectParameter("possibleDuplicatesStatus", possibleDuplicatesStatus) :
                new ObjectParameter("possibleDuplicatesStatus", typeof(bool));
    
            var actionRequiredStatusParameter = actionRequiredStatus.HasValue ?
                new ObjectParameter("actionRequiredStatus", actionRequiredStatus) :
                new ObjectParameter("actionRequiredStatus", typeof(bool));
    
            var dateAddedFromParameter = dateAddedFrom.HasValue ?
                new ObjectParameter("dateAddedFrom", dateAddedFrom) :
                new ObjectParameter("dateAddedFrom", typeof(System.DateTime));
    
            var dateAddedToParameter = dateAddedTo.HasValue ?
                new ObjectParameter("dateAddedTo", dateAddedTo) :
                new ObjectParameter("dateAddedTo", typeof(System.DateTime));
    
            var manualStatusParameter = manualStatus != null ?
                new ObjectParameter("manualStatus", manualStatus) :
                new ObjectParameter("manualStatus", typeof(string));
    
            var userBuddyCodeParameter = userBuddyCode != null ?
                new ObjectParameter("userBuddyCode", userBuddyCode) :
                new ObjectParameter("userBuddyCode", typeof(string));
    
            var propertyNameParameter = propertyName != null ?
                new ObjectParameter("propertyName", propertyName) :
                new ObjectParameter("propertyName", typeof(string));
    
            var privateNotesParameter = privateNotes != null ?
                new ObjectParameter("privateNotes", privateNotes) :
                new ObjectParameter("privateNotes", typeof(string));
    
            var enEDRMCParameter = enEDRMC != null ?
                new ObjectParameter("enEDRMC", enEDRMC) :
                new ObjectParameter("enEDRMC", typeof(string));
    
            var enEmployeeIDParameter = enEmployeeID != null ?
                new ObjectParameter("enEmployeeID", enEmployeeID) :
                new ObjectParameter("enEmployeeID", typeof(string));
    
            var offeredCurrencyParameter = offeredCurrency.HasValue ?
                new ObjectParameter("offeredCurrency", offeredCurrency) :
                new ObjectParameter("offeredCurrency", typeof(int));
    
            // The offered-rate bounds are strings, unlike the decimal budget bounds, so this
            // method does no parsing and any numeric meaning is left to the procedure.
            var lowestOfferedRateParameter = lowestOfferedRate != null ?
                new ObjectParameter("lowestOfferedRate", lowestOfferedRate) :
                new ObjectParameter("lowestOfferedRate", typeof(string));
    
            var highestOfferedRateParameter = highestOfferedRate != null ?
                new ObjectParameter("highestOfferedRate", highestOfferedRate) :
                new ObjectParameter("highestOfferedRate", typeof(string));
    
            // This argument list must stay in step with the parameters built above. A parameter
            // that is built but left out here is never sent to the import.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("EnquiriesDashboard", searchValueParameter, sortColumnParameter, sortColumnDirParameter, skipParameter, pageSizeParameter, enCodeParameter, userCodeParameter, specialInterestCodeParameter, coCodeParameter, ciCodeParameter, correctedCiCodeParameter, arrivalFromDateParameter, arrivalToDateParameter, departureFromDateParameter, departureToDateParameter, closedFromDateParameter, closedToDateParameter, nightsFromParameter, nightsToParameter, budgetCategoryCodeParameter, budgetCurrencyFromParameter, budgetCurrencyToParameter, closedReasonCodeParameter, clientNameParameter, companyNameParameter, leadPassengerNameParameter, sourceCodeParameter, sourceStatusParameter, clientGroupParameter, newStatusParameter, assignedStatusParameter, actionedStatusParameter, closedStatusParameter, possibleDuplicatesStatusParameter, actionRequiredStatusParameter, dateAddedFromParameter, dateAddedToParameter, manualStatusParameter, userBuddyCodeParameter, propertyNameParameter, privateNotesParameter, enEDRMCParameter, enEmployeeIDParameter, offeredCurrencyParameter, lowestOfferedRateParameter, highestOfferedRateParameter);
        }
    
        /// <summary>
        /// Calls an import that takes no arguments and maps each row to
        /// GetActionRequiredEnquiries_Result. The command runs during this call, and rows are read
        /// as the caller enumerates.
        /// </summary>
        public virtual ObjectResult<GetActionRequiredEnquiries_Result> GetActionRequiredEnquiries()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetActionRequiredEnquiries_Result>("GetActionRequiredEnquiries");
        }
    
        /// <summary>
        /// Same no-argument shape, materialising each row as GetAllUserRoles_Result.
        /// </summary>
        public virtual ObjectResult<GetAllUserRoles_Result> GetAllUserRoles()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetAllUserRoles_Result>("GetAllUserRoles");
        }
    
        /// <summary>
        /// Yields one nullable int per returned row, like DistinctEnCodesFromEmailsSuffixes but
        /// with no argument.
        /// </summary>
        public virtual ObjectResult<Nullable<int>> GetDistinctEncodesFromTrackingEntries()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Nullable<int>>("GetDistinctEncodesFromTrackingEntries");
        }
    
        public virtual ObjectResult<GetEnquiriesForUser_Result> GetEnquiriesForUser(Nullable<int> userId)
        {
            // The ObjectParameter is named "UserId" with a capital U, unlike the C# argument
            // userId. The ObjectParameter name is the one that has to match the import.
            var userIdParameter = userId.HasValue ?
                new ObjectParameter("UserId", userId) :
                new ObjectParameter("UserId", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetEnquiriesForUser_Result>("GetEnquiriesForUser", userIdParameter);
        }
    
        /// <summary>
        /// Returns one string per returned row. Both arguments are forwarded unchanged, so only the
        /// procedure interprets the text in outputParameterType.
        /// </summary>
        public virtual ObjectResult<string> GetEnquiryRelatedProperties(Nullable<int> enCode, string outputParameterType)
        {
            var enCodeParameter = enCode.HasValue ?
                new ObjectParameter("enCode", enCode) :
                new ObjectParameter("enCode", typeof(int));
    
            var outputParameterTypeParameter = outputParameterType != null ?
                new ObjectParameter("outputParameterType", outputParameterType) :
                new ObjectParameter("outputParameterType", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<string>("GetEnquiryRelatedProperties", enCodeParameter, outputParameterTypeParameter);
        }
    
        /// <summary>
        /// Forwards a single nullable int to the import; when it is unset, the import receives a
        /// typed int null.
        /// </summary>
        public virtual ObjectResult<GetUserTrackingEntries_Result> GetUserTrackingEntries(Nullable<int> functionality)
        {
            var functionalityParameter = functionality.HasValue ?
                new ObjectParameter("functionality", functionality) :
                new ObjectParameter("functionality", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetUserTrackingEntries_Result>("GetUserTrackingEntries", functionalityParameter);
        }
    
        /// <summary>
        /// Like EnquiriesDashboard, this uses the non-generic ExecuteFunction, so the int returned
        /// is the provider's rows-affected count and no rows are materialised.
        /// </summary>
        public virtual int QueryResult(Nullable<int> id)
        {
            var idParameter = id.HasValue ?
                new ObjectParameter("id", id) :
                new ObjectParameter("id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("QueryResult", idParameter);
        }
    
        /// <summary>
        /// Forwards p1 and p2 as ints, or as typed int nulls when unset, and maps each row to
        /// spGenerateDBDictionary_Result.
        /// </summary>
        public virtual ObjectResult<spGenerateDBDictionary_Result> spGenerateDBDictionary(Nullable<int> p1, Nullable<int> p2)
        {
            var p1Parameter = p1.HasValue ?
                new ObjectParameter("p1", p1) :
                new ObjectParameter("p1", typeof(int));
    
            var p2Parameter = p2.HasValue ?
                new ObjectParameter("p2", p2) :
                new ObjectParameter("p2", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<spGenerateDBDictionary_Result>("spGenerateDBDictionary", p1Parameter, p2Parameter);
        }
    
        /// <summary>
        /// Mirrors ClientsSearch with tr-prefixed arguments, running the TravellerSearch import and
        /// materialising TravellerSearch_Result rows. The one difference in argument types is that
        /// the group filter trClientGroupCode is a nullable int rather than a string.
        /// </summary>
        public virtual ObjectResult<TravellerSearch_Result> TravellerSearch(string trFileImportCode, string trFirstName, string trLastName, string trCompanyName, string trFiveStarCode, string trPostCode, string trAddress, string trEmailAddress, Nullable<int> trClientGroupCode, Nullable<int> trPreviousEnquiriesFrom, Nullable<int> trPreviousEnquiriesTo)
        {
            var trFileImportCodeParameter = trFileImportCode != null ?
                new ObjectParameter("trFileImportCode", trFileImportCode) :
                new ObjectParameter("trFileImportCode", typeof(string));
    
            var trFirstNameParameter = trFirstName != null ?
                new ObjectParameter("trFirstName", trFirstName) :
                new ObjectParameter("trFirstName", typeof(string));
    
            var trLastNameParameter = trLastName != null ?
                new ObjectParameter("trLastName", trLastName) :
                new ObjectParameter("trLastName", typeof(string));
    
            var trCompanyNameParameter = trCompanyName != null ?
                new ObjectParameter("trCompanyName", trCompanyName) :
                new ObjectParameter("trCompanyName", typeof(string));
    
            var trFiveStarCodeParameter = trFiveStarCode != null ?
                new ObjectParameter("trFiveStarCode", trFiveStarCode) :
                new ObjectParameter("trFiveStarCode", typeof(string));
    
            var trPostCodeParameter = trPostCode != null ?
                new ObjectParameter("trPostCode", trPostCode) :
                new ObjectParameter("trPostCode", typeof(string));
    
            var trAddressParameter = trAddress != null ?
                new ObjectParameter("trAddress", trAddress) :
                new ObjectParameter("trAddress", typeof(string));
    
            var trEmailAddressParameter = trEmailAddress != null ?
                new ObjectParameter("trEmailAddress", trEmailAddress) :
                new ObjectParameter("trEmailAddress", typeof(string));
    
            // Unlike clClientGroup in ClientsSearch, this group argument is a Nullable<int>, so it
            // uses the HasValue test and its null case declares int.
            var trClientGroupCodeParameter = trClientGroupCode.HasValue ?
                new ObjectParameter("trClientGroupCode", trClientGroupCode) :
                new ObjectParameter("trClientGroupCode", typeof(int));
    
            var trPreviousEnquiriesFromParameter = trPreviousEnquiriesFrom.HasValue ?
                new ObjectParameter("trPreviousEnquiriesFrom", trPreviousEnquiriesFrom) :
                new ObjectParameter("trPreviousEnquiriesFrom", typeof(int));
    
            var trPreviousEnquiriesToParameter = trPreviousEnquiriesTo.HasValue ?
                new ObjectParameter("trPreviousEnquiriesTo", trPreviousEnquiriesTo) :
                new ObjectParameter("trPreviousEnquiriesTo", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<TravellerSearch_Result>("TravellerSearch", trFileImportCodeParameter, trFirstNameParameter, trLastNameParameter, trCompanyNameParameter, trFiveStarCodeParameter, trPostCodeParameter, trAddressParameter, trEmailAddressParameter, trClientGroupCodeParameter, trPreviousEnquiriesFromParameter, trPreviousEnquiriesToParameter);
        }
    
        /// <summary>
        /// DbFunction ties this method to the UfnSplit function in the velbeVoEntities model
        /// namespace. A call written inside a LINQ to Entities query is therefore translated into a
        /// call to that database function instead of running this body.
        /// </summary>
        [DbFunction("velbeVoEntities", "UfnSplit")]
        public virtual IQueryable<string> UfnSplit(string @string)
        {
            // The parameter is named "string" to match the function's declared parameter; @string
            // is only the C# escape for that keyword.
            var stringParameter = @string != null ?
                new ObjectParameter("string", @string) :
                new ObjectParameter("string", typeof(string));
    
            // Called directly, the method builds an Entity SQL query over the function. Nothing
            // runs until the IQueryable is enumerated, and further LINQ operators applied to it
            // compose into the same database query.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<string>("[velbeVoEntities].[UfnSplit](@string)", stringParameter);
        }
    
        /// <summary>
        /// Forwards one string to the UsersUnderSupervisor import and maps each row to
        /// UsersUnderSupervisor_Result; a null user arrives as a typed string null.
        /// </summary>
        public virtual ObjectResult<UsersUnderSupervisor_Result> UsersUnderSupervisor(string user)
        {
            var userParameter = user != null ?
                new ObjectParameter("user", user) :
                new ObjectParameter("user", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<UsersUnderSupervisor_Result>("UsersUnderSupervisor", userParameter);
        }
    
        /// <summary>
        /// No-argument import, materialising each row as GetScriptsWithRoles_Result.
        /// </summary>
        public virtual ObjectResult<GetScriptsWithRoles_Result> GetScriptsWithRoles()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetScriptsWithRoles_Result>("GetScriptsWithRoles");
        }
    
        /// <summary>
        /// No-argument import, materialising each row as GetClientGroups_Result. Like the other
        /// ObjectResult wrappers, the result keeps its data reader open until it is enumerated to
        /// the end or disposed.
        /// </summary>
        public virtual ObjectResult<GetClientGroups_Result> GetClientGroups()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<GetClientGroups_Result>("GetClientGroups");
        }
    }
}
