using velbeVo.ContinuousService.Common.ScriptEngine;
namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Flow runner Service, which takes the script context and runs the flow of nodes.
    /// </summary>   
    public interface IRunnerService
    {
        /// <summary>
        ///  Run flow of script context
        /// </summary>
        /// <param name="scriptEngineContext">Script engine context with list of nodes</param>
        void Run(ScriptEngineContext scriptEngineContext);



    }
}
