/*
 * Holds one traveller's name, company, up to five address lines, phones, email and status, with a
 * link to a country.
 */
namespace velbeVo.Dal.Models
{
    public class Traveller
    {
        /// <summary>
        /// trCode is the only non-nullable member; the other ints are nullable, so for example a
        /// traveller with no known country has a null trCountryCode.
        /// </summary>
        public int trCode { get; set; }
        public string trFileImportCode { get; set; }
        public string trTitle { get; set; }
        public string trFirstName { get; set; }
        public string trMiddleName { get; set; }
        public string trLastName { get; set; }
        public string trCompanyName { get; set; }
        public string trJobTitle { get; set; }
        /// <summary>
        /// Five separate address lines with no rule on which ones are filled.
        /// </summary>
        public string trAddress1 { get; set; }
        public string trAddress2 { get; set; }
        public string trAddress3 { get; set; }
        public string trAddress4 { get; set; }
        public string trAddress5 { get; set; }
        public string trPostCode { get; set; }
        public string trTelephone1 { get; set; }
        public string trTelephone2 { get; set; }
        public string trTelephone3 { get; set; }
        public string trFaxNo { get; set; }
        public string trEmailAddress { get; set; }
        /// <summary>
        /// Stored as its own field next to the title and name parts, so changing trFirstName does
        /// not change it.
        /// </summary>
        public string trWholeName { get; set; }
        public string trSalutation { get; set; }
        public string trStatus { get; set; }
        public int? trClientGroup { get; set; }
        public string trExportFlag { get; set; }
        public int? trCountryCode { get; set; }
        public string trSkype { get; set; }
        /// <summary>
        /// A nullable int, so an unknown time zone is null and not 0.
        /// </summary>
        public int? trTimeZone { get; set; }
        public string trTASAccountOwner { get; set; }
        public int? trPreviousEnqs { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can load the country lazily; it stays null when
        /// trCountryCode is null.
        /// </summary>
        public virtual Country Country { get; set; }
        public string trClientName { get; set; }
    }
}
