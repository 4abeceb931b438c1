using System.Collections.Concurrent;
using System.Linq;
using velbeVo.Dal.Models;

namespace velbeVo.Dal.Services
{
    public class WhiteLabelService : VelbeVoServiceBase
    {
        private static readonly object Obj = new object();
        private static ConcurrentBag<WhiteLabel> _whiteLabels = new ConcurrentBag<WhiteLabel>();
        /// <summary>
        /// Loads all white labels once when the cache is empty; an empty table reloads on each
        /// call.
        /// </summary>
        private static void PopulateWhiteLabels()
        {
            if (_whiteLabels.Count == 0)
            {
                lock (Obj)
                {
                    using (var entities = new velbeVoLazyDisabledEntities())
                    {
                        _whiteLabels = new ConcurrentBag<WhiteLabel>(entities.WhiteLabels.ToList());
                    }
                }
            }
        }

        public static string GetWhiteLabelName(int? whitelabelId)
        {

            // A null id returns null without loading the cache.
            if (whitelabelId == null)
            {
                return null;
            }

            PopulateWhiteLabels();
            return _whiteLabels.Where(x => x.wlCode == whitelabelId).Select(x => x.wlName).FirstOrDefault();
        }


        public static int? GetWhitelabelCodeFromSource(int? sourceId)
        {
            if (sourceId == null)
                return null;

            // Goes through the source cache; an unknown source gives null.
            return SourceService.GetWhiteLabelId(sourceId.Value);
        }

        public static string GetWhitelabelNameFromSource(int? sourceId)
        {
            if (sourceId == null)
                return null;

            // An unknown source gives a null id, which returns null without a white label lookup.
            var whiteLabelId = SourceService.GetWhiteLabelId(sourceId.Value);
            return GetWhiteLabelName(whiteLabelId);
        }

    }
}
