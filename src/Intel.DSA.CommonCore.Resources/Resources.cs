/*
 * Looks up the DsaUrl and DsaBetaUrl strings in the embedded resource set on each access, using
 * the current UI culture. Either string is null if it is absent.
 */
using System.Resources;

namespace Intel.DSA.CommonCore.Resources
{
    public static class Resources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("Intel.DSA.CommonCore.Resources.Resources", typeof(Resources).Assembly);

        public static string DsaUrl => ResourceManager.GetString("DsaUrl");

        public static string DsaBetaUrl => ResourceManager.GetString("DsaBetaUrl");
    }
}
