using System;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace DSAServiceCore.Controllers.Session
{
    public static class SessionController
    {
        /// <summary>
        /// The refreshes a build kind allows in 24 hours
        /// </summary>
        public static int GetDailyRefreshes(BuildKind buildKind)
        {
            switch (buildKind)
            {
                case BuildKind.Dev:
                    return 50;
                case BuildKind.Beta:
                    return 10;
                default:
                    return 5;
            }
        }

        /// <summary>
        /// The daily allowance less the refreshes of the 24 hours before now, never below 0
        /// </summary>
        public static int GetRemainingRefreshes(DateTime now, ISettingsRead settings, BuildKindController buildKindController)
        {
            var used = settings.GetRefreshTimes().Count(time => time > now.AddDays(-1) && time <= now);
            return Math.Max(0, GetDailyRefreshes(buildKindController.GetBuildKind()) - used);
        }
    }
}
