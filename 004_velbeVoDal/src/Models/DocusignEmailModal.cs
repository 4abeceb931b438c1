/*
 * Gathers the booking details for one DocuSign email: booker and guest contacts, property, stay
 * dates and nights, agreed rate, taxes, cancellation policy and offer notes.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class DocusignEmailModal
    {
        public string BookerName { get; set; }
        public string BookerEmail { get; set; }
        public string GuestName { get; set; }
        public string GuestEmail { get; set; }
        public string Property { get; set; }
        public string PropertyAddress { get; set; }
        public string PropertyType { get; set; }
        /// <summary>
        /// Guest count, dates and rate are held as text; only NoofNights is numeric, and it may be
        /// null.
        /// </summary>
        public string NoOfGuests { get; set; }
        public string ArrivalDate { get; set; }
        public string DepartureDate { get; set; }
        public Nullable<int> NoofNights { get; set; }
        public string DailyRateAgreed { get; set; }
        public string NightlyTaxes { get; set; }
        public string TaxNotes { get; set; }
        public string CancellationPolicy { get; set; }
        public string AccommodationOfferNotes { get; set; }
        public bool? prSecureBookingStatus { get; set; }
    }
}
