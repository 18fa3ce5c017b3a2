using System.Threading.Tasks;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class SelfUpdateTests
    {
        private readonly ServiceFixture _service;

        public SelfUpdateTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task IsLatestComparesWithTheCatalog()
        {
            var result = (await _service.Get("v1/selfupdate/islatest")).Response;

            Assert.False((bool)result["IsLatest"]);
            Assert.Equal("1.0.0.0", (string)result["CurrentVersion"]);
            Assert.Equal("1.0.1.0", (string)result["LatestVersion"]);
        }

        [Fact]
        public async Task UpdateStartsOnlyANewerInstaller()
        {
            // Started is true because the catalog holds a newer version.
            Assert.True((bool)(await _service.Post("v1/selfupdate/update")).Response["Started"]);

            using (new StagingBackend())
            {
                // Inside the scope the same call reports IsLatest and does not start the
                // installer.
                var result = (await _service.Post("v1/selfupdate/update")).Response;
                Assert.True((bool)result["IsLatest"]);
                Assert.False((bool)result["Started"]);
            }
        }
    }
}
