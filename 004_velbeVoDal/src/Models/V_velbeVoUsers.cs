/*
 * A flat user row with status, names, buddy, assigned user, client group, organisation name,
 * refresh setting and a name string.
 */
using System;

namespace velbeVo.Dal.Models
{
    public class V_velbeVoUsers
    {
        public int usID { get; set; }
        public string usCode { get; set; }
        public string usDescription { get; set; }
        public string usStatus { get; set; }
        public string usFirstName { get; set; }
        public string usLastName { get; set; }
        public string usBuddy { get; set; }
        public string usAssignedUser { get; set; }
        public int? usClientGroup { get; set; }
        public int? cgCode { get; set; }
        public string cgOrganisationName { get; set; }
        public int? usControllerRefresh { get; set; }
        /// <summary>
        /// This stays a nullable bool. Unlike User, there is no IsReportTeam wrapper here, so null
        /// reaches callers as null.
        /// </summary>
        public Nullable<bool> usIsReportTeam { get; set; }
        public string name { get; set; }

    }
}
