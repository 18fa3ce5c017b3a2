/*
 * Holds a catalog's latest version string, installer URL, and its lists of updates and messages.
 */
using System.Collections.Generic;

namespace Intel.DSAService.Proxies
{
    public class Catalog
    {
        public string LatestDsaVersion;
        public string DsaInstallerUrl;
        public List<CatalogUpdate> Updates;
        public List<CatalogMessage> Messages;
    }
}
