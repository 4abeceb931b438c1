using System;
using log4net;
using log4net.Config;
using Newtonsoft.Json;

namespace velbeVo.Common
{
    /// <summary>
    /// One log for every part of the program, written through log4net as the host program's config
    /// file (its log4net section) sets it up.
    /// </summary>
    public static class LoggingManager
    {
        private static readonly ILog Log;

        static LoggingManager()
        {
            XmlConfigurator.Configure();
            Log = LogManager.GetLogger("velbeVo");
        }

        public static void Info(string message) => Log.Info(message);

        public static void Debug(string message) => Log.Debug(message);

        public static void Error(string message) => Log.Error(message);

        public static void Error(Exception exception) => Log.Error(exception?.Message, exception);

        /// <summary>
        /// Logs the object's public state as indented JSON.
        /// </summary>
        public static void PrintObject(object value)
        {
            Log.Info(JsonConvert.SerializeObject(value, Formatting.Indented,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }
    }
}
