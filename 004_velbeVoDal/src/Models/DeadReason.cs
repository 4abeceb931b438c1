/*
 * Holds one dead reason with its code, reason text and status letter, checked by
 * DeadReasonMetaData.
 */
namespace velbeVo.Dal.Models
{
    using System.ComponentModel.DataAnnotations;

    [MetadataType(typeof(DeadReasonMetaData))]
    public partial class DeadReason
    {
        public int drCode { get; set; }
        public string drReason { get; set; }
        public string drStatus { get; set; }
    }
}
