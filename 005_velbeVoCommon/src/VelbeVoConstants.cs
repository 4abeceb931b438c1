using System.Configuration;

namespace velbeVo.Common
{
    /// <summary>
    /// Base addresses of the property data service, read from the host program's appSettings.
    /// </summary>
    public static class VelbeVoConstants
    {
        public static string TasUrl => ConfigurationManager.AppSettings["TasUrl"];

        public static string NewTasUrl => ConfigurationManager.AppSettings["NewTasUrl"];
    }
}
