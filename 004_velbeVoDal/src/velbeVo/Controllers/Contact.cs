/*
 * Plain data holder for a contact's email, type, name and phone, all kept as strings.
 */
using System;

namespace velbeVo.Controllers
{
    public class Contact
    {
        public string Email { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }
    }
}
