/*
 * Carries a user's numeric id, code, description and status, with no behaviour of its own.
 */
using velbeVo.Dal.Models;

namespace velbeVo.Entities
{
    public class UserEntity
    {
        public int usID { get; set; }
        public string usCode { get; set; }
        public string usDescription { get; set; }
        public string usStatus { get; set; }
    }
}
