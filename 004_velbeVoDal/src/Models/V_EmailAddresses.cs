namespace velbeVo.Dal.Models
{
    public class V_EmailAddresses
    {
        /// <summary>
        /// Email address row. It links to an enquiry only when velbeVoEnquiryID is set.
        /// </summary>
        public int ID { get; set; }
        public string CameFrom { get; set; }
        public string DisplayFrom { get; set; }
        public int? velbeVoEnquiryID { get; set; }    
    }
}
