/*
 * Flat data holder for one property's availability-check record: a nullable property code, times
 * kept as strings, an integer time difference, and text fields.
 */
namespace velbeVo.Entities
{
    public class CheckAvailabilitiesNotYetRespondedEntity
    {
        public int? prPropertyCode { get; set; }
        public string DateTimeReceived { get; set; }
        public string UpdateDateTime { get; set; }
        public int DifferenceBetweenTime { get; set; }
        public string landlordEmailId { get; set; }
        public string landlordUpdated { get; set; }
        public string prPropertyName { get; set; }
        public string prPropertyPopUpHTML { get; set; }
        public string HilightNotRespondedEnq { get; set; }
    }
}
