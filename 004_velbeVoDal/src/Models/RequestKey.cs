/*
 * Holds a named request key and the parameter values recorded against it.
 */
using System.Collections.Generic;

namespace velbeVo.Dal.Models
{
    public class RequestKey
    {
        /// <summary>
        /// Creates the parameter collection up front, so RequestParameters is never null on a new
        /// key.
        /// </summary>
        public RequestKey()
        {
            RequestParameters = new HashSet<RequestParameter>();
        }

        public int rqID { get; set; }
        public string rqKey { get; set; }

        public virtual ICollection<RequestParameter> RequestParameters { get; set; }
    }
}
