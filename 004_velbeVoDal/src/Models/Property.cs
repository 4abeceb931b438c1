/*
 * Data holder for one property record, used with Entity Framework and carrying the texts, prices,
 * tax and policy terms, held-until details, contacts, apartment types and map position. Many
 * values come in pairs: a text or date field plus a Nullable<bool> whose name ends in Updated. A
 * null flag is distinct from false. The held-until moment is spread over a date, a UTC string,
 * day, month, year and time strings and two hours strings, and nothing in this class keeps them
 * consistent. Two array members are marked NotMapped and must be filled by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.SqlClient;
using velbeVo.Entities;
using velbeVo.Controllers;
using velbeVo.Common;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// All members are plain auto-properties with no logic, so any checking or defaulting takes
    /// place in the code that builds or saves an instance.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// A non-nullable int, so a new instance starts at 0 until a value is assigned.
        /// </summary>
        public int ID { get; set; }
        public Nullable<int> prEnCode { get; set; }
        public Nullable<int> prCurrentProposal { get; set; }
        public Nullable<int> prTASID { get; set; }
        public Nullable<int> prFiveWinID { get; set; }
        public Nullable<int> prPropertyCode { get; set; }
        public string prName { get; set; }
        public string prShortDescription { get; set; }
        public string prLongDescription { get; set; }
        public string prPropertyPopUpHTML { get; set; }
        public Nullable<int> prSearchFilterID { get; set; }
        public Nullable<System.DateTime> prDateAdded { get; set; }
        public string prStatus { get; set; }
        public string prGeneralNotes { get; set; }
        public Nullable<int> prCurrencyID { get; set; }
        public string prContactDetails { get; set; }
        public Nullable<System.DateTime> prClientRequestedDate { get; set; }
        public string prOfferDetails { get; set; }
        public string prCancellationPolicy { get; set; }
        public string prTaxIncluded { get; set; }
        public string prTaxRate { get; set; }
        public Nullable<System.DateTime> prHeldUntilDate { get; set; }
        public string prPropertyImageUrl { get; set; }
        /// <summary>
        /// Nullable&lt;bool&gt; members like this one have three states: true, false and null. Code
        /// that checks them must handle null, for example with ?? false, or it will not compile
        /// against a plain bool.
        /// </summary>
        public Nullable<bool> prHasLandLordUpdated { get; set; }
        public string prTaxAppliedAllNights { get; set; }
        public string prTaxNotes { get; set; }
        public string prCommissionIncluded { get; set; }
        public string prHolderName { get; set; }
        public string prInternalReference { get; set; }
        public string prTelephoneNumber { get; set; }
        public string prCurrency { get; set; }
        public string prApartmentType { get; set; }
        public Nullable<bool> prCancellationPolicyUpdated { get; set; }
        public string prRatePerNight { get; set; }
        public Nullable<bool> prOfferNoteUpdated { get; set; }
        public Nullable<bool> prTaxUpdated { get; set; }
        public Nullable<bool> prTaxRateUpdated { get; set; }
        public Nullable<bool> prHeldUntilUpdated { get; set; }
        public Nullable<bool> prApartmentTypeUpdated { get; set; }
        public Nullable<bool> prNameUpdated { get; set; }
        public Nullable<bool> prTaxNotesUpdated { get; set; }
        public Nullable<bool> prTaxAppliedUpdated { get; set; }
        public Nullable<bool> prReferenceUpdated { get; set; }
        public Nullable<bool> prCommissionIncludedUpdated { get; set; }
        public Nullable<bool> prTelephoneUpdated { get; set; }
        public Nullable<bool> prRatePerNightUpdated { get; set; }
        public string prPrivateNotes { get; set; }
        public string prPrice { get; set; }
        public string prPriority { get; set; }
        /// <summary>
        /// One of several parallel forms of the held-until value, next to prHeldUntilDate,
        /// prHeldUntilDay/Month/Year/Time and the two hours strings; changing one does not update
        /// the others.
        /// </summary>
        public string prHeldUntilUTC { get; set; }
        public string prUTCDateAdded { get; set; }
        public Nullable<bool> prAvailabilityStatus { get; set; }
        public Nullable<System.DateTime> prUpdatedDateTime { get; set; }
        public Nullable<int> prPaymentStatus { get; set; }
        public string prRealPropertyName { get; set; }
        public Nullable<bool> prSecureBookingStatus { get; set; }
        public string prNotes { get; set; }
        public Nullable<System.DateTime> prProposalDateSent { get; set; }
        public Nullable<System.DateTime> prProposalChase1DateSent { get; set; }
        public Nullable<System.DateTime> prProposalChase2DateSent { get; set; }
        public Nullable<System.DateTime> prBookedDate { get; set; }
        public string prHeldUntilTimeInHours { get; set; }
        public string prEarlyTerminationPolicy { get; set; }
        public string prSecurityDeposit { get; set; }
        public string prParking { get; set; }
        public string prPaymentTerms { get; set; }
        public string prDepositPolicy { get; set; }
        public string prTomsTaxIncluded { get; set; }
        public string prChainName { get; set; }
        public Nullable<bool> prTomsTaxUpdated { get; set; }
        public string prPostCode { get; set; }

        /// <summary>
        /// No initializer is present, so this list is null on a new instance until it is assigned;
        /// callers must check for null before adding to it or looping over it.
        /// </summary>
        public List<velbeVo.Controllers.Contact> Contacts { get; set; }

        //This is used for TAS to be able to show different available room types 
        //within the same RealProperty...
        public List<ApartmentTypes> ApartmentTypes { get; set; }
        public string avDayRate { get; set; }
        public string Currency { get; set; }
        public Nullable<int> prApartmentTypeCode { get; set; }
        public string prAddress1 { get; set; }
        public string prAddress2 { get; set; }
        public string userCode { get; set; }
        public string prMessage { get; set; }
        public string prHeldUntilDay { get; set; }
        public string prHeldUntilMonth { get; set; }
        public string prHeldUntilYear { get; set; }
        public string prHeldUntilTime { get; set; }
        public string prCity { get; set; }
        public string prCountryCode { get; set; }
        public string prCountry { get; set; }
        public string prAvailabilityStatusMessage { get; set; }
        public string prBookedDateFormat { get; set; }
        public string prHeldUntilTimeInHrs { get; set; }
        public string prApartmentTypeWhenOther { get; set; }
        public string prSaveSuccess { get; set; }
        /// <summary>
        /// NotMapped makes Entity Framework skip this member, so it is never read from or written
        /// to the database and stays null unless code fills it.
        /// </summary>
        [NotMapped]
        public Image[] prImages { get; set; }
        /// <summary>
        /// prLat and prLong are non-nullable decimals, so a property with no known position reads
        /// as 0, 0 instead of null.
        /// </summary>
        public decimal prLat { get; set; }
        public decimal prLong { get; set; }
        /// <summary>
        /// Also NotMapped: Entity Framework does not persist it, and it stays null until the
        /// calling code fills it.
        /// </summary>
        [NotMapped]
        public ReferencePoint[] prReferencePoints { get; set; }
    }
}
