/*
 * Fetches scan results about products and downloads and produces an HTML system report from them.
 * The three public methods differ only in which PersistentSession results method they hand to the
 * shared helper: plain, refresh or after-install. The helper sets the thread culture from the
 * user's language, awaits the chosen fetch, generates the report with the session's translations
 * and template, and returns the same results.
 */
using DSAServiceCore.Controllers.Session;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using System;
using System.Threading.Tasks;
using DSAServiceCore.Models;
using DSAServiceCore.Controllers.Computer;

namespace DSARestService
{
    public class Detect : LoggingBaseClass
    {
        public async Task<ScanResults> GetProductsAndDownloads(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResults);
        }

        public async Task<ScanResults> GetProductsAndDownloadsRefresh(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResultsRefresh);
        }

        public async Task<ScanResults> GetProductsAndDownloadsAfterInstall(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResultsAfterInstall);
        }

        private async Task<ScanResults> GetProductsAndDownloadsCommon(UserLanguage userLanguage, int historyPageSize,
            bool fromIntegrationBridge, Func<UserLanguage, int, bool, Task<ScanResults>> getResults)
        {
            Intel.DSA.CommonCore.Global.Localization
                .SetThreadCulture(
                    userLanguage);
            // The report is generated only after the results arrive, and a failure in either the
            // fetch or the report propagates to the caller with no results returned.
            var scanResults = await getResults(userLanguage, historyPageSize, fromIntegrationBridge);
            new SystemReportController(new SettingsController(), PersistentSession.GetInstance().GetSystemGatherTranslations()).GenerateReport(scanResults, userLanguage,
                PersistentSession.GetInstance().GetSystemReportTemplate(), SystemReportOutputType.Html);
            return scanResults;
        }
    }
}
