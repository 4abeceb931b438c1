/*
 * Caches client groups in a static bag and maps between group codes and organisation names. The
 * bag is loaded while it is empty and can be emptied by ClearCache, which makes the next lookup
 * reload the whole table. AddClientGroup saves a group and then either reloads the cache or
 * appends to it, depending on whether the cache is currently empty.
 */
using System;
using System.Linq;
using velbeVo.Common;
using velbeVo.Dal.Models;
using System.Collections.Concurrent;

namespace velbeVo.Dal.Services
{
    public class ClientGroupService: VelbeVoServiceBase
    {
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<velbeVo.Dal.Models.ClientGroup> _clientGroups = new ConcurrentBag<velbeVo.Dal.Models.ClientGroup>();

        static void PopulateClientGroups()
        {
            if (_clientGroups.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _clientGroups = new ConcurrentBag<velbeVo.Dal.Models.ClientGroup>(db.ClientGroups.ToList());
                    }
                }
            }
        }

        public static string GetClientGroupName(Int32? clientGroupId)
        {
            PopulateClientGroups();
            return _clientGroups.Where(x => x.cgCode == clientGroupId).Select(x=>x.cgOrganisationName).FirstOrDefault();
        }
        
        /// <summary>
        /// Accepts the organisation name or the code as text, so "12" finds the group with cgCode
        /// 12. Blank input gives null.
        /// </summary>
        public static int? GetClientGroupCode(string enCdClientGroup)
        {
            if(string.IsNullOrWhiteSpace(enCdClientGroup))
                return null;

            // This exact text returns -1 without consulting the cache or the database.
            if (enCdClientGroup == "Do Not Return")
                return -1;

            PopulateClientGroups();
            return
                _clientGroups.FirstOrDefault(
                    x => x.cgOrganisationName == enCdClientGroup || x.cgCode.ToString() == enCdClientGroup)?.cgCode;
        }
        /// <summary>
        /// Used for refreshing client groups data when team member is added
        /// </summary>
        public static void ClearCache()
        {
            // Assigning an empty bag sets Count to zero, which is the condition the populate check
            // tests.
            _clientGroups = new ConcurrentBag<velbeVo.Dal.Models.ClientGroup>();
        }

        public static velbeVo.Dal.Models.ClientGroup AddClientGroup(string clientGroup)
        {
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newClientGroup = new velbeVo.Dal.Models.ClientGroup()
                {
                    cgOrganisationName = clientGroup,
                    cgStatus = "L"
                };
                velbeVoEntities.ClientGroups.Add(newClientGroup);
                velbeVoEntities.SaveChanges();

                // An empty cache is filled from the database, which already holds the saved row.
                // Appending to an empty bag instead would leave it with one row, and the populate
                // check would then never load the rest.
                if (_clientGroups.Count == 0)
                    PopulateClientGroups();
                else
                    _clientGroups.Add(newClientGroup);

                return newClientGroup;
            }
        }
    }
}
