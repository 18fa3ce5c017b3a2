/*
 * Appends timestamped lines to a log file in the data folder, one line per call. Each line carries
 * the level, the full name of the source type and the message. Writes are serialized by a
 * per-instance lock, so two instances can interleave.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers
{
    public class LoggingController : ILogging
    {
        private const string LOG_FILE_NAME = "DSAService.log";
        private readonly object _lock = new object();

        public void TraceInformation(string message, Type source)
        {
            WriteLine("INFO", message, source);
        }

        public void TraceError(Exception exception, Type source)
        {
            // Exception.ToString includes the type, the message, inner exceptions and the stack
            // trace.
            WriteLine("ERROR", exception.ToString(), source);
        }

        public void TraceError(string message, Type source)
        {
            WriteLine("ERROR", message, source);
        }

        public void TraceError(string message, Exception exception, Type source)
        {
            WriteLine("ERROR", message + ": " + exception, source);
        }

        public void SaveLogFile(string content, string fileName)
        {
            Directory.CreateDirectory(Common.DataFolder);
            // Writes a whole separate file, replacing any file of that name, and does so without
            // taking the lock.
            File.WriteAllText(Path.Combine(Common.DataFolder, fileName), content);
        }

        private void WriteLine(string level, string message, Type source)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Common.DataFolder);
                File.AppendAllText(Path.Combine(Common.DataFolder, LOG_FILE_NAME),
                    $"{DateTime.Now:O} {level} {source?.FullName}: {message}{Environment.NewLine}");
            }
        }
    }
}
