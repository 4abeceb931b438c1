/*
 * Holds one city with a code, a description and a status string.
 */
namespace velbeVo.Dal.Models
{
    public class SelrovanCity
    {
        public int rciCode { get; set; }
        public string rciDescription { get; set; }
        public string rciStatus { get; set; }
    }
}
