/*
 * Shared values: the assembly version string, the data folder under the machine-wide application
 * data folder, and checks for each build kind.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class Common
    {
        public static string DsaVersionString => typeof(Common).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Every file store in this service writes under this folder; on Windows it sits under
        /// ProgramData.
        /// </summary>
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "DSA");

        /// <summary>
        /// Each check creates a new BuildKindController and so rereads the app setting on every
        /// call.
        /// </summary>
        public static bool IsProdBuild()
        {
            return new BuildKindController().GetBuildKind() == BuildKind.Prod;
        }

        public static bool IsBetaBuild()
        {
            return new BuildKindController().GetBuildKind() == BuildKind.Beta;
        }

        public static bool IsDevBuild()
        {
            return new BuildKindController().GetBuildKind() == BuildKind.Dev;
        }
    }
}
