/*
 * Keeps a JSON map from item id to the end of its hiding in a file in the data folder. A null end
 * means the item stays hidden until it is shown again. Every call loads the whole file afresh
 * under one lock, so no map is held in memory between calls. SetHiddenStatus checks its string
 * inputs, adds or removes one entry and rewrites the whole file. GetHidden leaves out entries
 * whose end has passed but does not remove them from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json;

namespace DSAServiceCore.Controllers
{
    /// <summary>
    /// Hidden states of items, each with the end of its hiding (none: until shown again), kept in the data folder
    /// </summary>
    public abstract class HiddenStatusController
    {
        /// <summary>
        /// Static, so a single lock serializes every instance of every subclass, whichever file
        /// each one uses.
        /// </summary>
        private static readonly object Lock = new object();
        private readonly string _fileName;

        protected HiddenStatusController(string fileName)
        {
            _fileName = fileName;
        }

        private string FilePath => Path.Combine(Common.DataFolder, _fileName);

        /// <summary>
        /// The items hidden now, with the end of their hiding
        /// </summary>
        public Dictionary<string, DateTime?> GetHidden()
        {
            lock (Lock)
            {
                // Expired entries are only filtered out here, not deleted. For example, an entry
                // ending yesterday is dropped from the result, while a null entry is kept.
                return Load().Where(item => item.Value == null || item.Value > DateTime.Now)
                    .ToDictionary(item => item.Key, item => item.Value);
            }
        }

        protected int SetHiddenStatus(string id, string hidden, string duration, out DateTime? hiddenUntil)
        {
            hiddenUntil = null;
            // hidden must parse as true or false, and duration as a whole number of days that is 0
            // or more. Input such as "-1" or "abc" returns InvalidParameters before the file is
            // touched.
            if (string.IsNullOrEmpty(id) || !bool.TryParse(hidden, out var isHidden) ||
                !int.TryParse(duration, out var days) || days < 0)
            {
                return (int)ErrorCode.InvalidParameters;
            }

            lock (Lock)
            {
                var items = Load();
                if (isHidden)
                {
                    // For example, days 7 stores now plus seven days, while days 0 stores null.
                    // When showing an item, days is parsed but not used.
                    hiddenUntil = days == 0 ? (DateTime?)null : DateTime.Now.AddDays(days);
                    items[id] = hiddenUntil;
                }
                else
                {
                    items.Remove(id);
                }

                // Needed before the first write; it does nothing when the folder already exists.
                Directory.CreateDirectory(Common.DataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(items, Formatting.Indented));
            }

            return (int)ErrorCode.Success;
        }

        private Dictionary<string, DateTime?> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, DateTime?>>(File.ReadAllText(FilePath))
                : new Dictionary<string, DateTime?>();
        }
    }
}
