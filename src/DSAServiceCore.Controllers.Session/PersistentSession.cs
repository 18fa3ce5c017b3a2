/*
 * Holds the service-wide latest scan, report language and system report in one singleton. The
 * three GetResults variants share GetResultsCommon and differ only in when a fresh scan runs: only
 * when none exists, on a refresh while the rolling allowance lasts, or always after an install. A
 * semaphore lets one request at a time rescan and set hidden flags. Each call returns a new
 * ScanResults that shares the cached lists and adds a page of install history. Scan matches
 * catalog updates to devices read from a JSON hardware file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Intel.DSAService.Proxies;
using Newtonsoft.Json;

namespace DSAServiceCore.Controllers.Session
{
    /// <summary>
    /// Keeps the latest scan and system report for the whole service
    /// </summary>
    public class PersistentSession
    {
        /// <summary>
        /// Created once when the class is first used; GetInstance returns this same object.
        /// </summary>
        private static readonly PersistentSession Instance = new PersistentSession();

        /// <summary>
        /// The resource names the report needs; SystemReportController looks up each of these keys.
        /// </summary>
        private static readonly string[] TranslationNames =
        {
            "Report_Title", "Report_Devices", "Report_Name", "Report_HardwareId", "Report_DriverVersion",
            "Report_Updates", "Report_NewVersion", "Report_NoUpdates", "Settings", "Settings_Header",
            "Settings_Language", "Settings_SourceEnvironment", "UnknownDeviceName", "UnknownVersion"
        };

        /// <summary>
        /// Allows one GetResultsCommon at a time, so scans and hidden-flag updates do not overlap.
        /// </summary>
        private readonly SemaphoreSlim _scanLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by every results request, so report translations follow the most recent caller's
        /// language.
        /// </summary>
        private UserLanguage _userLanguage;
        /// <summary>
        /// Written only through SetSystemReport and null until a report is stored; not guarded by
        /// the semaphore.
        /// </summary>
        private string _systemReport;

        public static PersistentSession GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Null until the first successful scan; Download and Install read its update list
        /// directly.
        /// </summary>
        public ScanResults LatestResults { get; private set; }

        public Task<ScanResults> GetResults(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            // Scans only when no results exist yet.
            return GetResultsCommon(userLanguage, historyPageSize, () => LatestResults == null);
        }

        public Task<ScanResults> GetResultsRefresh(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return GetResultsCommon(userLanguage, historyPageSize, () =>
            {
                var settings = new SettingsController();
                // With no refreshes left the cached results are reused, and a scan runs only if
                // there are none.
                if (SessionController.GetRemainingRefreshes(DateTime.UtcNow, settings, new BuildKindController()) <= 0)
                {
                    return LatestResults == null;
                }

                // The refresh is recorded before scanning, so it counts even if the scan then
                // throws.
                settings.AddRefreshTime(DateTime.UtcNow);
                return true;
            });
        }

        public Task<ScanResults> GetResultsAfterInstall(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            // Always rescans, so device driver versions are reread after an install.
            return GetResultsCommon(userLanguage, historyPageSize, () => true);
        }

        /// <summary>
        /// The report labels in the language of the latest request
        /// </summary>
        public Dictionary<string, string> GetSystemGatherTranslations()
        {
            // Uses the language stored by the last results request.
            var culture = Global.Localization.GetCultureInfo(_userLanguage);
            return TranslationNames.ToDictionary(name => name,
                name => DSARestService.Resources.Resources.ResourceManager.GetString(name, culture));
        }

        public string GetSystemReportTemplate()
        {
            // Reads the template embedded in this assembly by that exact name; if it is missing
            // the stream is null and the StreamReader constructor throws.
            using (var stream = GetType().Assembly.GetManifestResourceStream("SystemReportTemplate.html"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public string GetSystemReport()
        {
            return _systemReport;
        }

        public void SetSystemReport(string systemReport)
        {
            _systemReport = systemReport;
        }

        private async Task<ScanResults> GetResultsCommon(UserLanguage userLanguage, int historyPageSize, Func<bool> scanNeeded)
        {
            // Waits asynchronously without blocking a thread; the finally releases the semaphore
            // even when a scan throws.
            await _scanLock.WaitAsync();
            try
            {
                _userLanguage = userLanguage;
                // The predicate runs inside the lock, so one caller at a time checks and records
                // the refresh count.
                if (scanNeeded())
                {
                    // File and network reads run on the thread pool; if Scan throws, the previous
                    // results stay in place.
                    LatestResults = await Task.Run(() => Scan());
                }

                // Hidden flags are recomputed on every call, even without a new scan, so a change
                // to the hidden lists shows on the next call.
                var hiddenUpdates = new HiddenUpdatesController().GetHidden();
                foreach (var update in LatestResults.Updates)
                {
                    // Keys are update ids as strings; TryGetValue writes HiddenUntil straight into
                    // the update's field, leaving the default when not hidden.
                    update.Hidden = hiddenUpdates.TryGetValue(update.Id.ToString(), out update.HiddenUntil);
                }

                var hiddenMessages = new HiddenMessagesController().GetHidden();
                foreach (var message in LatestResults.Messages)
                {
                    // Message ids serve as keys directly, unlike the converted update ids above.
                    message.Hidden = hiddenMessages.TryGetValue(message.Id, out message.HiddenUntil);
                }

                // A new wrapper around the same cached lists, so callers share later hidden-flag
                // changes; only the history page is built per call.
                return new ScanResults
                {
                    ScanTime = LatestResults.ScanTime,
                    Devices = LatestResults.Devices,
                    Updates = LatestResults.Updates,
                    Messages = LatestResults.Messages,
                    InstallHistory = DsaApp.DsaApp.InstallHistory.GetPage(0, historyPageSize)
                };
            }
            finally
            {
                _scanLock.Release();
            }
        }

        /// <summary>
        /// Reads the devices and the backend catalog, and offers each update newer than a device's driver
        /// </summary>
        private static ScanResults Scan()
        {
            // The hardware file path comes from app settings and is resolved against the current
            // directory when relative.
            var devices = JsonConvert.DeserializeObject<List<Device>>(
                File.ReadAllText(Path.GetFullPath(ConfigurationManager.AppSettings["HardwarePath"])));
            var catalog = new BackendClient(new SettingsReadController()).GetCatalog();

            var updates = new List<CatalogUpdate>();
            // Each catalog update is offered at most once, for the first device whose hardware id
            // matches ignoring case and whose driver is older.
            foreach (var update in catalog.Updates)
            {
                var device = devices.FirstOrDefault(d => update.HardwareIds.Contains(d.HardwareId, StringComparer.OrdinalIgnoreCase)
                                                         && IsNewer(update.Version, d.DriverVersion));
                if (device != null)
                {
                    // The matched device's name and version are written onto the catalog object
                    // itself.
                    update.DeviceName = device.Name;
                    update.InstalledVersion = device.DriverVersion;
                    updates.Add(update);
                }
            }

            return new ScanResults
            {
                ScanTime = DateTime.UtcNow,
                Devices = devices,
                Updates = updates,
                Messages = catalog.Messages
            };
        }

        /// <summary>
        /// Both strings must parse as System.Version; an unparsable or null one means not newer.
        /// Parts compare numerically in order, e.g. 2.1 is newer than 2.0.5.
        /// </summary>
        private static bool IsNewer(string version, string installedVersion)
        {
            return Version.TryParse(version, out var offered) && Version.TryParse(installedVersion, out var installed)
                                                              && offered > installed;
        }
    }
}
