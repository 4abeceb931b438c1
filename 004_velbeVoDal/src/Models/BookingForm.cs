namespace velbeVo.Dal.Models
{
    /// <summary>
    /// Holds one field name and value per row, next to a PostId.
    /// </summary>
    public class BookingForm
    {
        public int id { get; set; }
        public string PostId { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
    }
}
