namespace velbeVo.Controllers
{
    /// <summary>
    /// Nullable codes let a request omit either one; model binding leaves it null.
    /// </summary>
    public class CardDetails
    {
        public int? EnCode { get; set; }
        public int? PrCode { get; set; }
        public string Data { get; set; }
    }

    public class FivewinPaymentDetails
    {
        public int VelbeVoId { get; set; }
        public int? EnCode { get; set; }
        public int? PrCode { get; set; }
        public string Encrypteddata { get; set; }
    }
}
