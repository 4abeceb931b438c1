using System.Collections.Concurrent;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    public class VelbeVoServiceBase
    {
        protected static readonly string ConnectionString;

        /// <summary>
        /// Read once per process; a missing velbeVoSQLConn entry makes the type initializer throw.
        /// </summary>
        static VelbeVoServiceBase()
        {
            ConnectionString = ConfigurationManager.ConnectionStrings["velbeVoSQLConn"].ConnectionString;
        }
    }
}
