using System;
using System.Collections.Concurrent;
using System.Linq;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    /// <summary>
    /// Caches the reasons an enquiry was closed as dead in a static bag shared by all callers.
    /// </summary>
    public class DeadReasonService : VelbeVoServiceBase
    {
        private static readonly Object Obj = new Object();
        private static ConcurrentBag<DeadReason> _deadReasons = new ConcurrentBag<DeadReason>();

        static void PopulateDeadReasons()
        {
            if (_deadReasons.Count == 0)
            {
                lock (Obj)
                {
                    using (velbeVoEntities db = new velbeVoLazyDisabledEntities())
                    {
                        _deadReasons = new ConcurrentBag<DeadReason>(db.DeadReasons.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match on the reason text; blank text returns null before any load.
        /// </summary>
        public static int? GetDeadReasonCode(string deadReason)
        {
            if (string.IsNullOrWhiteSpace(deadReason))
                return null;

            PopulateDeadReasons();
            return _deadReasons.FirstOrDefault(x => string.Equals(x.drReason, deadReason.Trim(), StringComparison.OrdinalIgnoreCase))?.drCode;
        }

        public static string GetDeadReasonName(Int32? deadReasonId)
        {
            PopulateDeadReasons();
            return _deadReasons.Where(x => x.drCode == deadReasonId).Select(x => x.drReason).FirstOrDefault();
        }

        /// <summary>
        /// The new reason is live and becomes visible to lookups without a reload (the cache is
        /// filled first, so that it never holds the new row alone).
        /// </summary>
        public static DeadReason AddDeadReason(string deadReason)
        {
            PopulateDeadReasons();
            using (velbeVoEntities velbeVoEntities = new velbeVoLazyDisabledEntities())
            {
                var newDeadReason = new DeadReason
                {
                    drReason = deadReason,
                    drStatus = "L"
                };
                velbeVoEntities.DeadReasons.Add(newDeadReason);
                velbeVoEntities.SaveChanges();
                _deadReasons.Add(newDeadReason);
                return newDeadReason;
            }
        }
    }
}
