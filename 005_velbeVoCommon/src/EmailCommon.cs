using System;
using System.IO;

namespace velbeVo.Common
{
    public static class EmailCommon
    {
        /// <summary>
        /// Leaves a marker file beside the program (ErrorMarker.txt) with the time and the error, so
        /// that a failed mail run can be seen without reading the log. Each error is appended.
        /// </summary>
        public static void CreateMarkerFileOnError(Exception exception)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorMarker.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + exception + Environment.NewLine);
        }
    }
}
