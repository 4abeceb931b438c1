/*
 * Form model for editing a user: an id, a required email-validated address, a nick name, a
 * velbeVoID value and role choices for a list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace velbeVo.Models
{
    public class EditUserViewModel
    {
        public string Id { get; set; }
        [Required(AllowEmptyStrings = false)]
        [Display(Name = "Email")]
        [EmailAddress]
        public string Email { get; set; }
        public string NickName { get; set; }
        public string velbeVoID { get; set; }
        public IEnumerable<SelectListItem> RolesList { get; set; }
    }
}
