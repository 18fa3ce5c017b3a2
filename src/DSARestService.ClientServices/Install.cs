/*
 * Queues installs of downloaded update packages and runs them one at a time on a single background
 * worker, with state in static fields shared by all instances. Start refuses when a pending reboot
 * is flagged, otherwise appends ids to Queue and starts RunQueue if no worker is running. RunQueue
 * takes items under the lock, runs each package outside it and records the outcome. Cancel only
 * removes items not yet taken, and every run, whatever its result, is added to the install
 * history.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DSARestService.ClientModels;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore;
using Microsoft.Win32;

namespace DSARestService.ClientServices
{
    /// <summary>
    /// Runs the downloaded packages of offered updates one after another; the state is shared by every instance
    /// </summary>
    public class Install
    {
        /// <summary>
        /// Only the presence of this servicing key is checked; its values are not read.
        /// </summary>
        private const string REBOOT_PENDING_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
        private static readonly object Lock = new object();
        private static readonly Dictionary<int, InstallState> Statuses = new Dictionary<int, InstallState>();
        /// <summary>
        /// A list, so items keep their order and the same id can be queued more than once.
        /// </summary>
        private static readonly List<KeyValuePair<int, InstallMode>> Queue = new List<KeyValuePair<int, InstallMode>>();
        /// <summary>
        /// True while a RunQueue worker exists; read and written only under Lock, which keeps it to
        /// one worker.
        /// </summary>
        private static bool _running;

        public Task Start(List<int> ids, InstallMode mode, bool fromIntegrationBridge)
        {
            // Checked before anything is queued, so the throw leaves the queue untouched.
            if (Global.Registry.KeyExists(RegistryHive.LocalMachine, REBOOT_PENDING_PATH))
            {
                throw new RebootRequiredException();
            }

            lock (Lock)
            {
                foreach (var id in ids)
                {
                    // Queuing an id again resets its reported state, even one already Installed.
                    Statuses[id] = InstallState.Queued;
                    Queue.Add(new KeyValuePair<int, InstallMode>(id, mode));
                }

                // Set under the same lock that RunQueue uses to clear it, so ids added while the
                // worker is finishing either get taken by it or start a new worker.
                if (!_running)
                {
                    _running = true;
                    Task.Run(() => RunQueue());
                }
            }

            return Task.CompletedTask;
        }

        public Task<Dictionary<string, object>> GetProgress()
        {
            lock (Lock)
            {
                // Keys and states become strings, e.g. { "12": "Installing" }, copied while the
                // lock is held.
                return Task.FromResult(Statuses.ToDictionary(status => status.Key.ToString(), status => (object)status.Value.ToString()));
            }
        }

        /// <summary>
        /// Removes one queued install, or all when id is null
        /// </summary>
        public Task<Dictionary<string, object>> Cancel(int? id)
        {
            lock (Lock)
            {
                // Marks matching queued items Cancelled; the item already Installing is no longer
                // in Queue and runs on.
                foreach (var queued in Queue.Where(q => id == null || q.Key == id))
                {
                    Statuses[queued.Key] = InstallState.Cancelled;
                }

                // Same predicate as above, so exactly the items just marked are removed.
                Queue.RemoveAll(q => id == null || q.Key == id);
            }

            return GetProgress();
        }

        private static void RunQueue()
        {
            while (true)
            {
                KeyValuePair<int, InstallMode> next;
                lock (Lock)
                {
                    // Clearing the flag and returning inside the lock is what lets a later Start
                    // launch a new worker.
                    if (Queue.Count == 0)
                    {
                        _running = false;
                        return;
                    }

                    next = Queue[0];
                    // Taken from the head so items run in the order they were queued.
                    Queue.RemoveAt(0);
                    Statuses[next.Key] = InstallState.Installing;
                }

                // Runs outside the lock so progress and cancel calls are not blocked by a long
                // install.
                var state = RunPackage(next.Key, next.Value);
                lock (Lock)
                {
                    Statuses[next.Key] = state;
                }
            }
        }

        private static InstallState RunPackage(int id, InstallMode mode)
        {
            // The update is looked up in the latest scan when it runs, not when it was queued;
            // with no scan it is null.
            var update = PersistentSession.GetInstance().LatestResults?.Updates.FirstOrDefault(u => u.Id == id);
            var packagePath = update == null ? null : Download.GetPackagePath(update);
            var state = InstallState.Failed;
            // A null path, from an id missing in the scan, makes File.Exists false, so the result
            // stays Failed.
            if (File.Exists(packagePath))
            {
                var processController = ProcessController.GetInstance();
                var processId = processController.StartProcess(packagePath,
                    mode == InstallMode.Silent ? update.SilentArguments : update.InstallArguments);
                // Only exit code 0 counts as Installed.
                state = processController.WaitForProcess(processId) == 0 ? InstallState.Installed : InstallState.Failed;
            }

            // Every attempt, a missing package included, is recorded; name and version are null
            // when the update is not in the scan.
            DSAServiceCore.DsaApp.DsaApp.InstallHistory.Add(new InstallHistoryRecord
            {
                UpdateId = id,
                Name = update?.Name,
                Version = update?.Version,
                Status = state.ToString(),
                Date = System.DateTime.UtcNow
            });
            return state;
        }
    }
}
