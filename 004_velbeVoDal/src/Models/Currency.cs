/*
 * One currency and its optional GBP conversion rate, which is null when absent.
 */
namespace velbeVo.Dal.Models
{
    public class Currency
    {
        public int cu_Id { get; set; }
        public string cu_Currencies { get; set; }
        public decimal? cu_CurrencyGBPConversion { get; set; }
    }
}
