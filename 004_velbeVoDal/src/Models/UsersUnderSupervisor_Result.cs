/*
 * A flat result row holding a user's id, code, description, status and a Name string.
 */
namespace velbeVo.Dal.Models
{
    public partial class UsersUnderSupervisor_Result
    {
        public int usID { get; set; }
        public string usCode { get; set; }
        public string usDescription { get; set; }
        public string usStatus { get; set; }
        public string Name { get; set; }

    }
}
