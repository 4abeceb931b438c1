namespace velbeVo.Dal.Models
{
    /// <summary>
    /// Plain id and reason pair with no validation attributes.
    /// </summary>
    public class AvailabilityReason
    {
        public int av_Id { get; set; }

        public string av_Reason { get; set; }
    }
}
