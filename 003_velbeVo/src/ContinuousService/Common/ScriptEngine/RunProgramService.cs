using velbeVo.ContinuousService.Common.Models;
using System;
using System.Xml;

namespace velbeVo.ContinuousService.Common.ScriptEngine
{
    using log4net;

    /// <summary>
    /// Holds the entry point for running a single program node; the method body performs no work,
    /// so calling it has no effect on the context or the callback.
    /// </summary>
    public class RunProgramService
    {
        /// <summary>
        /// Runs the program.
        /// </summary>
        /// <param name="xmlDocumentChildNode">The XML document child node.</param>
        /// <param name="scriptContext">The script context.</param>
        public void RunProgram(XmlNode xmlDocumentChildNode, ScriptContext scriptContext, Action<string> action)
        {
        }

    }
}
