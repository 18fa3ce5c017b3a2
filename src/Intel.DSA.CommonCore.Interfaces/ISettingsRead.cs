/*
 * Read-only access to the service settings: notification frequency, download and language choices,
 * the source environment and its flag, self-update and detection overrides, the system default
 * language, and the past refresh times that are counted against the daily allowance.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ISettingsRead
    {
        NotificationFrequencyEnum GetNotificationFrequency();
        bool GetAutoDownload();
        bool GetBetaOptIn();
        string GetDownloadsDirectory();
        LanguageSetting GetLanguageSetting();
        bool GetDataEnvironmentFlag();
        SourceEnvironment GetSourceEnvironment();
        bool GetDisableAutoSelfUpdate();
        bool GetOverrideIntelDetection();
        List<DateTime> GetRefreshTimes();
        UserLanguage GetSystemDefaultLanguage();
    }
}
