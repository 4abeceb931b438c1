using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using velbeVo.Common;
using velbeVo.Dal.Models;
using Newtonsoft.Json;

namespace velbeVo.Controllers
{
    public class ProgramWithRoles
    {
        #region Properties
        /// <summary>
        /// Each instance, including one created by model binding for a posted form, queries the
        /// Roles table and fills UserRoles with every role.
        /// </summary>
        public ProgramWithRoles() 
        {
            velbeVoEntities velbeVoEntities = new velbeVoEntities();
            UserRoles = velbeVoEntities.Roles.ToList<Role>();
        }
        public int pgId { get; set; }
        public string pgProgramName { get; set; }
        public string pgSyntax { get; set; }
        /// <summary>
        /// pgRun and pgIsActive are nullable, so null is a third state distinct from false.
        /// </summary>
        public Nullable<bool> pgRun { get; set; }
        public Nullable<bool> pgIsActive { get; set; }
        public List<Role> UserRoles { get; set; }
        public Boolean IsSelected { get; set; }
        public List<Int32?> selectedrole { get; set; }
        
        //program query
        public int pqId { get; set; }
        public string pqQuery { get; set; }
        public Nullable<int> pqProgramId { get; set; }
        public Nullable<int> pqUserId { get; set; }
        public string queryName { get; set; }
        #endregion
    }

    public class ActionsTabPrograms
    {
        #region Properties
        public int pgId { get; set; }
        public string pgProgramName { get; set; }
        #endregion
    }

    public class EnquiryEntity
    {
        #region Properties
        public string status { get; set; }
        public string enquiries { get; set; }
        #endregion

    }
}
