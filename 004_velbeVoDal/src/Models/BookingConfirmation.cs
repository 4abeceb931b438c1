namespace velbeVo.Dal.Models
{
    using System;

    /// <summary>
    /// No validation attributes; the nullable residence flag, guest count and bk_Enqref may all be
    /// absent and must be checked before use.
    /// </summary>
    public class BookingConfirmation
    {
        public int bk_ID { get; set; }
        public string bk_Name { get; set; }
        public string bk_Email { get; set; }
        public string bk_ContactNumber { get; set; }
        public Nullable<bool> bk_GuestUKResidence { get; set; }
        public string bk_GuestAdditionalOccupantNames { get; set; }
        public string bk_GuestCompanyName { get; set; }
        public string bk_GuestContactNumber { get; set; }
        public string bk_GuestNotes { get; set; }
        public string bk_GuestFlightDetails { get; set; }
        public string bk_InvoiceContactPerson { get; set; }
        public string bk_InvoiceAddress { get; set; }
        public string bk_InvoiceContactNumber { get; set; }
        public string bk_InvoiceContactEmail { get; set; }
        public string bk_InvoiceReferenceNumber { get; set; }
        public string bk_AdditionalRequests { get; set; }
        public Nullable<int> bk_GuestNumberOfGuests { get; set; }
        public Nullable<int> bk_Enqref { get; set; }
        public string Text { get; set; }
    }
}
