/*
 * Compares the running service version with the catalog's latest and, when older, downloads the
 * catalog's installer into the data folder and starts it. IsLatest and Update both fetch a catalog
 * and share GetIsLatest, which compares the two strings as System.Version values. Update returns a
 * loose dictionary reporting the comparison and whether an installer process was started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DSARestService.ClientModels;
using DSAServiceCore.Controllers.Computer;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSAService.Proxies;

namespace DSARestService.ClientServices
{
    /// <summary>
    /// Compares this service with the catalog's latest DSA, and installs that one when it is newer
    /// </summary>
    public class SelfUpdate
    {
        private readonly BackendClient _backendClient = new BackendClient(new SettingsReadController());

        public Task<IsLatestResult> IsLatest()
        {
            return Task.Run(() => GetIsLatest(_backendClient.GetCatalog()));
        }

        public object Update(TelemetryRequestInitiator initiator)
        {
            Global.Logging.TraceInformation($"Self-update requested by {initiator}", GetType());
            var catalog = _backendClient.GetCatalog();
            var isLatest = GetIsLatest(catalog);
            // Begins as the process controller's failure code, so Started stays false unless an
            // installer is actually launched.
            var processId = (int)ErrorCode.ErrorCreatingTemporaryProcess;
            if (!isLatest.IsLatest)
            {
                var installerPath = Path.Combine(Common.DataFolder, Path.GetFileName(catalog.DsaInstallerUrl));
                // No progress callback and no cancellation; the call completes the download before
                // the installer starts.
                _backendClient.DownloadFile(catalog.DsaInstallerUrl, installerPath, null, CancellationToken.None);
                // Started with no arguments and not waited for.
                processId = ProcessController.GetInstance().StartProcess(installerPath, "");
            }

            return new Dictionary<string, object>
            {
                { "IsLatest", isLatest.IsLatest },
                { "Started", processId != (int)ErrorCode.ErrorCreatingTemporaryProcess },
                { "LatestVersion", isLatest.LatestVersion }
            };
        }

        private static IsLatestResult GetIsLatest(Catalog catalog)
        {
            return new IsLatestResult
            {
                CurrentVersion = Common.DsaVersionString,
                LatestVersion = catalog.LatestDsaVersion,
                IsLatest = new Version(Common.DsaVersionString) >= new Version(catalog.LatestDsaVersion)
            };
        }
    }
}
