/*
 * Serves the settings requests of the local REST service. It reads current values through a
 * caching reader, turns them into labelled entries with their allowed choices, and validates and
 * writes changes to the underlying settings store. The request methods report failure through an
 * error code in a SettingsResult, or a null list, plus a telemetry record, instead of throwing.
 * Actions that need a user's desktop (opening a folder, the folder picker, the consent dialog, the
 * tray language refresh) go through replaceable delegates that default to ServiceHelper calls. The
 * consent dialog runs on a background task, and its outcome is pushed later over a web socket
 * rather than returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.DsaWebClient;
using DSAServiceCore.DsaApp;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;

namespace DSARestService
{
    /// <summary>
    /// Reads go through _cachedSettings, while writes and the data environment flag checks in
    /// SetSetting go straight to _settings, so both must wrap the same store; the constructor
    /// ensures this.
    /// </summary>
    public class ClientSettingsController : IClientSettings
    {
        private readonly ISettings _settings;
        /// <summary>
        /// Read-side wrapper built over _settings in the constructor; GetAllSettings and OpenFolder
        /// read only from it.
        /// </summary>
        private readonly Intel.DSA.CommonCore.Interfaces.ISettingsRead _cachedSettings;
        private readonly Intel.DSA.CommonCore.Interfaces.ILogging _logging;
        /// <summary>
        /// Besides recording exceptions, telemetry is the source of the ICIP consent value that
        /// GetAllSettings reports and OpenIcipResult sends back.
        /// </summary>
        private readonly Intel.DSA.CommonCore.Interfaces.ITelemetry _telemetry;
        /// <summary>
        /// Shared by GetAllSettings and SetSetting, so the name the client reads back is exactly
        /// the name it must send to change consent.
        /// </summary>
        private const string ICIP_OPT_IN_SETTING_NAME = "IcipOptIn";
        /// <summary>
        /// Takes a folder path; OpenFolder ignores its int result. A public setter with a private
        /// getter lets the host swap the behaviour while only this class invokes it.
        /// </summary>
        public Func<string, int> OpenTargetFolder { private get; set; }
        /// <summary>
        /// Invoked by OpenIcip only after the DCA availability check passes; the default,
        /// OpenIcipResult, returns at once and reports later over the web socket.
        /// </summary>
        public Action OpenIcipDialog { private get; set; }
        /// <summary>
        /// Receives the parsed consent flag from SetSetting; the default is HandleIcipOpt.
        /// </summary>
        public Action<bool> IcipHandler { private get; set; }

        /// <summary>
        /// Allow ClientSettingsController to open a folder dialog even though it's in session 0
        /// </summary>
        private Action _openFolderDialogViaTray;
        /// <summary>
        /// Replaces the tray route set in the constructor; passing null makes OpenFolderDialog
        /// throw into its catch and report InvalidParameters.
        /// </summary>
        public void SetOpenFolderDialogViaTray(Action openFolderDialogViaTray)
        {
            _openFolderDialogViaTray = openFolderDialogViaTray;
        }

        /// <summary>
        /// Allow ClientSettingsController to update the tray language even though it's in session 0
        /// </summary>
        private Func<bool, int> _updateTrayLanguage;
        /// <summary>
        /// The delegate gets true when SystemDefault was chosen, and must then return the resolved
        /// UserLanguage as an int, or ErrorCreatingTemporaryProcess to keep the default; with false
        /// its return value is ignored.
        /// </summary>
        public void SetUpdateTrayLanguage(Func<bool, int> updateTrayLanguage)
        {
            _updateTrayLanguage = updateTrayLanguage;
        }

        /// <summary>
        /// Sets a default for every delegate, so the controller works without any setter call;
        /// later setter calls overwrite these defaults.
        /// </summary>
        public ClientSettingsController(ISettings settings)
        {
            _settings = settings;
            _cachedSettings = new Intel.DSA.CommonCore.Controllers.Computer.CachedSettingsController(settings);
            _logging = Intel.DSA.CommonCore.Global.Logging;
            _telemetry = Intel.DSA.CommonCore.Global.Telemetry;
            OpenTargetFolder = ServiceHelper.OpenFolder;
            OpenIcipDialog = OpenIcipResult;
            IcipHandler = HandleIcipOpt;
            _updateTrayLanguage = UpdateTrayLanguageViaHelper;
            _openFolderDialogViaTray = OpenFolderDialogViaTray;
        }

        /// <summary>
        /// Get list of all settings
        /// </summary>
        public List<object> GetAllSettings(Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage userLanguage)
        {
            // Returns entries in a fixed order: six core settings, then the ICIP consent entry,
            // then three data environment entries only when that flag is on. Any exception
            // discards the whole list and returns null.
            try
            {
                // The culture is set first because every resource string below, and in
                // BuildSettingsObject, is read on this thread after this call.
                Intel.DSA.CommonCore.Global.Localization.SetThreadCulture(userLanguage);
                var notificationFrequency = _cachedSettings.GetNotificationFrequency();
                var notificationFrequencyText = notificationFrequency.ToString();

                // Swaps the enum name for its localized label; a value outside the four names
                // keeps its raw ToString text, so an unnamed numeric value shows as that number.
                switch (notificationFrequencyText)
                {
                    case nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Never):
                        notificationFrequencyText = Resources.Resources.NotificationFrequency_Never;
                        break;
                    case nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Immediate):
                        notificationFrequencyText = Resources.Resources.NotificationFrequency_Immediate;
                        break;
                    case nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Daily):
                        notificationFrequencyText = Resources.Resources.NotificationFrequency_Daily;
                        break;
                    case nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Weekly):
                        notificationFrequencyText = Resources.Resources.NotificationFrequency_Weekly;
                        break;
                }

                var version = Intel.DSA.CommonCore.Helpers.Common.DsaVersionString;
                // Production builds show the bare version. Otherwise BETA wins over DEV when both
                // checks pass, and a build matching neither gets no suffix; for example, version V
                // on a beta build becomes "V BETA".
                if (!Intel.DSA.CommonCore.Helpers.Common.IsProdBuild())
                {
                    if (Intel.DSA.CommonCore.Helpers.Common.IsBetaBuild())
                    {
                        version += " BETA";
                    }
                    else if (Intel.DSA.CommonCore.Helpers.Common.IsDevBuild())
                    {
                        version += " DEV";
                    }
                }

                // Value carries the raw text the client sends back to SetSetting, and
                // TranslatedValue the label to display. Only NotificationFrequency gets a separate
                // label here; the others display their raw value.
                var result = new List<object>
                {
                    BuildSettingsObject("InstalledVersion", version),
                    BuildSettingsObject("NotificationFrequency", notificationFrequency.ToString(), notificationFrequencyText),
                    BuildSettingsObject("AutoDownload", _cachedSettings.GetAutoDownload().ToString()),
                    BuildSettingsObject("BetaOptIn", _cachedSettings.GetBetaOptIn().ToString()),
                    BuildSettingsObject("DownloadsDirectory", _cachedSettings.GetDownloadsDirectory()),
                    BuildSettingsObject("LanguageSetting", _cachedSettings.GetLanguageSetting().ToString()),
                };

                // When DCA is unavailable, the text Uninstalled replaces True/False, so the client
                // can tell a missing component from a refused consent.
                if (Intel.DSA.CommonCore.Helpers.DcaHelper.IsDcaAvailable())
                {
                    result.Add(BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, _telemetry.GetOptIn().ToString()));
                }
                else
                {
                    result.Add(BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, "Uninstalled"));
                }

                // Gated by the cached flag, whereas SetSetting checks the flag on _settings
                // directly.
                if (_cachedSettings.GetDataEnvironmentFlag())
                {
                    result.Add(BuildSettingsObject("SourceEnvironment", _cachedSettings.GetSourceEnvironment().ToString()));
                    result.Add(BuildSettingsObject("DisableAutoSelfUpdate", _cachedSettings.GetDisableAutoSelfUpdate().ToString()));
                    result.Add(BuildSettingsObject("OverrideIntelDetection", _cachedSettings.GetOverrideIntelDetection().ToString()));
                }

                return result;
            }
            catch (Exception e)
            {
                // Only the raw exception is recorded; callers must handle a null list.
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(e, GetType());
                return null;
            }
        }

        /// <summary>
        /// Change a setting value
        /// </summary>
        public object SetSetting(string settingName, string settingValue)
        {
            // Starts as success and is downgraded by the flags after the switch. A recognised name
            // with a valid value returns Success, with DsaUrl left null except in the
            // LanguageSetting case.
            var resultObj = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)ErrorCode.Success
            };
            // At most one of these flags is set per call, and the unknown-name path sets neither,
            // so that case returns SettingsNameIncorrect without any telemetry.
            var valueFormatWrong = false;
            var settingsNoFlag = false;

            try
            {
                // String matching is case sensitive, so "autodownload" falls to the default case.
                switch (settingName)
                {
                    case "NotificationFrequency":
                        // This Enum.TryParse overload is case sensitive, so "daily" fails. A
                        // numeric string parses to any number, and IsDefined then rejects numbers
                        // that match no member.
                        if (Enum.TryParse(settingValue, out Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum notificationFrequency))
                        {
                            if (Enum.IsDefined(typeof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum), notificationFrequency))
                            {
                                _settings.SetNotificationFrequency(notificationFrequency);
                            }
                            else
                            {
                                valueFormatWrong = true;
                            }
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }
                        break;

                    case "AutoDownload":
                        // bool.TryParse accepts True or false in any letter case, but "1" or "yes"
                        // fail and lead to SettingsFormatWrong.
                        if (bool.TryParse(settingValue, out var autoDownload))
                        {
                            _settings.SetAutoDownload(autoDownload);
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }
                        break;

                    case "BetaOptIn":
                        if (bool.TryParse(settingValue, out var betaOptIn))
                        {
                            _settings.SetBetaOptIn(betaOptIn);
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }
                        break;

                    case "LanguageSetting":
                        if (Enum.TryParse(settingValue, out Intel.DSA.CommonCore.Enums.LanguageSetting languageSetting))
                        {
                            if (Enum.IsDefined(typeof(Intel.DSA.CommonCore.Enums.LanguageSetting), languageSetting))
                            {
                                if (!valueFormatWrong)
                                {
                                    // The choice is stored first; only then is the tray refresh
                                    // started and the thread culture switched.
                                    _settings.SetLanguageSetting(languageSetting);

                                    var isSystemDefaultLanguage = languageSetting == Intel.DSA.CommonCore.Enums.LanguageSetting.SystemDefault;
                                    // For SystemDefault the default delegate waits for the helper
                                    // process and returns its result; for an explicit language it
                                    // starts the helper without waiting and returns Success.
                                    int updateTrayLanguageResult = _updateTrayLanguage(isSystemDefaultLanguage);

                                    // Stays at the enum's default (zero) value when the helper
                                    // reports ErrorCreatingTemporaryProcess.
                                    Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage userLanguage = default;
                                    if (isSystemDefaultLanguage)
                                    {
                                        // If delegate function returns exit code successfully, use default language variable
                                        if (updateTrayLanguageResult != (int)Intel.DSA.CommonCore.Enums.ErrorCode.ErrorCreatingTemporaryProcess)
                                        {
                                            // The helper's int result is cast directly, so it must
                                            // follow UserLanguage's numbering.
                                            userLanguage = (Intel.DSA.CrossCommonCore.Rules.Enums.UserLanguage)updateTrayLanguageResult;
                                        }
                                    }
                                    else
                                    {
                                        // Set to the user's settings preference
                                        userLanguage = Intel.DSA.CommonCore.Global.Localization.GetUserLanguageFromLanguageSetting(languageSetting, _settings.GetSystemDefaultLanguage());
                                    }

                                    // Switches this thread's culture to the new language, so text
                                    // produced later on this thread follows it.
                                    Intel.DSA.CommonCore.Global.Localization.SetThreadCulture(userLanguage);

                                    // Only this case fills DsaUrl: production builds get the
                                    // standard URL resource, all others the beta one.
                                    resultObj.DsaUrl = Intel.DSA.CommonCore.Helpers.Common.IsProdBuild() ?  Intel.DSA.CommonCore.Resources.Resources.DsaUrl : Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
                                }
                            }
                            else
                            {
                                valueFormatWrong = true;
                            }
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }

                        break;

                    case ICIP_OPT_IN_SETTING_NAME:
                        if (bool.TryParse(settingValue, out var icipOptIn))
                        {
                            // By default this writes the consent registry value synchronously;
                            // unlike OpenIcip, no dialog or web socket message is involved.
                            IcipHandler(icipOptIn);
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }

                        break;

                    case "SourceEnvironment":
                        // Format is checked before the flag, so a bad value reports
                        // SettingsFormatWrong even when the flag is off.
                        if (Enum.TryParse(settingValue, out Intel.DSA.CommonCore.Enums.SourceEnvironment sourceEnvironment) && Enum.IsDefined(typeof(Intel.DSA.CommonCore.Enums.SourceEnvironment), sourceEnvironment))
                        {
                            // Reads the flag from _settings, not from the cached reader.
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetSourceEnvironment(sourceEnvironment);
                            }
                            else
                            {
                                settingsNoFlag = true;
                            }

                        }
                        else
                        {
                            valueFormatWrong = true;
                        }
                        break;

                    case "OverrideIntelDetection":
                        if (bool.TryParse(settingValue, out var overrideIntelDetection))
                        {
                            // Same gating as SourceEnvironment: a well-formed value with the flag
                            // off is not stored and yields SettingsNoFlag.
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetOverrideIntelDetection(overrideIntelDetection);
                            }
                            else
                            {
                                settingsNoFlag = true;
                            }
                        }
                        else
                        {
                            valueFormatWrong = true;
                        }

                        break;

                    // Names that GetAllSettings reports but this switch has no case for, such as
                    // InstalledVersion, DownloadsDirectory and DisableAutoSelfUpdate, also end
                    // here.
                    default:
                        resultObj.Success = false;
                        resultObj.ErrorCode = (int)ErrorCode.SettingsNameIncorrect;
                        break;
                }

                if (settingsNoFlag)
                {
                    resultObj.Success = false;
                    resultObj.ErrorCode = (int)ErrorCode.SettingsNoFlag;
                    // The telemetry message is the value followed by the name, separated by a
                    // space.
                    Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsNoFlagException($"{settingValue} {settingName}"), GetType());
                }

                if (valueFormatWrong)
                {
                    resultObj.Success = false;
                    resultObj.ErrorCode = (int)ErrorCode.SettingsFormatWrong;
                    Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsWrongTypeException($"{settingValue} {settingName}"), GetType());
                }
            }
            catch (Exception e)
            {
                // An exception from the store or a delegate (for example the registry write in
                // IcipHandler) replaces any code already set with SettingSetFailed, and only the
                // exception type is recorded.
                resultObj.Success = false;
                resultObj.ErrorCode = (int)ErrorCode.SettingSetFailed;
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsSetFailedException($"{settingValue} {settingName} {e.GetType()}"), GetType());
            }

            return resultObj;
        }

        /// <summary>
        /// Open default downloads folder
        /// </summary>
        public object OpenFolder()
        {
            // Success here means only that the path was non-empty and OpenTargetFolder did not
            // throw; its int result is discarded.
            var resultObj = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)ErrorCode.Success
            };

            try
            {
                // The path comes from the cached reader, so it reflects whatever that cache
                // currently holds.
                var folderPath = _cachedSettings.GetDownloadsDirectory();

                if (!string.IsNullOrEmpty(folderPath))
                {
                    OpenTargetFolder(folderPath);
                }
                else
                {
                    resultObj.Success = false;
                    resultObj.ErrorCode = (int)ErrorCode.FolderPathNullOrEmpty;
                    Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsFolderPathNullOrEmptyException(), GetType());
                }

            }
            catch (Exception e)
            {
                resultObj.Success = false;
                resultObj.ErrorCode = (int)ErrorCode.FolderOpenFailed;
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsOpenFolderFailedException($"{e.GetType()}"), GetType());
            }

            return resultObj;
        }

        /// <summary>
        /// Open ICIP dialog to set consent
        /// </summary>
        public object OpenIcip()
        {
            // Success means only that the launch was requested. OpenIcipDialog returns at once,
            // and the consent result arrives later over the web socket, or not at all if a dialog
            // process is already running.
            var resultObj = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)ErrorCode.Success
            };

            try
            {
                // The same availability check GetAllSettings uses when it reports Uninstalled.
                if (Intel.DSA.CommonCore.Helpers.DcaHelper.IsDcaAvailable())
                {
                    OpenIcipDialog();
                }
                else
                {
                    resultObj.Success = false;
                    resultObj.ErrorCode = (int)ErrorCode.IcipDialogUninstalled;
                    Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.IcipNotInstalledException(), GetType());
                }
            }
            catch (Exception e)
            {
                resultObj.Success = false;
                resultObj.ErrorCode = (int)ErrorCode.IcipDialogOpenFailed;
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.IcipOpenDialogFailedException(e.GetType().ToString()), GetType());
            }

            return resultObj;
        }

        /// <summary>
        /// Open folder dialog to update download directory
        /// </summary>
        public object OpenFolderDialog()
        {
            // Unlike the other request methods, no telemetry is recorded, and any failure,
            // including a null delegate, maps to InvalidParameters. The chosen folder is not
            // returned here.
            var resultObj = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)ErrorCode.Success
            };

            try
            {
                _openFolderDialogViaTray();
            }
            catch
            {
                resultObj.Success = false;
                resultObj.ErrorCode = (int)ErrorCode.InvalidParameters;
            }

            return resultObj;
        }

        /// <summary>
        /// Launches the consent dialog through ServiceHelper on a background task and reports the
        /// outcome through SendIcipDialogResult: the current opt-in text on success, or
        /// IcipDialogOpenFailed with a reason otherwise.
        /// </summary>
        public void OpenIcipResult()
        {
            var processName = System.IO.Path.GetFileNameWithoutExtension(Intel.DSA.CommonCore.Helpers.DcaHelper.DcaExecutablePath());
            // The process name comes from the DCA executable path. If such a process is already
            // running, the method returns without launching anything or sending a web socket
            // result.
            if (System.Diagnostics.Process.GetProcessesByName(processName).Any())
            {
                return;
            }

            // The task is neither awaited nor stored, so OpenIcip returns before any of this runs,
            // and every outcome must travel over the web socket.
            Task.Run(async () =>
            {
                var webSocketController = new WebSocketController();
                try
                {
                    // ServiceHelper's result is handed to WaitForProcess, and that wait's result
                    // is handed to WaitForProcess again below, so each step's value is treated as
                    // the next thing to wait on.
                    int runResult = ServiceHelper.OpenIcip();
                    int waitResult = ProcessController.GetInstance().WaitForProcess(runResult);
                    // ErrorCreatingTemporaryProcess is the only failure value checked; any other
                    // value is taken as the next wait target.
                    if (waitResult == (int)Intel.DSA.CommonCore.Enums.ErrorCode.ErrorCreatingTemporaryProcess)
                    {
                        _logging.TraceError("Unelevated ServiceHelper returned error", GetType());
                        await webSocketController.SendIcipDialogResult(WebSocketErrorCode.IcipDialogOpenFailed, "Unelevated ServiceHelper returned error");
                        return;
                    }

                    //SurConsent is slow for the user, wait for it with standard synchronous process wait
                    int consentWaitResult = ProcessController.GetInstance().WaitForProcess(waitResult);
                    if (consentWaitResult == (int)Intel.DSA.CommonCore.Enums.ErrorCode.ErrorCreatingTemporaryProcess)
                    {
                        _logging.TraceError("SurConsent returned error", GetType());
                        await webSocketController.SendIcipDialogResult(WebSocketErrorCode.IcipDialogOpenFailed, "SurConsent returned error");
                        return;
                    }

                    //Then wait for any other instances that exist
                    var surConsentProc = Process.GetProcessesByName(processName).FirstOrDefault();
                    while (surConsentProc != null)
                    {
                        ProcessController.GetInstance().WaitForProcess(surConsentProc.Id);
                        surConsentProc = Process.GetProcessesByName(processName).FirstOrDefault();
                    }

                    // Sends the live telemetry opt-in as text, such as True or False, read only
                    // after every dialog process has exited.
                    await webSocketController.SendIcipDialogResult(_telemetry.GetOptIn().ToString());
                }

                catch (Exception e)
                {
                    // Exception details go to the log only; the web socket client receives just
                    // the text "Exception".
                    _logging.TraceError(e, GetType());
                    await webSocketController.SendIcipDialogResult(WebSocketErrorCode.IcipDialogOpenFailed, "Exception");
                }

            });
        }

        /// <summary>
        /// With true, blocks until the helper process ends and returns WaitForProcess's result.
        /// With false, it starts the helper and reports Success at once without checking the
        /// launch.
        /// </summary>
        private int UpdateTrayLanguageViaHelper(bool waitForProcess)
        {
            if (waitForProcess)
            {
                return ProcessController.GetInstance().WaitForProcess(ServiceHelper.UpdateTrayLanguage());
            }

            ServiceHelper.UpdateTrayLanguage();
            return (int)ErrorCode.Success;
        }

        /// <summary>
        /// Writes the Consent integer under the ICIP key in the LocalMachine hive, 1 for opt-in and
        /// 0 otherwise. Any exception it throws reaches SetSetting's catch.
        /// </summary>
        private void HandleIcipOpt(bool opt)
        {
            if (opt)
            {
                Intel.DSA.CommonCore.Global.Registry.SetIntvalue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 1);
            }
            else
            {
                Intel.DSA.CommonCore.Global.Registry.SetIntvalue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 0);
            }
        }

        /// <summary>
        /// Default target of _openFolderDialogViaTray; ServiceHelper's result is discarded.
        /// </summary>
        private void OpenFolderDialogViaTray()
        {
            ServiceHelper.OpenFolderDialog();
        }

        /// <summary>
        /// Builds one entry for GetAllSettings. Values lists the allowed choices only for
        /// NotificationFrequency, LanguageSetting and SourceEnvironment, and stays null for every
        /// other name.
        /// </summary>
        private ClientSetting BuildSettingsObject(string settingName, string settingValue, string translatedValue = null)
        {
            //if the client setting has named values, these will be listed here
            List<ClientSetting> values = null;
            // With no translation given, the label repeats the raw value; for example,
            // AutoDownload "True" displays as "True".
            translatedValue = translatedValue ?? settingValue;

            try
            {
                switch (settingName)
                {
                    case "NotificationFrequency":
                        // Values are enum names, so they round-trip through SetSetting's
                        // case-sensitive Enum.TryParse. Labels are read from resources under the
                        // current thread culture.
                        values = new List<ClientSetting>
                            {
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Never), TranslatedValue = Resources.Resources.NotificationFrequency_Never},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Immediate), TranslatedValue = Resources.Resources.NotificationFrequency_Immediate},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Daily), TranslatedValue = Resources.Resources.NotificationFrequency_Daily},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.NotificationFrequencyEnum.Weekly), TranslatedValue = Resources.Resources.NotificationFrequency_Weekly}
                            };
                        break;

                    case "LanguageSetting":
                        // Each language name is written in its own language whatever the UI
                        // culture; only SystemDefault gets a localized label.
                        values = new List<ClientSetting>
                            {
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.SystemDefault), TranslatedValue = Resources.Resources.Settings_DefaultLanguageText},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.En), TranslatedValue = "English"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Fr), TranslatedValue = "Français"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.De), TranslatedValue = "Deutsch"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Es), TranslatedValue = "Español"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Id), TranslatedValue = "Bahasa Indonesia"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.PtBr), TranslatedValue = "Português (Brasil)"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Ja), TranslatedValue = "日本語"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Th), TranslatedValue = "ภาษาไทย"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Vi), TranslatedValue = "Tiếng Việt"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.Ko), TranslatedValue = "한국어"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.ZhCn), TranslatedValue = "简体中文"},
                                new ClientSetting{Value = nameof(Intel.DSA.CommonCore.Enums.LanguageSetting.ZhTw), TranslatedValue = "繁體中文"}
                            };
                        break;

                    case "SourceEnvironment":
                        var listOfTextEnvironments = new List<ClientSetting>();

                        // Built from the enum itself, so every member is offered, with the same
                        // untranslated text as value and label.
                        foreach (var environmentName in Enum.GetNames(typeof(Intel.DSA.CommonCore.Enums.SourceEnvironment)))
                        {
                            listOfTextEnvironments.Add(new ClientSetting { Value = environmentName, TranslatedValue = environmentName });
                        }

                        values = listOfTextEnvironments;
                        break;
                }

                return new ClientSetting
                {
                    Name = settingName,
                    Value = settingValue,
                    TranslatedValue = translatedValue,
                    Values = values
                };
            }
            catch (Exception e)
            {
                // Returns null, which GetAllSettings places into its list as it is.
                Intel.DSA.CommonCore.Global.Telemetry.RecordException(new Intel.DSA.CommonCore.Models.Telemetry.SettingsSetFailedException($"{settingValue} {settingName} {e.GetType()}"), GetType());
                return null;
            }
        }
    }
}
