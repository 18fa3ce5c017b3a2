using System;
using System.Collections.Generic;
using System.Diagnostics;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Enums;

namespace DSAServiceCore.Controllers.Computer
{
    /// <summary>
    /// Starts processes and keeps them, so that their exit codes can be read when they are waited for
    /// </summary>
    public class ProcessController
    {
        private static readonly ProcessController Instance = new ProcessController();
        private readonly Dictionary<int, Process> _processes = new Dictionary<int, Process>();

        public static ProcessController GetInstance()
        {
            return Instance;
        }

        public int StartProcess(string fileName, string arguments)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
                lock (_processes)
                {
                    _processes[process.Id] = process;
                }

                return process.Id;
            }
            catch (Exception e)
            {
                Global.Logging.TraceError($"Could not start {fileName}", e, GetType());
                return (int)ErrorCode.ErrorCreatingTemporaryProcess;
            }
        }

        /// <summary>
        /// Waits for a process: returns the exit code of one that this controller started, 0 for any other
        /// </summary>
        public int WaitForProcess(int processId)
        {
            if (processId == (int)ErrorCode.ErrorCreatingTemporaryProcess)
            {
                return processId;
            }

            Process process;
            lock (_processes)
            {
                if (_processes.TryGetValue(processId, out process))
                {
                    _processes.Remove(processId);
                }
            }

            if (process != null)
            {
                process.WaitForExit();
                return process.ExitCode;
            }

            try
            {
                Process.GetProcessById(processId).WaitForExit();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                // the process has already exited
            }

            return 0;
        }
    }
}
