/*
 * Holds a saved report definition: its run schedule, recipient email, fields to include and many
 * filter lists, all stored as strings.
 */
namespace velbeVo.Dal.Models
{
    public class ReportDefinition
    {
        public int rdCode { get; set; }
        public string rdDescription { get; set; }
        public string rdUserCode { get; set; }
        /// <summary>
        /// The run minute, hour, day, month and day of week are five separate strings with no
        /// parsing here, so a value such as 30 for the minute must be converted by the code that
        /// reads it.
        /// </summary>
        public string rdRunMin { get; set; }
        public string rdRunHour { get; set; }
        public string rdRunDay { get; set; }
        public string rdRunMonth { get; set; }
        public string rdRunDayOfWeek { get; set; }
        public string rdEmail { get; set; }
        public string rdIncludeFields { get; set; }
        public string rdDateToBeIncluded { get; set; }
        public string rdDateAddedTo { get; set; }
        /// <summary>
        /// Each list filter from here to rdSourcesList is a single string, so the code that builds
        /// or reads the report must agree on how items are joined inside it.
        /// </summary>
        public string rdUserAssignedList { get; set; }
        public string rdUserAddingEnquiriesList { get; set; }
        public string rdDateTravelArrivalFrom { get; set; }
        public string rdDateTravelArrivalTo { get; set; }
        public string rdAppartmentTypesLIst { get; set; }
        public string rdBudgetCategoriesList { get; set; }
        public string rdCitiesList { get; set; }
        public string rdClientsList { get; set; }
        public string rdClientsGroup { get; set; }
        public string rdCountriesList { get; set; }
        public string rdDeadReasonsList { get; set; }
        public string rdSourcesList { get; set; }
        /// <summary>
        /// These five strings stand for five enquiry states, each held as text rather than a bool,
        /// so the reader must know which values mean included.
        /// </summary>
        public string rdpr10NewEnquiries { get; set; }
        public string rdpr20AssignedEnquiries { get; set; }
        public string rdpr30ActionedEnquiries { get; set; }
        public string rdpr40ClosedEnquiries { get; set; }
        public string rdpr99PurgedEnquiries { get; set; }
        public string rdFieldStatus { get; set; }
        public string rdDateClosedFrom { get; set; }
        /// <summary>
        /// Field32 and Field33 carry no logic and nothing here shows their use.
        /// </summary>
        public string Field32 { get; set; }
        public string Field33 { get; set; }
    }
}
