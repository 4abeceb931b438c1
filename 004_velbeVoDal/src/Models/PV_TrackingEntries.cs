/*
 * Flat row shape for tracking entries, combining status, user and time stamps with email fields
 * and several display and icon strings.
 */
namespace velbeVo.Dal.Models
{
    public class PV_TrackingEntries
    {
        /// <summary>
        /// trCode is a plain int and is always present, while trenCode is nullable, so an entry can
        /// exist without that link.
        /// </summary>
        public System.Int32 trCode { get; set; }
        public System.Nullable<System.Int32> trenCode { get; set; }
        public System.String trStatus { get; set; }
        /// <summary>
        /// The date and the time are held separately, a nullable DateTime here and a string in
        /// trTimeStamp; read both to get the full moment, since nothing joins them.
        /// </summary>
        public System.Nullable<System.DateTime> trDateStamp { get; set; }
        public System.String trTimeStamp { get; set; }
        public System.String trUserCode { get; set; }
        public System.String trUTCNextAction { get; set; }
        public System.String trType { get; set; }
        /// <summary>
        /// Stays null until a value is set, so a null here reads as not yet viewed only if the code
        /// that fills it keeps that rule.
        /// </summary>
        public System.Nullable<System.DateTime> DateTimeViewed { get; set; }
        public System.String Action { get; set; }
        public System.String DisplayFrom { get; set; }
        public System.String DisplayTo { get; set; }
        public System.String Subject { get; set; }
        public System.String ViewedUsers { get; set; }
        public System.String trDescription { get; set; }
        public System.String trEmailID { get; set; }
        public System.String disDateTimeStamp { get; set; }
        public System.String disUserCode { get; set; }
        public System.String trCreatedDateTime { get; set; }
        public System.String disDefinition { get; set; }
        public System.String disIconCSS { get; set; }
        public System.String disIconTitle { get; set; }
        public System.String disIconUiSref { get; set; }
    }
}
