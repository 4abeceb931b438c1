/*
 * Trip type entity whose validation and display attributes come from TripTypeMetaData through
 * MetadataType.
 */
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Dal.Models
{
    [MetadataType(typeof(TripTypeMetaData))]
    public partial class TripType
    {
        public string tt_Description { get; set; }
        public string tt_Status { get; set; }
        public int tt_Id { get; set; }
    }
}
