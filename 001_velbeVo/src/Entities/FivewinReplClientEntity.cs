/*
 * Holds one client record with Cd-style names. It has the same 20 fields, with the same types, as
 * fivewin_replClientEntity, so a conversion between them copies each field to its renamed match.
 * CdCounter reads 0 when unset, while CdClientGroup and GenUpd are nullable ints that stay null.
 * CdCountry and CdCountryCode are independent strings.
 */
namespace velbeVo.Entities
{
    public class FivewinReplClientEntity
    {
        public int CdCounter { get; set; }
        public string CdContactTitle { get; set; }
        public string CdContactFirstName { get; set; }
        public string CdContactSurname { get; set; }
        public string CdContactPosition { get; set; }
        public string CdCompanyName { get; set; }
        public string CdAddress1 { get; set; }
        public string CdAddress2 { get; set; }
        public string CdTown { get; set; }
        public string CdCounty { get; set; }
        public string CdCountry { get; set; }
        public string CdCountryCode { get; set; }
        public string CdPostcode { get; set; }
        public string CdTelephone1 { get; set; }
        public string CdTelephone2 { get; set; }
        public string CdFacsimile { get; set; }
        public string CdEMail { get; set; }
        public string CdAccountOwner { get; set; }
        public int? CdClientGroup { get; set; }
        public int? GenUpd { get; set; }
    }
}
