/*
 * Holds a named role and the user-role links that use it.
 */
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class Role
    {
        /// <summary>
        /// Creates the collection up front, so UserRoles is never null on a new role.
        /// </summary>
        public Role()
        {
            UserRoles = new HashSet<UserRole>();
        }

        public int id { get; set; }
        public string name { get; set; }

        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}
