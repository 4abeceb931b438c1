using System;
using System.Text;

namespace velbeVo.Dal.Models
{
    /// <summary>
    /// This class is a flat view of one landlord availability email. It carries the email fields
    /// (av) alongside property (pr), enquiry (enED) and other values copied from related records.
    /// It is declared in the Dal models namespace even though it sits in the BAL project, so it
    /// shares that namespace with the generated entities.
    /// </summary>
    public class LandLordEmailModel
    {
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
        /// <summary>
        /// avDraft, avActionRequired and avTCAccepted are plain ints rather than bools, so any
        /// integer value is accepted here.
        /// </summary>
        public int avDraft { get; set; }
        public int avActionRequired { get; set; }
        public string avUserAssigned { get; set; }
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
        /// These held-until parts are kept as separate strings beside avDateHeldUntil. Nothing in
        /// this class keeps them in step with that date.
        /// </summary>
        public string avDateHeldUntilDay { get; set; }
        public string avDateHeldUntilMonth { get; set; }
        public string avDateHeldUntilYear { get; set; }
        public string avDateHeldUntilTime { get; set; }
        public string avHeldUntilUTC { get; set; }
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
        public string enEDComments { get; set; }
        public int? enEDBudgetCurrency { get; set; }
        public string currencyName { get; set; }
        /// <summary>
        /// The budget amount is a whole number. Its currency is given by enEDBudgetCurrency and
        /// currencyName, and neither is checked against the other here.
        /// </summary>
        public int? enEDBudgetAmount { get; set; }
        public bool? enEDParkingRequired { get; set; }
        public bool? enEDPetsRequired { get; set; }
        public bool? termsAndConditions { get; set; }
        public bool? gdpr { get; set; }
        public string enEDPetsType { get; set; }
        public string prTomsTaxIncluded { get; set; }

        /// <summary>
        /// Only the fields up to heldUntilInDays are written, in a fixed order that is not the
        /// declaration order. avRealPropertyName, prAddress, the avDateHeldUntil day, month, year
        /// and time parts, avHeldUntilUTC, and everything from enEDComments onward never appear. A
        /// property added to this class is left out of this text until a line is added here.
        /// </summary>
        public override string ToString()
        {
            // Each AppendLine ends its entry with Environment.NewLine, so the result ends with a
            // trailing newline.
            StringBuilder cz = new StringBuilder();
            cz.AppendLine("ID=" + this.ID.ToString());
            // Joining a null string with + gives an empty string, not an exception. A missing
            // address or subject therefore prints as a bare "name=" line.
            cz.AppendLine("avFrom=" + avFrom);
            cz.AppendLine("avDisplayTo=" + avDisplayTo);
            cz.AppendLine("avTo=" + avTo);
            cz.AppendLine("avCC=" + avCC);
            cz.AppendLine("avBCC=" + avBCC);
            cz.AppendLine("avSubject=" + avSubject);
            // The whole body is written unchanged. It may hold line breaks of its own, so one
            // field can span several output lines and the text cannot be read back as one
            // "name=value" pair per line.
            cz.AppendLine("avBody=" + avBody);
            cz.AppendLine("avAttachments=" + avAttachments);
            cz.AppendLine("avEnquiryRef=" + avEnquiryRef.ToString());
            cz.AppendLine("avDraft=" + avDraft.ToString());
            cz.AppendLine("avActionRequired=" + avActionRequired.ToString());
            cz.AppendLine("avUserAssigned=" + avUserAssigned);
            // A nullable value with no value converts to an empty string, so an unset date prints
            // as "avDateSent=" with nothing after it. The same holds for every DateTime? and int?
            // line below.
            cz.AppendLine("avDateSent=" + avDateSent.ToString());
            cz.AppendLine("avPageName=" + avPageName);
            cz.AppendLine("avDateFrom=" + avDateFrom.ToString());
            cz.AppendLine("avDateTo=" + avDateTo.ToString());
            cz.AppendLine("avDateHeldUntil=" + avDateHeldUntil.ToString());
            cz.AppendLine("avDateAccepted=" + avDateAccepted.ToString());
            cz.AppendLine("avTimeAccepted=" + avTimeAccepted.ToString());
            cz.AppendLine("avDayRate=" + avDayRate);
            cz.AppendLine("avCancellationPolicy=" + avCancellationPolicy);
            cz.AppendLine("avComments=" + avComments);
            cz.AppendLine("avPropertyName=" + avPropertyName);
            cz.AppendLine("avAlternativeAccommodation=" + avAlternativeAccommodation);
            cz.AppendLine("avTCAccepted=" + avTCAccepted.ToString());
            cz.AppendLine("avLandLordEmailAddress=" + avLandLordEmailAddress);
            cz.AppendLine("avPropertyId=" + avPropertyId.ToString());
            cz.AppendLine("prEncode=" + prEncode.ToString());
            cz.AppendLine("prLongDescription=" + prLongDescription);
            cz.AppendLine("prOfferDetails=" + prOfferDetails);
            cz.AppendLine("prTaxIncluded=" + prTaxIncluded);
            cz.AppendLine("enEDLeadPassengerName=" + enEDLeadPassengerName);
            cz.AppendLine("coName=" + coName);
            cz.AppendLine("coCity=" + coCity);
            cz.AppendLine("enEDTotalPassengers=" + enEDTotalPassengers);
            cz.AppendLine("enEDDateOfArrival=" + enEDDateOfArrival.ToString());
            cz.AppendLine("enEDDepartureDate=" + enEDDepartureDate.ToString());
            cz.AppendLine("enEDNights=" + enEDNights.ToString());
            cz.AppendLine("atDescription=" + atDescription);
            cz.AppendLine("atDescriptionWhenOther=" + atDescriptionWhenOther);
            cz.AppendLine("prTaxAppliedAllNights=" + prTaxAppliedAllNights);
            cz.AppendLine("prTaxNotes=" + prTaxNotes);
            cz.AppendLine("prCommissionIncluded=" + prCommissionIncluded);
            cz.AppendLine("prCommissionIncludedWhenOther=" + prCommissionIncludedWhenOther);
            cz.AppendLine("prHolderName=" + prHolderName);
            cz.AppendLine("prInternalReference=" + prInternalReference);
            cz.AppendLine("prTelephoneNumber=" + prTelephoneNumber);
            cz.AppendLine("prCurrency=" + prCurrency);
            cz.AppendLine("prTaxRate=" + prTaxRate);
            cz.AppendLine("prLowestRate=" + prLowestRate);
            cz.AppendLine("enEDApartmentType=" + enEDApartmentType);
            cz.AppendLine("enEDTimeOfArrival=" + enEDTimeOfArrival);
            cz.AppendLine("bcDescription=" + bcDescription);
            cz.AppendLine("seFrom=" + seFrom);
            cz.AppendLine("heldUntilInDays=" + heldUntilInDays);

            return cz.ToString();
        }

    }
}
