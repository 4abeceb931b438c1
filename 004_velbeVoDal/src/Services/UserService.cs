using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    /// <summary>
    /// Caches users and their roles in static collections, loaded on first use and discarded by
    /// ClearCache.
    /// </summary>
    public class UserService : VelbeVoServiceBase
    {
        /// <summary>
        /// Keys are lower-cased user names, so every lookup must lower-case too.
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentBag<string>> AllUserRoles = new ConcurrentDictionary<string, ConcurrentBag<string>>();

        public static IList<string> Login(string userName, string password)
        {
            // Roles are loaded before the credential check so the lookup below can use them.
            RefreshAllRoles();
            string query = "SELECT * FROM Users where usCode=@usCode AND usPassword=@usPassword AND usStatus='L'";
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("usCode", userName);
                    command.Parameters.AddWithValue("usPassword", password);
                    using (var reader = command.ExecuteReader())
                    {
                        // Returns roles only when a live row matches both values and the user has
                        // at least one role; otherwise the list is empty.
                        if (reader.HasRows && AllUserRoles.ContainsKey(userName.ToLower()))
                        {
                            return AllUserRoles[userName.ToLower()].ToList();
                        };
                    }
                }
            }

            return new List<string>();
        }

        private static readonly object Obj = new object();
        private static ConcurrentBag<User> _allUsers = new ConcurrentBag<User>();

        public static User GetUserRecord(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            // Loads every user once when the cache is empty; an empty Users table means each call
            // reloads.
            if (_allUsers.Count == 0)
            {
                lock (Obj)
                {
                    using (var velbeVoEntities = new velbeVoLazyDisabledEntities())
                    {
                        _allUsers = new ConcurrentBag<User>(velbeVoEntities.Users.ToList());
                    }
                }
            }

            // User codes are matched case-insensitively; returns null when none matches.
            return _allUsers.FirstOrDefault(x => x.usCode.ToLower() == userName.ToLower());
        }

        public static IList<string> GetAllRolesOfUser(string userName)
        {
            RefreshAllRoles();
            lock (Obj)
            {
                // A user with no roles gets an empty list, never null.
                if (AllUserRoles.ContainsKey(userName.ToLower()))
                {
                    return AllUserRoles[userName.ToLower()].ToList();
                }

                return new List<string>();
            }
        }

        private static void RefreshAllRoles()
        {
            lock (Obj)
            {
                // Loads only while no user has roles, so a procedure returning no rows runs again
                // on the next call.
                if (AllUserRoles.Values.Count == 0)
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString))
                    {
                        connection.Open();
                        using (SqlCommand command = new SqlCommand("exec [dbo].[GetAllUserRoles]", connection))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                //if role not exists then create new 

                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // User names are lower-cased to match the lookup keys;
                                        // role names keep their case.
                                        string userName = reader["UserName"].ToString().ToLower();
                                        string roleName = reader["RoleName"].ToString();
                                        // One bag per user, and each row adds one role, so
                                        // duplicate rows give duplicate roles.
                                        if (!AllUserRoles.ContainsKey(userName))
                                        {
                                            AllUserRoles[userName] = new ConcurrentBag<string>();
                                        }
                                        AllUserRoles[userName].Add(roleName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public static string GetUserFullName(string userCode)
        {
            var user = GetUserRecord(userCode);
            // For an unknown code the result is a space followed by "None ."; a null first name
            // concatenates as empty.
            return user?.usFirstName + " " + (user?.usLastName ?? "None .");
        }

        /// <summary>
        /// Replaces both caches, so the next lookup of either kind reloads from the database.
        /// </summary>
        public static void ClearCache()
        {
            _allUsers = new ConcurrentBag<User>();
            AllUserRoles = new ConcurrentDictionary<string, ConcurrentBag<string>>();
        }
    }
}
