/*
 * Builds an HTML system report by filling placeholders in a template with the scan's devices,
 * offered updates and selected settings, then stores it in the shared session. Labels come from
 * the translation dictionary passed in. All inserted text is escaped except the language code, the
 * scan time and the Settings format string. Table renders the device and update lists; a scan with
 * no updates shows a translated notice instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace DSAServiceCore.Controllers.Computer
{
    /// <summary>
    /// Makes the system report from a scan and the settings, and keeps it in the session
    /// </summary>
    public class SystemReportController
    {
        private readonly ISettings _settings;
        /// <summary>
        /// Must hold every key used below, or the lookup throws KeyNotFoundException; the names
        /// listed in PersistentSession match them.
        /// </summary>
        private readonly Dictionary<string, string> _translations;

        public SystemReportController(ISettings settings, Dictionary<string, string> translations)
        {
            _settings = settings;
            _translations = translations;
        }

        public void GenerateReport(ScanResults scanResults, UserLanguage userLanguage, string template, SystemReportOutputType outputType)
        {
            // Lazy queries: rows are built only when Table walks them during the Replace chain. A
            // missing name or driver version shows a translated placeholder.
            var devices = scanResults.Devices.Select(device => new[]
            {
                device.Name ?? _translations["UnknownDeviceName"],
                device.HardwareId,
                device.DriverVersion ?? _translations["UnknownVersion"]
            });
            // The middle column is the matched device name, shown under the Report_Devices
            // heading.
            var updates = scanResults.Updates.Select(update => new[] { update.Name, update.DeviceName, update.Version });

            // The first four labels are raw setting names; only the language row uses a translated
            // label.
            var settings = new List<string[]>
            {
                new[] { "NotificationFrequency", _settings.GetNotificationFrequency().ToString() },
                new[] { "AutoDownload", _settings.GetAutoDownload().ToString() },
                new[] { "BetaOptIn", _settings.GetBetaOptIn().ToString() },
                new[] { "DownloadsDirectory", _settings.GetDownloadsDirectory() },
                new[] { _translations["Settings_Language"], _settings.GetLanguageSetting().ToString() }
            };
            // The source environment row appears only when the data environment flag is set.
            if (_settings.GetDataEnvironmentFlag())
            {
                settings.Add(new[] { _translations["Settings_SourceEnvironment"], _settings.GetSourceEnvironment().ToString() });
            }

            // Each setting becomes a left label cell and a right value cell, both escaped.
            var settingRows = string.Concat(settings.Select(setting =>
                $"<div class=\"column left-cell\"><div class=\"section-body\"><div class=\"option bold\">{Encode(setting[0])}</div></div></div>" +
                $"<div class=\"column right-cell\"><div class=\"section-body\"><div class=\"option\">{Encode(setting[1])}</div></div></div>"));

            // Each placeholder is replaced wherever it occurs, and one missing from the template
            // is skipped without error. The scan time uses the "u" sortable format. The Settings
            // translation is a format string that receives the rows as {0}, so literal braces in
            // it must be doubled.
            var html = new StringBuilder(template)
                .Replace("{{Language}}", Global.Localization.GetCultureInfo(userLanguage).Name)
                .Replace("{{Title}}", Encode(_translations["Report_Title"]))
                .Replace("{{ScanTime}}", scanResults.ScanTime.ToString("u"))
                .Replace("{{DevicesHeader}}", Encode(_translations["Report_Devices"]))
                .Replace("{{Devices}}", Table(new[] { "Report_Name", "Report_HardwareId", "Report_DriverVersion" }, devices))
                .Replace("{{UpdatesHeader}}", Encode(_translations["Report_Updates"]))
                .Replace("{{Updates}}", scanResults.Updates.Any()
                    ? Table(new[] { "Report_Name", "Report_Devices", "Report_NewVersion" }, updates)
                    : Encode(_translations["Report_NoUpdates"]))
                .Replace("{{SettingsHeader}}", Encode(_translations["Settings_Header"]))
                .Replace("{{Settings}}", string.Format(_translations["Settings"], settingRows));

            // Overwrites any earlier report; nothing is returned to the caller.
            PersistentSession.GetInstance().SetSystemReport(html.ToString());
        }

        private string Table(IEnumerable<string> labels, IEnumerable<string[]> rows)
        {
            // Headings are translation keys looked up here, while cells are escaped as given.
            return "<table><tr>" + string.Concat(labels.Select(label => $"<th>{Encode(_translations[label])}</th>")) + "</tr>" +
                   string.Concat(rows.Select(row => "<tr>" + string.Concat(row.Select(cell => $"<td>{Encode(cell)}</td>")) + "</tr>")) +
                   "</table>";
        }

        private static string Encode(string text)
        {
            // Replaces <, >, &, double quote and apostrophe with entity references before text
            // enters the HTML.
            return SecurityElement.Escape(text);
        }
    }
}
