/*
 * A join row linking one User to one Role by their ids, with navigation properties to both.
 */
namespace velbeVo.Dal.Models
{
    public partial class UserRole
    {
        public int id { get; set; }
        public int Userid { get; set; }
        public int Roleid { get; set; }
    
        public virtual Role Role { get; set; }
        public virtual User User { get; set; }
    }
}
