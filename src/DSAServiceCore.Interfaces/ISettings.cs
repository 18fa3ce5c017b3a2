/*
 * Adds setters for six of the readable values, plus AddRefreshTime for recording a refresh moment.
 * The other readable values, such as the downloads directory, have no setter here.
 */
using System;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace DSAServiceCore.Interfaces
{
    public interface ISettings : ISettingsRead
    {
        void SetNotificationFrequency(NotificationFrequencyEnum notificationFrequency);
        void SetAutoDownload(bool autoDownload);
        void SetBetaOptIn(bool betaOptIn);
        void SetLanguageSetting(LanguageSetting languageSetting);
        void SetSourceEnvironment(SourceEnvironment sourceEnvironment);
        void SetOverrideIntelDetection(bool overrideIntelDetection);
        void AddRefreshTime(DateTime refreshTime);
    }
}
