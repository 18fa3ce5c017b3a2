/*
 * Resolves the executable path from app settings to a full path and reports whether a file exists
 * there.
 */
using System.Configuration;
using System.IO;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class DcaHelper
    {
        public static string DcaExecutablePath()
        {
            return Path.GetFullPath(ConfigurationManager.AppSettings["DcaExecutablePath"]);
        }

        public static bool IsDcaAvailable()
        {
            return File.Exists(DcaExecutablePath());
        }
    }
}
