/*
 * Links a script id to a role id, with a navigation to the related Program.
 */
namespace velbeVo.Dal.Models
{
    public class ScriptVisibilityRole
    {
        public int svrId { get; set; }

        /// <summary>
        /// Both ids are nullable, so a row may lack either link.
        /// </summary>
        public int? svrScriptId { get; set; }

        public int? svrRoleId { get; set; }

        public virtual Program Program { get; set; }
    }
}
