/*
 * Reads and writes the service settings as values under one HKLM registry key, falling back to a
 * default when a value is missing. Booleans are stored as the integers 1 or 0, enums as their
 * names, and refresh times as a semicolon list of UTC tick counts. AddRefreshTime and
 * GetRefreshTimes keep a rolling one-day history that PersistentSession extends on each allowed
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DSAServiceCore.Interfaces;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Microsoft.Win32;

namespace DSAServiceCore.Controllers.Computer
{
    /// <summary>
    /// The service settings, kept under HKLM SOFTWARE\Intel\DSA, with their defaults when unset.
    /// </summary>
    public class SettingsController : ISettings
    {
        private const string SETTINGS_PATH = @"SOFTWARE\Intel\DSA";
        private const string REFRESH_TIMES = "RefreshTimes";

        /// <summary>
        /// Enum getters fall back to the given default and boolean ones to false when the value is
        /// absent.
        /// </summary>
        public NotificationFrequencyEnum GetNotificationFrequency() => GetEnum("NotificationFrequency", NotificationFrequencyEnum.Daily);
        public bool GetAutoDownload() => GetBool("AutoDownload");
        public bool GetBetaOptIn() => GetBool("BetaOptIn");
        public LanguageSetting GetLanguageSetting() => GetEnum("LanguageSetting", LanguageSetting.SystemDefault);
        public bool GetDataEnvironmentFlag() => GetBool("DataEnvironmentFlag");
        public SourceEnvironment GetSourceEnvironment() => GetEnum("SourceEnvironment", SourceEnvironment.Production);
        public bool GetDisableAutoSelfUpdate() => GetBool("DisableAutoSelfUpdate");
        public bool GetOverrideIntelDetection() => GetBool("OverrideIntelDetection");

        public string GetDownloadsDirectory()
        {
            // Without a DownloadsDirectory value, packages go to a Downloads folder under the data
            // folder.
            return Global.Registry.GetStringValue(RegistryHive.LocalMachine, SETTINGS_PATH, "DownloadsDirectory",
                Path.Combine(Common.DataFolder, "Downloads"));
        }

        public List<DateTime> GetRefreshTimes()
        {
            var value = Global.Registry.GetStringValue(RegistryHive.LocalMachine, SETTINGS_PATH, REFRESH_TIMES, "");
            // Empty entries are skipped, so an unset value gives an empty list; a non-numeric
            // entry makes long.Parse throw.
            return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(ticks => new DateTime(long.Parse(ticks), DateTimeKind.Utc))
                .ToList();
        }

        public UserLanguage GetSystemDefaultLanguage()
        {
            return Global.Localization.GetUserLanguageFromCulture(CultureInfo.InstalledUICulture);
        }

        /// <summary>
        /// Enums are saved by name, matching how GetEnum parses them back.
        /// </summary>
        public void SetNotificationFrequency(NotificationFrequencyEnum notificationFrequency) => SetString("NotificationFrequency", notificationFrequency.ToString());
        public void SetAutoDownload(bool autoDownload) => SetBool("AutoDownload", autoDownload);
        public void SetBetaOptIn(bool betaOptIn) => SetBool("BetaOptIn", betaOptIn);
        public void SetLanguageSetting(LanguageSetting languageSetting) => SetString("LanguageSetting", languageSetting.ToString());
        public void SetSourceEnvironment(SourceEnvironment sourceEnvironment) => SetString("SourceEnvironment", sourceEnvironment.ToString());
        public void SetOverrideIntelDetection(bool overrideIntelDetection) => SetBool("OverrideIntelDetection", overrideIntelDetection);

        /// <summary>
        /// Records a refresh, keeping only those of the 24 hours before it
        /// </summary>
        public void AddRefreshTime(DateTime refreshTime)
        {
            // Keeps times strictly later than one day before the new time, e.g. adding 12:00 drops
            // an entry at exactly 12:00 the day before; the new time is appended last.
            var times = GetRefreshTimes().Where(time => time > refreshTime.AddDays(-1)).ToList();
            times.Add(refreshTime);
            // Only ticks are stored and GetRefreshTimes reads them back as UTC, so callers must
            // pass UTC times for them to round-trip unchanged.
            SetString(REFRESH_TIMES, string.Join(";", times.Select(time => time.Ticks)));
        }

        private static bool GetBool(string name)
        {
            // Only exactly 1 reads as true; 0, a missing value or any other number is false.
            return Global.Registry.GetIntValue(RegistryHive.LocalMachine, SETTINGS_PATH, name, 0) == 1;
        }

        private static T GetEnum<T>(string name, T defaultValue) where T : struct
        {
            var value = Global.Registry.GetStringValue(RegistryHive.LocalMachine, SETTINGS_PATH, name, null);
            // A null or unknown name fails parsing and yields the default; Enum.TryParse also
            // accepts numeric strings.
            return Enum.TryParse(value, out T result) ? result : defaultValue;
        }

        private static void SetBool(string name, bool value)
        {
            Global.Registry.SetIntvalue(RegistryHive.LocalMachine, SETTINGS_PATH, name, value ? 1 : 0);
        }

        private static void SetString(string name, string value)
        {
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SETTINGS_PATH, name, value);
        }
    }
}
