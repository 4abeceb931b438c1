/*
 * Holds one client record with CD_-style names. It has the same 20 fields, with the same types, as
 * FivewinReplClientEntity, so a conversion maps each field to its renamed match, for example
 * CD_EMail to CdEMail. CD_Counter reads 0 when unset, while CD_ClientGroup and GEN_Upd read null.
 */
namespace velbeVo.Entities
{
	public class fivewin_replClientEntity
    {
        public int CD_Counter { get; set; }
        public string CD_ContactTitle { get; set; }
        public string CD_ContactFirstName { get; set; }
        public string CD_ContactSurname { get; set; }
        public string CD_ContactPosition { get; set; }
        public string CD_CompanyName { get; set; }
        public string CD_Address1 { get; set; }
        public string CD_Address2 { get; set; }
        public string CD_Town { get; set; }
        public string CD_County { get; set; }
        public string CD_Country { get; set; }
        public string CD_CountryCode { get; set; }
        public string CD_Postcode { get; set; }
        public string CD_Telephone1 { get; set; }
        public string CD_Telephone2 { get; set; }
        public string CD_Facsimile { get; set; }
        public string CD_EMail { get; set; }
        public string CD_AccountOwner { get; set; }
        public int? CD_ClientGroup { get; set; }
        public int? GEN_Upd { get; set; }
    }
}
