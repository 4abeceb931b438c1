using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    /// <summary>
    /// Keeps a static, process-wide cache of every Source row, filled from the database on first
    /// use.
    /// </summary>
    public class SourceService: VelbeVoServiceBase
    {
        private static readonly object Obj = new object();
        private static ConcurrentBag<Source> _sources = new ConcurrentBag<Source>();
        /// <summary>
        /// Loads only when the cache is empty; an empty Sources table leaves it empty, so every
        /// later call queries again.
        /// </summary>
        private static void PopulateSources()
        {
            if (_sources.Count == 0)
            {
                lock (Obj)
                {
                    using (var entities = new velbeVoLazyDisabledEntities())
                    {
                        // Replaces the whole bag instead of adding to it, so a repeated load does
                        // not duplicate rows.
                        _sources = new ConcurrentBag<Source>(entities.Sources.ToList());
                    }
                }
            }
        }

        public static string GetSourceName(int? sourceId)
        {
            PopulateSources();
            // A null or unknown id matches nothing and returns null.
            return _sources.Where(x => x.soCode == sourceId).Select(x => x.soDescription).FirstOrDefault();
        }

        public static int? GetWhiteLabelId(int sourceId)
        {
            PopulateSources();
            return _sources.Where(x => x.soCode == sourceId).Select(x => x.soWhiteLabelCode).FirstOrDefault();
        }
        
        public static int? GetSourceId(string enEdSourceCode)
        {
            // Blank input returns null before the cache is loaded.
            if (string.IsNullOrWhiteSpace(enEdSourceCode))
            {
                return null;
            }

            PopulateSources();
            // Upper-cases both sides to ignore case; if descriptions repeat, the first match wins.
            return _sources.FirstOrDefault(x => x.soDescription.ToUpper() == enEdSourceCode.ToUpper())?.soCode;
        }

        public static int? GetTestSource()
        {
            PopulateSources();
            // Only a live (status L) source whose description is TEST, in any case, counts.
            return _sources.FirstOrDefault(x => x.soDescription.ToUpper() == "TEST" && x.soStatus == "L")?.soCode;
        }

        public static IEnumerable<int> GetSourceIdsList(string enEdSourceCode)
        {
            if (string.IsNullOrWhiteSpace(enEdSourceCode))
            {
                return null;
            }

            PopulateSources();
            // Case-insensitive substring match; the query is lazy and runs each time it is
            // enumerated.
            return
                _sources.Where(x => x.soDescription.ToUpper().Contains(enEdSourceCode.ToUpper()))
                    .Select(x => x.soCode);
        }

        public static IEnumerable<int> GetSourceIds(string sourceName)
        {
            if (string.IsNullOrWhiteSpace(sourceName))
            {
                return null;
            }

            PopulateSources();
            // Unlike GetSourceIdsList this is a case-sensitive prefix match, also evaluated
            // lazily.
            return
                _sources.Where(x => x.soDescription.StartsWith(sourceName))
                    .Select(x => x.soCode);
        }

        public static IEnumerable<V_Sources> FindSources(string source)
        {
            PopulateSources();
            // A blank filter returns every source; otherwise the substring match is
            // case-sensitive. Null flags show as No, just like false.
            return _sources.Where(x => string.IsNullOrWhiteSpace(source) || x.soDescription.Contains(source)).Select(sourceRecord => new V_Sources
            {
                soCode = sourceRecord.soCode,
                soDescription = sourceRecord.soDescription,
                soStatus = sourceRecord.soStatus,
                soAffiliate = sourceRecord.soAffiliate,
                IsPrioritySource = sourceRecord.soIsPrioritySource == true ? "Yes" : "No",
                IsReadOnly = sourceRecord.soIsReadOnly == true ? "Yes" : "No"
            }).ToList();
        }

        public static Source GetSource(int sourceCode)
        {
            PopulateSources();
            return _sources.FirstOrDefault(x => x.soCode == sourceCode);
        }

        public static Source AddSource(string enEDSource)
        {
            // The cache must be loaded first: adding to an empty bag would make Count non-zero and
            // stop the full load from ever running.
            PopulateSources();
            using (var context = new velbeVoLazyDisabledEntities())
            {
                var source = new Source
                {
                    soDescription = enEDSource,
                    soStatus = "L",
                    soWhiteLabelCode = 1,
                    soAffiliate = "Y"
                };
                context.Sources.Add(source);
                context.SaveChanges();
                // Added only after SaveChanges returns, so a failed save leaves the cache
                // unchanged.
                _sources.Add(source);
                return source;
            }
        }

        public static int? GetGuestServiceReasonId(string description)
        {
            // Queries the database on every call; guest service reasons are not cached.
            using (var entities = new velbeVoEntities())
            {
                // Case-insensitive match; returns null when no reason matches.
                var reason = entities.GuestServiceReasons.FirstOrDefault(x => x.GsrDescription.ToUpper() == description.ToUpper());
                if (reason != null)
                {
                    return reason.GsrId;
                }

                return null;
            }
        }
    }
}
