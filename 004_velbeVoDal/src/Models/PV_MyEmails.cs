/*
 * Flat row shape for a list of received emails, with sender, subject, short body, received time
 * and an assigned user.
 */
namespace velbeVo.Dal.Models
{
    public class PV_MyEmails
    {
        public System.Int32 ID { get; set; }
        public System.String DisplayFrom { get; set; }
        public System.String disDateTimeReceived { get; set; }
        public System.String Subject { get; set; }
        public System.String ShortBody { get; set; }
        public System.Nullable<System.Int32> enEDNights { get; set; }
        public System.Nullable<System.Int32> velbeVoEnquiryID { get; set; }
        public System.String enEDUserAssigned { get; set; }
        /// <summary>
        /// Nullable, so a row without a received time is still valid; disDateTimeReceived is a
        /// separate string that nothing here keeps in step with it.
        /// </summary>
        public System.Nullable<System.DateTime> DateTimeReceived { get; set; }
    }
}
