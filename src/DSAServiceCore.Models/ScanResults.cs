/*
 * Bundles one scan's time with its devices, catalog updates, messages and a page of install
 * history.
 */
using System;
using System.Collections.Generic;
using Intel.DSAService.Proxies;

namespace DSAServiceCore.Models
{
    public class ScanResults
    {
        public DateTime ScanTime;
        public List<Device> Devices;
        public List<CatalogUpdate> Updates;
        public List<CatalogMessage> Messages;
        public InstallHistoryPage InstallHistory;
    }
}
