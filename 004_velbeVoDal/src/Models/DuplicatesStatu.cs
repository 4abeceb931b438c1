/*
 * One row holding an id and a nullable duplicate-status flag.
 */
namespace velbeVo.Dal.Models
{
    public class DuplicatesStatu
    {
        public int ID { get; set; }
        public bool? dsDuplicateStatus { get; set; }
    }
}
