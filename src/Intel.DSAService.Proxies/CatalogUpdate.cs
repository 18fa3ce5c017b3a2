/*
 * Describes one catalog update: its id, name, version, package URL and install argument strings,
 * plus fields a scan fills in for a matched device.
 */
using System;
using System.Collections.Generic;

namespace Intel.DSAService.Proxies
{
    public class CatalogUpdate
    {
        public int Id;
        public string Name;
        public string Version;
        /// <summary>
        /// Several hardware ids can be listed for one update.
        /// </summary>
        public List<string> HardwareIds;
        public string PackageUrl;
        public string InstallArguments;
        public string SilentArguments;

        // Set by a scan
        public string DeviceName;
        public string InstalledVersion;
        public bool Hidden;
        public DateTime? HiddenUntil;
    }
}
