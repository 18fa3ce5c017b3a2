/*
 * Checks hiding and showing updates and messages through the sethiddenstatus endpoints, reading
 * each item's Hidden flag back from a scan. Hidden updates are kept in HiddenUpdates.json in the
 * data folder, which one test writes directly to give an end time already past.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class HiddenStatusTests
    {
        private const string SCAN = "v1/detect/getproductsanddownloadsafterinstall?language=en&country=us";
        private readonly ServiceFixture _service;

        public HiddenStatusTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task HiddenUpdateIsMarkedUntilShown()
        {
            // With LanguageSetting Fr, HiddenUntil comes back as a French short date (dd/MM/yyyy)
            // seven days from now.
            await _service.Post("v1/settings/set", "{\"Name\":\"LanguageSetting\",\"Value\":\"Fr\"}");
            var result = await HideUpdate("1", true, "7");
            Assert.Equal(0, (int)result["ErrorCode"]);
            Assert.Equal(DateTime.Now.AddDays(7).ToString("d", new CultureInfo("fr-FR")), (string)result["HiddenUntil"]);
            Assert.True((bool)(await GetScanItem("Updates", "1"))["Hidden"]);

            // Duration 0 hides the update with no end, so HiddenUntil is empty and the update
            // stays hidden.
            Assert.Equal("", (string)(await HideUpdate("1", true, "0"))["HiddenUntil"]);
            Assert.True((bool)(await GetScanItem("Updates", "1"))["Hidden"]);

            // Hidden false shows the update again whatever the duration.
            await HideUpdate("1", false, "0");
            Assert.False((bool)(await GetScanItem("Updates", "1"))["Hidden"]);
        }

        [Fact]
        public async Task HiddenMessageIsMarkedUntilShown()
        {
            // The message endpoint answers Success rather than an ErrorCode.
            Assert.True((bool)(await HideMessage("m1", "true"))["Success"]);
            Assert.True((bool)(await GetScanItem("Messages", "m1"))["Hidden"]);

            await HideMessage("m1", "false");
            Assert.False((bool)(await GetScanItem("Messages", "m1"))["Hidden"]);
        }

        [Fact]
        public async Task BadInputIsRefused()
        {
            // A non-numeric id, a non-numeric duration and a hidden value that is neither true nor
            // false are refused; an empty body is a bad request.
            Assert.NotEqual(0, (int)(await HideUpdate("x", true, "7"))["ErrorCode"]);
            Assert.NotEqual(0, (int)(await HideUpdate("1", true, "soon"))["ErrorCode"]);
            Assert.False((bool)(await HideMessage("m1", "maybe"))["Success"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Post("v1/update/sethiddenstatus")).Status);
        }

        [Fact]
        public async Task HidingEndsWithItsDate()
        {
            // The file maps update id to end time; one minute ago means hiding has already ended.
            File.WriteAllText(Path.Combine(Common.DataFolder, "HiddenUpdates.json"),
                new JObject { ["2"] = DateTime.Now.AddMinutes(-1) }.ToString());

            Assert.False((bool)(await GetScanItem("Updates", "2"))["Hidden"]);
        }

        private async Task<JToken> HideUpdate(string id, bool hidden, string duration)
        {
            // Hidden goes as a JSON boolean here and as a string for messages, where "maybe" is
            // refused.
            var request = new JObject { ["UpdateId"] = id, ["Hidden"] = hidden, ["Duration"] = duration };
            return (await _service.Post("v1/update/sethiddenstatus", request.ToString())).Response;
        }

        private async Task<JToken> HideMessage(string id, string hidden)
        {
            var request = new JObject { ["MessageId"] = id, ["Hidden"] = hidden, ["Duration"] = "0" };
            return (await _service.Post("v1/message/sethiddenstatus", request.ToString())).Response;
        }

        private async Task<JToken> GetScanItem(string list, string id)
        {
            // Single throws if the id is missing or appears twice, so each lookup also checks that
            // the item is listed exactly once.
            return (await _service.Get(SCAN)).Response[list].Single(item => (string)item["Id"] == id);
        }
    }
}
