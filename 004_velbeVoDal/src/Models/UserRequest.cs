/*
 * A logged request for one functionality, with a nullable timestamp, a response string and a set
 * of request parameters.
 */
using System;
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public partial class UserRequest
    {
        /// <summary>
        /// Starts RequestParameters as an empty set for new instances.
        /// </summary>
        public UserRequest()
        {
            this.RequestParameters = new HashSet<RequestParameter>();
        }

        public int urID { get; set; }
        public int urFunctionalityID { get; set; }
        public Nullable<System.DateTime> urRequestedDateTime { get; set; }
        public string urRequestedResponse { get; set; }

        public virtual Functionality Functionality { get; set; }
        public virtual ICollection<RequestParameter> RequestParameters { get; set; }
    }
}
