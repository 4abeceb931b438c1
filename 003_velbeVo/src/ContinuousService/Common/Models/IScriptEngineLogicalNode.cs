using velbeVo.ContinuousService.Common.ScriptEngine;
namespace velbeVo.ContinuousService.Common.Models
{
    /// <summary>
    /// Scipt engine logical node that contains method to determine 
    /// whether node actions to be taken further or not
    /// </summary>
    public interface IScriptEngineLogicalNode
    {
        /// <summary>
        /// Used to determine a script node action's to be further processed or not
        /// </summary>
        /// <param name="enquiry">Enquiry object</param>
        /// <param name="scriptContext">Script context</param>
        /// <returns>bool return value indicating TRUE or FALSE</returns>
        bool IsTrue(Dal.Models.Enquiry enquiry, ScriptContext scriptContext);
    }
}
