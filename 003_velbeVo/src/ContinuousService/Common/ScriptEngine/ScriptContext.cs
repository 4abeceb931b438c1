using velbeVo.Dal.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    /// <seealso cref="System.ICloneable" />
    public class ScriptContext : ICloneable
    {
        /// <summary>
        /// Gets or sets the current enquiry.
        /// </summary>
        /// <value>
        /// The current enquiry.
        /// </value>
        public Enquiry CurrentEnquiry { get; set; }
        /// <summary>
        /// Gets or sets the program id.
        /// </summary>
        /// <value>
        /// The program id.
        /// </value>
        public int ProgramId { get; set; }
        /// <summary>
        /// Gets or sets the name of the program.
        /// </summary>
        /// <value>
        /// The name of the program.
        /// </value>
        public string ProgramName { get; set; }
        /// <summary>
        /// Gets or sets the next run date.
        /// </summary>
        /// <value>
        /// The next run date.
        /// </value>
        public DateTime? NextRunDate { get; set; }
        /// <summary>
        /// Gets or sets the updated next run date.
        /// </summary>
        /// <value>
        /// The updated next run date.
        /// </value>
        public DateTime? UpdatedNextRunDate { get; set; }
        /// <summary>
        /// Gets or sets the logged in user.
        /// </summary>
        /// <value>
        /// The logged in user.
        /// </value>
        public string LoggedInUser { get; set; }
        
        /// <summary>
        /// Gets or sets the current program query.
        /// </summary>
        /// <value>
        /// The current program query.
        /// </value>
        public ProgramQuery CurrentProgramQuery { get; set; }
        /// <summary>
        /// Gets or sets all enquiries.
        /// </summary>
        /// <value>
        /// All enquiries.
        /// </value>
        public IQueryable<Enquiry> AllEnquiries { get; set; }
        /// <summary>
        /// Gets or sets all emails.
        /// </summary>
        /// <value>
        /// All emails.
        /// </value>
        public IQueryable<Email> AllEmails { get; set; }
        /// <summary>
        /// Gets or sets the received emails.
        /// </summary>
        /// <value>
        /// The received emails.
        /// </value>
        public IQueryable<Email> ReceivedEmails { get; set; }
        /// <summary>
        /// Gets or sets the current email.
        /// </summary>
        /// <value>
        /// The current email.
        /// </value>
        public Email CurrentEmail { get; set; }
        /// <summary>
        /// Gets or sets the new enquiry.
        /// </summary>
        /// <value>
        /// The new enquiry.
        /// </value>
        public Enquiry NewEnquiry { get; set; }

        /// <summary>
        /// Kept separate from AllEnquiries; both are deferred queries that are evaluated only when
        /// enumerated.
        /// </summary>
        public IQueryable<Enquiry> AllEnquiriesList { get; set; }

        /// <summary>
        /// Gets or sets the filter context.
        /// </summary>
        /// <value>
        /// The filter context.
        /// </value>
        public FilterContext FilterContext { get; set; }
        /// <summary>
        /// Gets or sets the filtered enquiries.
        /// </summary>
        /// <value>
        /// The filtered enquiries.
        /// </value>
        public List<Enquiry> FilteredEnquiries { get; set; }
        /// <summary>
        /// Gets or sets the filtered emails.
        /// </summary>
        /// <value>
        /// The filtered emails.
        /// </value>
        public List<Email> FilteredEmails { get; set; }
        /// <summary>
        /// Gets or sets to.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        public string To { get; set; }
        /// <summary>
        /// Gets or sets the type of the template.
        /// </summary>
        /// <value>
        /// The type of the template.
        /// </value>
        public string TemplateType { get; set; }
        /// <summary>
        /// Gets or sets the template language.
        /// </summary>
        /// <value>
        /// The template language.
        /// </value>
        public string TemplateLanguage { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance can executable now.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can executable now; otherwise, <c>false</c>.
        /// </value>
        public bool CanExecutableNow { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this instance run initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance run initialized; otherwise, <c>false</c>.
        /// </value>
        public bool RunInitialized { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether this instance continuous run.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance continuous run; otherwise, <c>false</c>.
        /// </value>
        public bool ContinuousRun { get; internal set; }
        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; internal set; }

        /// <summary>
        /// Gets the type of the difference.
        /// </summary>
        /// <value>
        /// The type of the difference.
        /// </value>
        public string DifferenceType { get; internal set; }
        /// <summary>
        /// Gets or sets the velbevo entities.
        /// </summary>
        /// <value>
        /// The velbevo entities.
        /// </value>
        public velbeVoEntities VelbeVoEntities { get; set; }
        /// <summary>
        /// Gets or sets the email apartment verification.
        /// </summary>
        /// <value>
        /// The email apartment verification.
        /// </value>
        public EmailApartmentVerification EmailApartmentVerification { get; set; }
        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>
        /// The property.
        /// </value>
        public Property Property { get; set; }
        /// <summary>
        /// Gets or sets the landlord chase audit.
        /// </summary>
        /// <value>
        /// The landlord chase audit.
        /// </value>
        public LandlordChaseAudit LandlordChaseAudit { get; set; }

        /// <summary>
        /// Value-type fields default to zero or DateTime.MinValue when never set, so a zero
        /// reference or a MinValue date can mean the field was never assigned.
        /// </summary>
        public int VelbevoRef { get; set; }
        public string ClientName { get; set; }
        public string ClientEmailAddress { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string AssignEnquiryTo { get; set; }
        public string Adults { get; set; }
        public string Children { get; set; }
        /// <summary>
        /// Nullable so an unset value can be told apart from an explicit false.
        /// </summary>
        public bool? Automated { get; set; }
        public string PropertiesCount { get; set; }
        public Enquiry NewScriptEnquiry { get; set; }
        public string SpecificApartment { get; set; }
        public List<Property> ShortlistedProperties { get; set; }

        public int PropertyId { get; set; }

        public bool IsActionTabScript { get; set; }
        public int SourceId { get; set; }

        public BookingDetails BookingDetails { get; set; }

        public GuestServiceNotification GuestServiceNotification { get; set; }
        /// <summary>
        /// MemberwiseClone copies the references only: lists, queryables, entities and
        /// BookingDetails stay shared, so changing one of them through a clone also changes it in
        /// the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Coordinates are stored as double; Lat and Long follow the order used by the containing
    /// payload.
    /// </summary>
    public class PropertiesList
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
    }

    /// <summary>
    /// TotalCount is a separate value and is not derived from Properties.Count, so the two can
    /// differ.
    /// </summary>
    public class RootObject
    {
        public int TotalCount { get; set; }
        public List<PropertiesList> Properties { get; set; }
    }
    /// <summary>
    /// NumberOfNights and VelbevoRef are strings here, unlike the int reference on ScriptContext,
    /// so converting between them needs parsing.
    /// </summary>
    public class BookingDetails
    {
        public string BookingCode { get; set; }

        public string BookingStatus { get; set; }

        public DateTime? ArrivalDate { get; set; }

        public DateTime? DepartureDate { get; set; }

        public string NumberOfNights { get; set; }

        public string GuestName { get; set; }
        public string VelbevoRef { get; set; }
        public string AdditionalInfo { get; set; }
        public string PropertyAddress { get; set; }
        public string PropertyCode { get; set; }
        public string PropertyReference { get; set; }
        public string PropertyName { get; set; }
        public string PropertyType { get; set; }
        public int? PropertyId { get; set; }
    }
}
