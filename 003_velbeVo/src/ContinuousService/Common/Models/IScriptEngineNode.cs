using velbeVo.ContinuousService.Common.ScriptEngine;
namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// A step in a script flow; runners execute nodes in ascending OrderNumber.
    /// </summary>
    public interface IScriptEngineNode
    {
        /// <summary>
        /// Contains method to eecute script with script context
        /// </summary>
        /// <param name="scriptContext"></param>
        void Execute(ScriptContext scriptContext);

        /// <summary>
        /// Order no of node to be executed
        /// </summary>
        int OrderNumber { get; set; }
    }
}
