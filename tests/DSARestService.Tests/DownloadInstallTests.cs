/*
 * Exercises download, cancel and install through the REST API, checking files on disk and the
 * install history. Most tests scan first and post the ids of updates it offers; DownloadUpdates
 * brings packages 1 and 2 to Completed before any install. Progress is polled with the fixture's
 * WaitFor and the assertions run on its last answer, so a state that never comes shows up as a
 * failed assertion after about 20 seconds.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class DownloadInstallTests
    {
        private const string SCAN = "v1/detect/getproductsanddownloadsafterinstall?language=en&country=us";
        private const string DOWNLOAD_PROGRESS = "v1/download/progress";
        private const string INSTALL_PROGRESS = "v1/install/progress";
        private readonly ServiceFixture _service;

        public DownloadInstallTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task DownloadFetchesTheOfferedPackagesIntoTheDownloadsFolder()
        {
            await _service.Get(SCAN);
            // Id 42 is not among the offered updates, and the test expects it to fail while id 1
            // downloads.
            Assert.Equal(HttpStatusCode.OK, (await _service.Post("v1/download", "{\"ids\":[1,42]}")).Status);

            var progress = await _service.WaitFor(DOWNLOAD_PROGRESS, p => DownloadState(p, 1) == "Completed");
            Assert.Equal("Completed", DownloadState(progress, 1));
            // Read from the same answer in which 1 completed, so 42 must have failed by then.
            Assert.Equal("Failed", DownloadState(progress, 42));
            // The stored package must be byte for byte the one served from the stub backend
            // folder.
            Assert.Equal(File.ReadAllBytes("stubs/backend/packages/Installer.exe"), File.ReadAllBytes(PackagePath(1, "Installer.exe")));
        }

        [Fact]
        public async Task CancelStopsARunningDownload()
        {
            // Id 7 and its file slow.bin are used only inside this StagingBackend scope.
            using (new StagingBackend())
            {
                await _service.Get(SCAN);
                await _service.Post("v1/download", "{\"ids\":[7]}");
                // Waiting for bytes to arrive makes the cancel hit a running download, not a
                // queued one.
                await _service.WaitFor(DOWNLOAD_PROGRESS, p => (long)Download(p, 7)["BytesDownloaded"] > 0);

                // Cancelling id 3 must leave download 7 running; only the cancel with id -1 is
                // expected to stop it.
                await _service.Post("v1/download/cancel", "{\"id\":3}");
                Assert.Equal("Downloading", DownloadState((await _service.Get(DOWNLOAD_PROGRESS)).Response, 7));
                await _service.Post("v1/download/cancel", "{\"id\":-1}");
                Assert.Equal("Cancelled", DownloadState(await _service.WaitFor(DOWNLOAD_PROGRESS, p => DownloadState(p, 7) == "Cancelled"), 7));
                // A cancelled download leaves no partial package behind.
                Assert.False(File.Exists(PackagePath(7, "slow.bin")));
            }

            // An empty body is refused with a bad request.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Post("v1/download/cancel")).Status);
        }

        [Fact]
        public async Task InstallRunsTheDownloadedPackagesAndRecordsThem()
        {
            await DownloadUpdates();
            // The count from before is kept because earlier tests may already have recorded
            // installs.
            var before = (int)(await _service.Get("v1/installhistory/getpage?pageindex=0&pagesize=10")).Response["TotalCount"];

            Assert.Equal(HttpStatusCode.OK, (await _service.Post("v1/install", "{\"ids\":[1,2]}")).Status);
            // Polls until update 2 fails; by then update 1 must show Installed in the same answer.
            var progress = await _service.WaitFor(INSTALL_PROGRESS, p => (string)p["2"] == "Failed");
            Assert.Equal("Installed", (string)progress["1"]);
            Assert.Equal("Failed", (string)progress["2"]); // its package exits 3

            var history = (await _service.Get("v1/installhistory/getpage?pageindex=0&pagesize=1")).Response;
            // Both the success and the failure add a record; a page of size 1 holds update 2, the
            // most recent.
            Assert.Equal(before + 2, (int)history["TotalCount"]);
            Assert.Equal(2, (int)history["Records"].Single()["UpdateId"]);
            // A page request without pagesize is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get("v1/installhistory/getpage?pageindex=0")).Status);
        }

        [Fact]
        public async Task InstallFailsWithoutThePackageAndCancelRemovesQueuedInstalls()
        {
            await DownloadUpdates();
            // Package 1 is removed after downloading, so only its install step can fail.
            File.Delete(PackagePath(1, "Installer.exe"));

            // Queuing 2 before 1 keeps 1 waiting, so the cancel finds it queued and its state
            // reads Cancelled at once, without polling.
            await _service.Post("v1/install", "{\"ids\":[2,1]}");
            await _service.Post("v1/install/cancel", "{\"id\":1}");
            Assert.Equal("Cancelled", (string)(await _service.Get(INSTALL_PROGRESS)).Response["1"]);

            // Its package would install, but it is not downloaded
            await _service.Post("v1/install", "{\"ids\":[1]}");
            // Installing 1 again fails because its package file is gone.
            Assert.Equal("Failed", (string)(await _service.WaitFor(INSTALL_PROGRESS, p => (string)p["1"] == "Failed"))["1"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Post("v1/install/cancel")).Status);
        }

        [Fact]
        public async Task InstallIsRefusedWhileARebootIsPending()
        {
            // Creating this key makes install answer errorCode 1; the finally block deletes it so
            // later tests in the shared service can install.
            const string rebootPending = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
            Registry.LocalMachine.CreateSubKey(rebootPending).Close();
            try
            {
                Assert.Equal(1, (int)(await _service.Post("v1/install", "{\"ids\":[1]}")).Response["errorCode"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(rebootPending);
            }
        }

        private async Task DownloadUpdates()
        {
            await _service.Get(SCAN);
            await _service.Post("v1/download", "{\"ids\":[1,2]}");
            await _service.WaitFor(DOWNLOAD_PROGRESS, p => DownloadState(p, 1) == "Completed" && DownloadState(p, 2) == "Completed");
        }

        private static string PackagePath(int id, string fileName)
        {
            // For id 1 and Installer.exe this gives DataFolder\Downloads\1_Installer.exe.
            return Path.Combine(Common.DataFolder, "Downloads", $"{id}_{fileName}");
        }

        private static JToken Download(JToken progress, int id)
        {
            // Returns null when the id is not listed yet.
            return progress["Downloads"].FirstOrDefault(download => (int)download["Id"] == id);
        }

        private static string DownloadState(JToken progress, int id)
        {
            // The ?. turns a missing download into a null state, so WaitFor predicates keep
            // polling instead of throwing.
            return (string)Download(progress, id)?["State"];
        }
    }
}
