/*
 * Holds one record of publicly settable values: mostly strings, plus ints, nullable dates,
 * nullable ints and nullable bools. Its only logic is a text dump. ToString walks a fixed subset
 * of the properties in a set order and writes each as a name=value line, so one call yields a
 * readable listing of the record. Nothing is validated or derived: each property keeps whatever a
 * caller assigns, and the dump reads the values current at the moment it is called.
 */
using System;
using System.Text;

namespace velbeVo.Dal.Models
{
    public class LandLordEmailModel
    {
        /// <summary>
        /// ID and the other non-nullable int properties default to 0, so an unset one prints as 0
        /// in the dump rather than as a blank value.
        /// </summary>
        public int ID { get; set; }
        public string avFrom { get; set; }
        public string avDisplayTo { get; set; }
        public string avTo { get; set; }
        public string avCC { get; set; }
        public string avBCC { get; set; }
        public string avSubject { get; set; }
        public string avBody { get; set; }
        public string avAttachments { get; set; }
        public int avEnquiryRef { get; set; }
        public int avDraft { get; set; }
        public int avActionRequired { get; set; }
        public string avUserAssigned { get; set; }
        /// <summary>
        /// Nullable date properties such as this one print an empty value when null. When set, they
        /// render through DateTime's default formatting, which follows the current culture.
        /// </summary>
        public DateTime? avDateSent { get; set; }
        public string avPageName { get; set; }
        public DateTime? avDateFrom { get; set; }
        public DateTime? avDateTo { get; set; }
        public DateTime? avDateHeldUntil { get; set; }
        public DateTime? avDateAccepted { get; set; }
        public DateTime? avTimeAccepted { get; set; }
        public string avDayRate { get; set; }
        public string avCancellationPolicy { get; set; }
        public string avComments { get; set; }
        public string avAlternativeAccommodation { get; set; }
        public int avTCAccepted { get; set; }
        public string avLandLordEmailAddress { get; set; }
        public int avPropertyId { get; set; }
        public string avPropertyName { get; set; }
        /// <summary>
        /// These four strings and avHeldUntilUTC sit beside the avDateHeldUntil DateTime but are
        /// stored separately. The code never fills them from it or keeps them in step, and none of
        /// them appears in ToString's output.
        /// </summary>
        public string avDateHeldUntilDay { get; set; }
        public string avDateHeldUntilMonth { get; set; }
        public string avDateHeldUntilYear { get; set; }
        public string avDateHeldUntilTime { get; set; }
        public string avHeldUntilUTC { get; set; }
        /// <summary>
        /// avRealPropertyName and prAddress are also left out of ToString, so their values never
        /// show in the dump.
        /// </summary>
        public string avRealPropertyName { get; set; }
        public string prAddress { get; set; }
        public int? prEncode { get; set; }
        public string prLongDescription { get; set; }
        public string prOfferDetails { get; set; }
        public string prTaxIncluded { get; set; }
        public string enEDLeadPassengerName { get; set; }
        public string coName { get; set; }
        public string coCity { get; set; }
        public string enEDTotalPassengers { get; set; }
        public DateTime? enEDDateOfArrival { get; set; }
        public DateTime? enEDDepartureDate { get; set; }
        public int? enEDNights { get; set; }
        public string atDescription { get; set; }
        public string atDescriptionWhenOther { get; set; }
        public string prTaxAppliedAllNights { get; set; }
        public string prTaxNotes { get; set; }
        public string prCommissionIncluded { get; set; }
        public string prCommissionIncludedWhenOther { get; set; }
        public string prHolderName { get; set; }
        public string prInternalReference { get; set; }
        public string prTelephoneNumber { get; set; }
        public string prCurrency { get; set; }
        public string prTaxRate { get; set; }
        public string prLowestRate { get; set; }
        public string enEDApartmentType { get; set; }
        public string enEDTimeOfArrival { get; set; }
        public string bcDescription { get; set; }
        public string seFrom { get; set; }
        public string heldUntilInDays { get; set; }
        /// <summary>
        /// enEDComments and every property declared after it are absent from ToString, so setting
        /// them has no effect on the printed listing.
        /// </summary>
        public string enEDComments { get; set; }
        public int? enEDBudgetCurrency { get; set; }
        public string currencyName { get; set; }
        public int? enEDBudgetAmount { get; set; }
        /// <summary>
        /// These nullable bools have three states; true, false and null are all distinct values a
        /// caller may assign.
        /// </summary>
        public bool? enEDParkingRequired { get; set; }
        public bool? enEDPetsRequired { get; set; }
        public bool? termsAndConditions { get; set; }
        public bool? gdpr { get; set; }
        public string enEDPetsType { get; set; }
        public string prTomsTaxIncluded { get; set; }

        /// <summary>
        /// Builds the listing with one AppendLine per property, and each line ends in
        /// Environment.NewLine. For example, ID 5 with avFrom and avDateSent both null gives the
        /// lines "ID=5", "avFrom=" and "avDateSent=". A null string and an empty string both print
        /// as nothing after the equals sign, so the output can't tell them apart.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("ID=" + this.ID.ToString());
            text.AppendLine("avFrom=" + avFrom);
            text.AppendLine("avDisplayTo=" + avDisplayTo);
            text.AppendLine("avTo=" + avTo);
            text.AppendLine("avCC=" + avCC);
            text.AppendLine("avBCC=" + avBCC);
            text.AppendLine("avSubject=" + avSubject);
            text.AppendLine("avBody=" + avBody);
            text.AppendLine("avAttachments=" + avAttachments);
            // Calling ToString on these value-type ints always yields digits, for example 0 when
            // the property was never set.
            text.AppendLine("avEnquiryRef=" + avEnquiryRef.ToString());
            text.AppendLine("avDraft=" + avDraft.ToString());
            text.AppendLine("avActionRequired=" + avActionRequired.ToString());
            text.AppendLine("avUserAssigned=" + avUserAssigned);
            // ToString on a null Nullable<DateTime> returns an empty string instead of throwing.
            // For that reason this line and the other nullable ones need no null check.
            text.AppendLine("avDateSent=" + avDateSent.ToString());
            text.AppendLine("avPageName=" + avPageName);
            text.AppendLine("avDateFrom=" + avDateFrom.ToString());
            text.AppendLine("avDateTo=" + avDateTo.ToString());
            text.AppendLine("avDateHeldUntil=" + avDateHeldUntil.ToString());
            text.AppendLine("avDateAccepted=" + avDateAccepted.ToString());
            text.AppendLine("avTimeAccepted=" + avTimeAccepted.ToString());
            text.AppendLine("avDayRate=" + avDayRate);
            text.AppendLine("avCancellationPolicy=" + avCancellationPolicy);
            text.AppendLine("avComments=" + avComments);
            // avPropertyName is written here, after avComments and before
            // avAlternativeAccommodation. At this point the dump's order differs from the
            // declaration order.
            text.AppendLine("avPropertyName=" + avPropertyName);
            text.AppendLine("avAlternativeAccommodation=" + avAlternativeAccommodation);
            text.AppendLine("avTCAccepted=" + avTCAccepted.ToString());
            text.AppendLine("avLandLordEmailAddress=" + avLandLordEmailAddress);
            text.AppendLine("avPropertyId=" + avPropertyId.ToString());
            text.AppendLine("prEncode=" + prEncode.ToString());
            text.AppendLine("prLongDescription=" + prLongDescription);
            text.AppendLine("prOfferDetails=" + prOfferDetails);
            text.AppendLine("prTaxIncluded=" + prTaxIncluded);
            text.AppendLine("enEDLeadPassengerName=" + enEDLeadPassengerName);
            text.AppendLine("coName=" + coName);
            text.AppendLine("coCity=" + coCity);
            text.AppendLine("enEDTotalPassengers=" + enEDTotalPassengers);
            text.AppendLine("enEDDateOfArrival=" + enEDDateOfArrival.ToString());
            text.AppendLine("enEDDepartureDate=" + enEDDepartureDate.ToString());
            text.AppendLine("enEDNights=" + enEDNights.ToString());
            text.AppendLine("atDescription=" + atDescription);
            text.AppendLine("atDescriptionWhenOther=" + atDescriptionWhenOther);
            text.AppendLine("prTaxAppliedAllNights=" + prTaxAppliedAllNights);
            text.AppendLine("prTaxNotes=" + prTaxNotes);
            text.AppendLine("prCommissionIncluded=" + prCommissionIncluded);
            text.AppendLine("prCommissionIncludedWhenOther=" + prCommissionIncludedWhenOther);
            text.AppendLine("prHolderName=" + prHolderName);
            text.AppendLine("prInternalReference=" + prInternalReference);
            text.AppendLine("prTelephoneNumber=" + prTelephoneNumber);
            text.AppendLine("prCurrency=" + prCurrency);
            text.AppendLine("prTaxRate=" + prTaxRate);
            text.AppendLine("prLowestRate=" + prLowestRate);
            text.AppendLine("enEDApartmentType=" + enEDApartmentType);
            text.AppendLine("enEDTimeOfArrival=" + enEDTimeOfArrival);
            text.AppendLine("bcDescription=" + bcDescription);
            text.AppendLine("seFrom=" + seFrom);
            // heldUntilInDays is the last line written. A property added to the class only reaches
            // the output if a matching AppendLine is added here by hand.
            text.AppendLine("heldUntilInDays=" + heldUntilInDays);

            // The returned string ends with the newline from the final AppendLine, so
            // concatenating it with more text starts that text on a fresh line.
            return text.ToString();
        }

    }
}
