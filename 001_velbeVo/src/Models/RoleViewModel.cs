/*
 * Role form model: an Id and a Name that validation requires to be non-blank.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace velbeVo.Models
{
    public class RoleViewModel
    {
        public string Id { get; set; }

        [Required(AllowEmptyStrings = false)]
        [Display(Name = "RoleName")]
        public string Name { get; set; }
    }
}
