/*
 * Covers the service's plumbing: ping validation, routing by version and method, the WebSocket
 * port, the certificate removal done at start, and logging of failed calls. The certificate test
 * reads state from ServiceFixture, which adds three certificates to the machine stores before
 * starting the service.
 */
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Helpers;
using WebSocketSharp;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class RestServiceTests
    {
        private readonly ServiceFixture _service;

        public RestServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task PingDoublesTheIdAndRefusesBadCalls()
        {
            var (status, response) = await _service.Get("v1/ping?id=21");
            Assert.Equal(HttpStatusCode.OK, status);
            // Ping answers twice the id it is given: 21 gives 42.
            Assert.Equal(42, (int)response["id"]);

            // A non-integer or missing id is a bad request; POST to a GET route is not allowed.
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get("v1/ping?id=x")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get("v1/ping")).Status);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await _service.Post("v1/ping?id=21")).Status);
        }

        [Fact]
        public async Task RoutesByVersionAndMethod()
        {
            // An unknown version is not found, v1.1 still reaches ping (1 gives 2), an unknown
            // action under v1 answers 405, and a path with no version is a bad request.
            Assert.Equal(HttpStatusCode.NotFound, (await _service.Get("v2/ping?id=1")).Status);
            Assert.Equal(2, (int)(await _service.Get("v1.1/ping?id=1")).Response["id"]);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await _service.Get("v1/nosuch")).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await _service.Get("x")).Status);
            Assert.Equal(HttpStatusCode.OK, (await _service.Get("v1/ping?id=1")).Status);
        }

        [Fact]
        public async Task WebSocketAnswersItsPortAndAcceptsClients()
        {
            var port = (int)(await _service.Get("v1/websocket")).Response["Port"];
            // 28386 is one above the fixture's HTTP port 28385.
            Assert.Equal(28386, port);

            using (var client = new WebSocket($"ws://localhost:{port}/"))
            {
                // Connect blocks until the handshake ends, so Open shows that the server accepted
                // the client.
                client.Connect();
                Assert.Equal(WebSocketState.Open, client.ReadyState);
            }
        }

        [Fact]
        public void StartRemovesTheLegacyCertificatesOnly()
        {
            // Of the three certificates the fixture added, start must remove the dsalocal and root
            // CA ones and keep the other.
            Assert.False(IsInStore(StoreName.TrustedPeople, ServiceFixture.DsaLocalCertificate));
            Assert.False(IsInStore(StoreName.Root, ServiceFixture.RootCaCertificate));
            Assert.True(IsInStore(StoreName.TrustedPeople, ServiceFixture.OtherCertificate));
        }

        [Fact]
        public async Task FailedCallIsRecordedInTheLog()
        {
            await _service.Get("v1/ping?id=x");

            // The fixture deletes this log before start, so its contents come from this run.
            var log = File.ReadAllText(Path.Combine(Common.DataFolder, "DSAService.log"));
            Assert.Contains("RestInvalidDataException: ping", log);
        }

        private static bool IsInStore(StoreName storeName, X509Certificate2 certificate)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // validOnly false finds self-signed certificates whose chain does not validate.
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0;
            store.Close();
            return found;
        }
    }
}
