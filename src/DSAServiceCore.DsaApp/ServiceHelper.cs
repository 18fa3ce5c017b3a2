/*
 * Each public method launches the helper executable named in app settings. It passes a verb and,
 * for some methods, one quoted argument, and returns whatever StartProcess returns.
 */
using System.Configuration;
using System.IO;
using DSAServiceCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;

namespace DSAServiceCore.DsaApp
{
    /// <summary>
    /// Starts the service helper, which acts in the signed-in user's session, and returns its process id
    /// </summary>
    public static class ServiceHelper
    {
        public static int OpenFolder(string path)
        {
            return Run("openfolder", path);
        }

        public static int OpenFolderDialog()
        {
            return Run("openfolderdialog");
        }

        public static int UpdateTrayLanguage()
        {
            return Run("updatetraylanguage");
        }

        public static int OpenIcip()
        {
            return Run("openicip", DcaHelper.DcaExecutablePath());
        }

        private static int Run(string verb, string argument = null)
        {
            // GetFullPath resolves a relative setting against the process's current directory.
            var helperPath = Path.GetFullPath(ConfigurationManager.AppSettings["ServiceHelperPath"]);
            // Example: OpenFolder(@"C:\a b") passes openfolder "C:\a b". The quotes keep a path
            // containing spaces as one argument.
            var arguments = argument == null ? verb : $"{verb} \"{argument}\"";
            return ProcessController.GetInstance().StartProcess(helperPath, arguments);
        }
    }
}
