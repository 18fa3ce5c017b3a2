/*
 * Starts background downloads of offered update packages by id and tracks each one's progress in
 * static maps shared by all instances. Start looks each id up in the latest scan results, records
 * a status and a cancellation source under the lock, then runs Run on the thread pool. Run writes
 * progress into the same status object that GetProgress hands out. Cancel only signals tokens, and
 * Install later finds a finished file through GetPackagePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DSARestService.ClientModels;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Session;
using Intel.DSA.CommonCore;
using Intel.DSAService.Proxies;

namespace DSARestService.ClientServices
{
    /// <summary>
    /// Downloads the packages of offered updates into the downloads folder; the state is shared by every instance
    /// </summary>
    public class Download
    {
        private static readonly object Lock = new object();
        /// <summary>
        /// Keyed by update id; starting an id again replaces its entry, so only the latest attempt
        /// is reported.
        /// </summary>
        private static readonly Dictionary<int, DownloadStatus> Statuses = new Dictionary<int, DownloadStatus>();
        /// <summary>
        /// Entries stay after a download ends; cancelling a finished one leaves its status
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<int, CancellationTokenSource> Cancellations = new Dictionary<int, CancellationTokenSource>();

        public static string GetPackagePath(CatalogUpdate update)
        {
            // Prefixing the id keeps two updates with the same file name apart, e.g. update 7
            // whose URL ends in driver.exe becomes 7_driver.exe in the downloads folder.
            return Path.Combine(new SettingsReadController().GetDownloadsDirectory(),
                $"{update.Id}_{Path.GetFileName(update.PackageUrl)}");
        }

        public Task Start(List<int> ids, bool fromIntegrationBridge)
        {
            // Ids are matched only against the last scan; with no scan yet, every id becomes
            // Failed.
            var offered = PersistentSession.GetInstance().LatestResults?.Updates ?? new List<CatalogUpdate>();
            foreach (var id in ids)
            {
                var update = offered.FirstOrDefault(u => u.Id == id);
                // An id missing from the offered updates is reported Failed at once and no
                // download is started.
                var status = new DownloadStatus { Id = id, State = update == null ? DownloadState.Failed : DownloadState.Queued };
                var cancellation = new CancellationTokenSource();
                lock (Lock)
                {
                    // Both maps are written under one lock, so GetProgress and Cancel see a status
                    // and its source together.
                    Statuses[id] = status;
                    Cancellations[id] = cancellation;
                }

                if (update != null)
                {
                    // Not awaited: Start returns before any bytes arrive, and failures show up
                    // only in the status.
                    Task.Run(() => Run(update, status, cancellation.Token));
                }
            }

            return Task.CompletedTask;
        }

        public Task<AllDownloadsStatus> GetProgress()
        {
            lock (Lock)
            {
                // The list holds the live status objects, so their fields can keep changing after
                // the lock is released.
                return Task.FromResult(new AllDownloadsStatus { Downloads = Statuses.Values.ToList() });
            }
        }

        /// <summary>
        /// Cancels one download, or all when id is null
        /// </summary>
        public Task<AllDownloadsStatus> Cancel(int? id)
        {
            lock (Lock)
            {
                // An unknown id matches nothing; a matched source is only signalled, and Run sets
                // Cancelled itself once the transfer stops.
                foreach (var cancellation in Cancellations.Where(c => id == null || c.Key == id))
                {
                    cancellation.Value.Cancel();
                }
            }

            // The returned statuses may still read Downloading until Run notices the token.
            return GetProgress();
        }

        private static void Run(CatalogUpdate update, DownloadStatus status, CancellationToken cancellationToken)
        {
            var path = GetPackagePath(update);
            try
            {
                // A download cancelled while still queued stops here and is reported Cancelled.
                cancellationToken.ThrowIfCancellationRequested();
                status.State = DownloadState.Downloading;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new BackendClient(new SettingsReadController()).DownloadFile(update.PackageUrl, path, (received, total) =>
                {
                    status.BytesDownloaded = received;
                    status.TotalBytes = total;
                    // Multiplying before dividing keeps whole percents, e.g. 512 of 2048 bytes
                    // gives 51200 / 2048 = 25; an unknown total of 0 shows 0.
                    status.Percent = total > 0 ? (int)(received * 100 / total) : 0;
                }, cancellationToken);
                // Set explicitly because, with an unknown total, the callback leaves Percent at 0.
                status.Percent = 100;
                status.State = DownloadState.Completed;
            }
            catch (Exception e)
            {
                // Removes any partial file so Install does not find a truncated package at
                // GetPackagePath.
                File.Delete(path);
                // Any exception after a cancel request counts as Cancelled; only the others are
                // logged as failures.
                status.State = cancellationToken.IsCancellationRequested ? DownloadState.Cancelled : DownloadState.Failed;
                if (status.State == DownloadState.Failed)
                {
                    Global.Logging.TraceError($"Download of update {update.Id} failed", e, typeof(Download));
                }
            }
        }
    }
}
