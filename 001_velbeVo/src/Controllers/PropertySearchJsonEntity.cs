namespace velbeVo.Controllers
{
    /// <summary>
    /// A destnation object JSON serialisation.
    /// </summary>
    public class PropertySearchJsonEntity
    {
        /// <summary>
        /// Gets and Sets CountryCode
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets and Sets Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets and Sets PropertyID
        /// </summary>
        public int PropertyID { get; set; }
    }
}
