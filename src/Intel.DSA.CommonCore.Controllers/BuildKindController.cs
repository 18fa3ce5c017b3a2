/*
 * Reads the build kind by enum name from the BuildKind app setting, falling back to Prod when the
 * setting is missing or unparsable.
 */
using System;
using System.Configuration;
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Controllers
{
    public class BuildKindController
    {
        public BuildKind GetBuildKind()
        {
            return Enum.TryParse(ConfigurationManager.AppSettings["BuildKind"], out BuildKind buildKind)
                ? buildKind
                : BuildKind.Prod;
        }
    }
}
