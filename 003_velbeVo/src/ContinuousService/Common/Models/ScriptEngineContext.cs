/*
 * Holds one script node reference in a settable property, with no other state or behavior.
 */
using velbeVo.ContinuousService.Common.ScriptEngine;
using velbeVo.Dal.Models;
using velbeVo.SearchLibrary.Solr;

namespace velbeVo.ContinuousService.Common.Models
{
    public class ScriptEngineContext
    {
        public IScriptEngineNode ScriptEngineNode { get; set; }
    }
}
