/*
 * Holds install records in memory and mirrors them to a JSON file in the data folder, with all
 * access under one instance lock. Load must run before the first Add; otherwise an existing file
 * is overwritten with only the records added since. Add appends one record and rewrites the whole
 * file. Pages are read from memory, newest first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json;

namespace DSAServiceCore.Controllers
{
    /// <summary>
    /// The record of finished installs, kept in a JSON file in the data folder
    /// </summary>
    public class InstallHistoryController
    {
        private const string FILE_NAME = "InstallHistory.json";
        private readonly object _lock = new object();
        private List<InstallHistoryRecord> _records = new List<InstallHistoryRecord>();

        private static string FilePath => Path.Combine(Common.DataFolder, FILE_NAME);

        public void Load()
        {
            lock (_lock)
            {
                _records = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<List<InstallHistoryRecord>>(File.ReadAllText(FilePath))
                    : new List<InstallHistoryRecord>();
            }
        }

        public void Add(InstallHistoryRecord record)
        {
            lock (_lock)
            {
                _records.Add(record);
                Directory.CreateDirectory(Common.DataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_records, Formatting.Indented));
            }
        }

        public InstallHistoryPage GetInstallHistoryPage(string pageIndex, string pageSize)
        {
            // An unparsable value leaves 0, and a page size of 0 yields no records but still the
            // total count.
            int.TryParse(pageIndex, out var index);
            int.TryParse(pageSize, out var size);
            return GetPage(index, size);
        }

        /// <summary>
        /// A page of the records, newest first
        /// </summary>
        public InstallHistoryPage GetPage(int pageIndex, int pageSize)
        {
            lock (_lock)
            {
                return new InstallHistoryPage
                {
                    TotalCount = _records.Count,
                    Records = Enumerable.Reverse(_records).Skip(pageIndex * pageSize).Take(pageSize).ToList()
                };
            }
        }
    }
}
