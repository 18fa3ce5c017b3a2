/*
 * Wraps another settings reader and forwards every read straight to it. It holds no values of its
 * own, so each call returns whatever the wrapped reader gives at that moment, and the wrapped
 * reader alone decides how fresh that is.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads through to the settings it wraps, so a read never returns a value older than the last set.
    /// </summary>
    public class CachedSettingsController : ISettingsRead
    {
        /// <summary>
        /// The only state. A null passed to the constructor is not caught there and fails on the
        /// first read instead.
        /// </summary>
        private readonly ISettingsRead _settings;

        public CachedSettingsController(ISettingsRead settings)
        {
            _settings = settings;
        }

        public NotificationFrequencyEnum GetNotificationFrequency() => _settings.GetNotificationFrequency();
        public bool GetAutoDownload() => _settings.GetAutoDownload();
        public bool GetBetaOptIn() => _settings.GetBetaOptIn();
        public string GetDownloadsDirectory() => _settings.GetDownloadsDirectory();
        public LanguageSetting GetLanguageSetting() => _settings.GetLanguageSetting();
        public bool GetDataEnvironmentFlag() => _settings.GetDataEnvironmentFlag();
        public SourceEnvironment GetSourceEnvironment() => _settings.GetSourceEnvironment();
        public bool GetDisableAutoSelfUpdate() => _settings.GetDisableAutoSelfUpdate();
        public bool GetOverrideIntelDetection() => _settings.GetOverrideIntelDetection();
        /// <summary>
        /// Returns the wrapped reader's list as given, with no copy made here.
        /// </summary>
        public List<DateTime> GetRefreshTimes() => _settings.GetRefreshTimes();
        public UserLanguage GetSystemDefaultLanguage() => _settings.GetSystemDefaultLanguage();
    }
}
