/*
 * Tests the settings endpoints: listing, setting, the settings gated by DataEnvironmentFlag,
 * refusals, and the folder and consent helpers whose effects show outside the HTTP answer. Tests
 * write settings directly under HKLM\SOFTWARE\Intel\DSA and restore them in finally blocks. As
 * these tests expect, set answers ErrorCode 0 on success, 1 for an unknown name, 2 for a gated
 * setting without the flag and 3 for a value the setting does not accept.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class SettingsTests
    {
        /// <summary>
        /// Registry.SetValue takes the full path with the hive and creates the key if it is
        /// missing.
        /// </summary>
        private const string SETTINGS_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\DSA";
        private readonly ServiceFixture _service;

        public SettingsTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task GetListsTheSettingsWithTheirValues()
        {
            var settings = await GetSettings("fr", "fr");

            // The order is fixed, and the gated SourceEnvironment and OverrideIntelDetection are
            // absent while the flag is off.
            Assert.Equal(new[] { "InstalledVersion", "NotificationFrequency", "AutoDownload", "BetaOptIn", "DownloadsDirectory", "LanguageSetting", "IcipOptIn" },
                settings.Select(setting => (string)setting["Name"]));
            // Index 1 is NotificationFrequency with 4 values, the third translated as Quotidien;
            // index 5 is LanguageSetting with 13 languages.
            Assert.Equal(4, settings[1]["Values"].Count());
            Assert.Equal("Quotidien", (string)settings[1]["Values"][2]["TranslatedValue"]);
            Assert.Equal(13, settings[5]["Values"].Count());
            // A request without country is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get("v1/settings/get?language=en")).Status);
        }

        [Fact]
        public async Task SetChangesWhatGetShows()
        {
            Assert.Equal(0, (int)(await Set("NotificationFrequency", "Weekly"))["ErrorCode"]);
            Assert.Equal(0, (int)(await Set("IcipOptIn", "true"))["ErrorCode"]);
            // A language change answers a DsaUrl instead of being checked by ErrorCode.
            Assert.NotNull((string)(await Set("LanguageSetting", "De"))["DsaUrl"]);

            var settings = await GetSettings("en", "us");
            Assert.Equal("Weekly", GetValue(settings, "NotificationFrequency"));
            // The value "true" is read back as "True".
            Assert.Equal("True", GetValue(settings, "IcipOptIn"));
            Assert.Equal("De", GetValue(settings, "LanguageSetting"));
        }

        [Fact]
        public async Task DataEnvironmentSettingsNeedTheFlag()
        {
            // Without the flag the gated setting is refused with 2 and not listed.
            Assert.Equal(2, (int)(await Set("SourceEnvironment", "Staging"))["ErrorCode"]);
            Assert.Null(GetValue(await GetSettings("en", "us"), "SourceEnvironment"));

            // The flag is set back to 0 in finally rather than deleted, so later tests see it off.
            Registry.SetValue(SETTINGS_PATH, "DataEnvironmentFlag", 1);
            try
            {
                Assert.Equal(0, (int)(await Set("OverrideIntelDetection", "true"))["ErrorCode"]);
                var settings = await GetSettings("en", "us");
                // With the flag on, SourceEnvironment is listed with the value Production.
                Assert.Equal("Production", GetValue(settings, "SourceEnvironment"));
                Assert.Equal("True", GetValue(settings, "OverrideIntelDetection"));
            }
            finally
            {
                Registry.SetValue(SETTINGS_PATH, "DataEnvironmentFlag", 0);
            }
        }

        [Fact]
        public async Task SetRefusesBadNamesAndValues()
        {
            // Hourly is not one of the four frequencies and yes is not a boolean, so both give 3;
            // Colour is no setting, giving 1.
            Assert.Equal(3, (int)(await Set("NotificationFrequency", "Hourly"))["ErrorCode"]);
            Assert.Equal(3, (int)(await Set("AutoDownload", "yes"))["ErrorCode"]);
            Assert.Equal(1, (int)(await Set("Colour", "Blue"))["ErrorCode"]);
            // A non-string Name and an empty body are bad requests, not error codes.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Post("v1/settings/set", "{\"Name\":1,\"Value\":\"x\"}")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Post("v1/settings/set")).Status);
        }

        [Fact]
        public async Task OpenFolderHasTheHelperOpenTheDownloadsFolder()
        {
            // A unique folder that does not exist yet, so its appearance shows that the helper
            // opened, and so created, it.
            var folder = Path.Combine(Path.GetTempPath(), "dsa-downloads-" + Guid.NewGuid());
            Registry.SetValue(SETTINGS_PATH, "DownloadsDirectory", folder);
            try
            {
                Assert.True((bool)(await _service.Post("v1/settings/openfolder")).Response["Success"]);
                // Polls up to 50 × 100 ms, 5 s, since the helper works after the HTTP answer.
                for (var i = 0; i < 50 && !Directory.Exists(folder); i++)
                {
                    await Task.Delay(100);
                }

                Assert.True(Directory.Exists(folder));
            }
            finally
            {
                // Removes the override so that later tests use the service's own downloads folder.
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intel\DSA", true).DeleteValue("DownloadsDirectory");
            }
        }

        [Fact]
        public async Task OpenFolderDialogSucceeds()
        {
            // Only the Success flag is checked; the dialog's effect is not observed.
            Assert.True((bool)(await _service.Post("v1/settings/openfolderdialog")).Response["Success"]);
        }

        [Fact]
        public async Task OpenIcipSendsTheConsentToTheUiWhenTheDialogCloses()
        {
            // The handler is attached before Connect so that the message sent when the dialog
            // closes cannot be missed.
            using (var received = new ManualResetEventSlim())
            using (var client = new WebSocket("ws://localhost:28386/"))
            {
                string message = null;
                client.OnMessage += (sender, e) =>
                {
                    message = e.Data;
                    received.Set();
                };
                client.Connect();

                Assert.True((bool)(await _service.Post("v1/settings/openicip")).Response["Success"]);
                // Waits up to 20 s for the consent message, which is pushed over the WebSocket
                // rather than in the HTTP answer.
                Assert.True(received.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal("IcipDialogResult", (string)JObject.Parse(message)["Type"]);
                Assert.NotNull((string)JObject.Parse(message)["OptIn"]);
            }
        }

        private async Task<JArray> GetSettings(string language, string country)
        {
            return (JArray)(await _service.Get($"v1/settings/get?language={language}&country={country}")).Response;
        }

        private async Task<JToken> Set(string name, string value)
        {
            // Building the body with JObject escapes the name and value as JSON.
            return (await _service.Post("v1/settings/set", new JObject { ["Name"] = name, ["Value"] = value }.ToString())).Response;
        }

        private static string GetValue(JArray settings, string name)
        {
            // Gives null when the setting is not listed, as the flag test checks.
            return (string)settings.FirstOrDefault(setting => (string)setting["Name"] == name)?["Value"];
        }
    }
}
