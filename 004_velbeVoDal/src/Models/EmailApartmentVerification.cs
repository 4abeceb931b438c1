/*
 * Entity for one apartment-verification email: the message itself (from, to, CC, BCC, subject,
 * body, attachment text) plus the offer it carries, such as stay dates, hold and acceptance times,
 * day rate, cancellation policy and the property. Each instance owns a collection of
 * LandlordChaseAudit rows, created empty in the constructor.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class EmailApartmentVerification
    {
        public EmailApartmentVerification()
        {
            // Starting with an empty HashSet lets code add chase audits to a new entity without a
            // null check, and adding the same instance twice keeps only one entry.
            LandlordChaseAudits = new HashSet<LandlordChaseAudit>();
        }

        public int ID { get; set; }
        public string avFrom { get; set; }
        public string avDisplayTo { get; set; }
        public string avTo { get; set; }
        public string avCC { get; set; }
        public string avBCC { get; set; }
        public string avSubject { get; set; }
        public string avBody { get; set; }
        public string avAttachments { get; set; }
        public int? avEnquiryRef { get; set; }
        public int avDraft { get; set; }
        public int avActionRequired { get; set; }
        public string avUserAssigned { get; set; }
        public DateTime? avDateSent { get; set; }
        public string avPageName { get; set; }
        public DateTime? avDateFrom { get; set; }
        public DateTime? avDateTo { get; set; }
        public DateTime? avDateHeldUntil { get; set; }
        public DateTime? avDateAccepted { get; set; }
        public string avTimeAccepted { get; set; }
        public string avDayRate { get; set; }
        public string avCancellationPolicy { get; set; }
        public string avComments { get; set; }
        public string avAlternativeAccommodation { get; set; }
        public int avTCAccepted { get; set; }
        public string avLandLordEmailAddress { get; set; }
        public int? avPropertyId { get; set; }
        public string avPropertyName { get; set; }
        /// <summary>
        /// Holds the held-until time as text next to the DateTime? avDateHeldUntil, and nothing
        /// here keeps the two in step.
        /// </summary>
        public string avHeldUntilUTC { get; set; }
        public int? avAvailabilityReasonId { get; set; }
        public bool? avTermsAndConditionsIn { get; set; }
        public bool? avGdprIn { get; set; }

        public virtual ICollection<LandlordChaseAudit> LandlordChaseAudits { get; set; }
    }
}
