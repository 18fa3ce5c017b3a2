/*
 * Drives the detect endpoint through the shared service: which updates are offered, when a
 * language is needed, how refresh scans use up the daily allowance, and what a saved report holds.
 * The refresh test clears and then writes the RefreshTimes registry value itself, so its counts
 * start from a known state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class DetectTests
    {
        private const string DETECT = "v1/detect/getproductsanddownloads";
        private readonly ServiceFixture _service;

        public DetectTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task DetectOffersOnlyUpdatesNewerThanTheDrivers()
        {
            // The afterinstall variant is the scan the other test classes also use to get updates
            // 1 and 2 offered.
            var (status, results) = await _service.Get(DETECT + "afterinstall?language=en&country=us&pagesize=5");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(3, results["Devices"].Count());
            // 31.0.101.5000 is newer than 31.0.101.999; update 3 has the installed version
            Assert.Equal(new[] { 1, 2 }, results["Updates"].Select(update => (int)update["Id"]));
            Assert.Equal("m1", (string)results["Messages"][0]["Id"]);
            Assert.NotNull(results["InstallHistory"]["TotalCount"]);
            // A Prod build (the committed config) saves no results in the log folder
            Assert.False(File.Exists(Path.Combine(Common.DataFolder, "detect-getproductsanddownloadsafterinstall.json")));
        }

        [Fact]
        public async Task DetectNeedsALanguageUnlessFromTheIntegrationBridge()
        {
            // Without the integration bridge header a missing language is a bad request; with the
            // header even a call with no query at all succeeds.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get(DETECT + "?country=us")).Status);
            Assert.Equal(HttpStatusCode.OK, (await _service.Get(DETECT, true)).Status);
        }

        [Fact]
        public async Task RefreshesAreCountedAgainstTheDailyAllowance()
        {
            // Deleting the value (false: no error if it is absent) resets the count, and 5 is the
            // default case of GetDailyRefreshes, so the service is expected to run as neither a
            // Dev nor a Beta build.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intel\DSA").DeleteValue("RefreshTimes", false);
            Assert.Equal(5, await GetRemainingRefreshes());

            // A plain scan and then a refresh: the refresh must rescan, giving a later ScanTime,
            // and use one refresh, 5 - 1 = 4.
            var before = (DateTime)(await _service.Get(DETECT + "?language=en&country=us")).Response["ScanTime"];
            var refreshed = (DateTime)(await _service.Get(DETECT + "refresh?language=en&country=us")).Response["ScanTime"];
            Assert.True(refreshed > before);
            Assert.Equal(4, await GetRemainingRefreshes());

            // An afterinstall scan does not count against the allowance, so 4 remain.
            await _service.Get(DETECT + "afterinstall?language=en&country=us");
            Assert.Equal(4, await GetRemainingRefreshes());

            // Ten refreshes in the last day, one older: none remain, and a refresh gives the latest results
            var now = DateTime.UtcNow;
            // Times now, now - 1 h … now - 9 h fall in the last day and now - 2 days does not, so
            // 10 are counted and Math.Max(0, 5 - 10) gives 0; the value is ticks joined by ';'.
            var times = Enumerable.Range(0, 10).Select(i => now.AddHours(-i)).Append(now.AddDays(-2));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\DSA", "RefreshTimes", string.Join(";", times.Select(time => time.Ticks)));
            Assert.Equal(0, await GetRemainingRefreshes());
            // With none left, a refresh answers the latest results instead of scanning, so its
            // ScanTime equals that of the scan just before.
            var latest = (DateTime)(await _service.Get(DETECT + "?language=en&country=us")).Response["ScanTime"];
            Assert.Equal(latest, (DateTime)(await _service.Get(DETECT + "refresh?language=en&country=us")).Response["ScanTime"]);
        }

        [Fact]
        public async Task ReportHoldsTheScanInTheRequestLanguage()
        {
            // A French scan first, so that the saved report holds French text and this scan's
            // device and driver version.
            await _service.Get(DETECT + "afterinstall?language=fr&country=fr");

            var report = (string)(await _service.Post("v1/report/save")).Response;
            Assert.Contains("Rapport système", report);
            Assert.Contains("Intel(R) Iris(R) Xe Graphics", report);
            Assert.Contains("31.0.101.5000", report);
            Assert.Contains("NotificationFrequency", report);
        }

        /// <summary>
        /// Reads RemainingRefreshes from the settings endpoint rather than computing it in the
        /// test.
        /// </summary>
        private async Task<int> GetRemainingRefreshes()
        {
            return (int)(await _service.Get("v1/settings/remainingrefreshes")).Response["RemainingRefreshes"];
        }
    }
}
