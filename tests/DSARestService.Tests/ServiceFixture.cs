/*
 * Prepares a fresh machine state, starts the service in-process with DsaApp.Start, and gives tests
 * HTTP helpers that return the status and the Response field of the JSON answer. xUnit creates one
 * instance for the whole Service collection, so every test class shares one running service with
 * its registry settings and data files. Order matters: the working directory, registry key, data
 * files and certificates are set up before Start, since start-up removes certificates and writes
 * the files the tests read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DSAServiceCore.DsaApp;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    /// <summary>
    /// Starts the service in the repository root, as the README's start does, on fresh settings and data
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        // Self-signed certificates: CN=dsalocal.intel.com, CN=DSA Root CA and CN=other.example
        public static readonly X509Certificate2 DsaLocalCertificate = new X509Certificate2(Convert.FromBase64String(
            "MIIBkTCCATugAwIBAgIUZ1shehX8Rr2qPuRjAt5xWvT8kBQwDQYJKoZIhvcNAQELBQAwHTEbMBkGA1UEAwwSZHNhbG9jYWwuaW50ZWwuY29tMB4XDTI2MTIxMTA1MTMyNFoXDTM2MTIwODA1MTMyNFowHTEbMBkGA1UEAwwSZHNhbG9jYWwuaW50ZWwuY29tMFwwDQYJKoZIhvcNAQEBBQADSwAwSAJBAOhP9ab3lI4jskHuW3Bv8f/xEjG+1VwRkp8Ng67MD8W20+jJ1ylpqKGhv0MEQGrzVJzdmM6ebkoxAH3NfRWygPECAwEAAaNTMFEwHQYDVR0OBBYEFFXobS8n+BHnxkeOcXq01TOmOwJ5MB8GA1UdIwQYMBaAFFXobS8n+BHnxkeOcXq01TOmOwJ5MA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADQQAXsqhUkMGHeL2/dE6DVt38yGPs4hYSHexxYv4bIWDaEec359cAjOOuaU25+RGyZExpRtem4zwcm/xcfrDWj61f"));
        /// <summary>
        /// Added to the Root store before start, which the tests expect to remove it.
        /// </summary>
        public static readonly X509Certificate2 RootCaCertificate = new X509Certificate2(Convert.FromBase64String(
            "MIIBgzCCAS2gAwIBAgIUOsfE5j6jN4Ai4Pom7Yg6iT3+2iYwDQYJKoZIhvcNAQELBQAwFjEUMBIGA1UEAwwLRFNBIFJvb3QgQ0EwHhcNMjYxMjExMDUxMzI0WhcNMzYxMjA4MDUxMzI0WjAWMRQwEgYDVQQDDAtEU0EgUm9vdCBDQTBcMA0GCSqGSIb3DQEBAQUAA0sAMEgCQQDGYsqR1yaEkcTEauk/YuR7weaHtYZmW5vAAyfCqsxyej25oVSzxwy8sUJNv0hVJew46bBpMDDBsUik7hO/fIW1AgMBAAGjUzBRMB0GA1UdDgQWBBRPdOm9zvx2ju21+XCkeg31LpERGzAfBgNVHSMEGDAWgBRPdOm9zvx2ju21+XCkeg31LpERGzAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA0EALHLYt7Z8CHJBt7LI8bZllHo5kw8cIqx3tMfPKdESSfwoXBTCOVyOG8t5447dh+xIEy1jqWiR50gi163s6MzjLQ=="));
        /// <summary>
        /// A control certificate that start must leave in TrustedPeople.
        /// </summary>
        public static readonly X509Certificate2 OtherCertificate = new X509Certificate2(Convert.FromBase64String(
            "MIIBhzCCATGgAwIBAgIUB64RQEdIAnNWkOTrI9WJxfdSwwkwDQYJKoZIhvcNAQELBQAwGDEWMBQGA1UEAwwNb3RoZXIuZXhhbXBsZTAeFw0yNjEyMTEwNTEzMjRaFw0zNjEyMDgwNTEzMjRaMBgxFjAUBgNVBAMMDW90aGVyLmV4YW1wbGUwXDANBgkqhkiG9w0BAQEFAANLADBIAkEA2s005z8KEOdhGqqPTn8Ruhtwi2w+vdvI23G1uYceF0XcVuczJ9Z17yj+9mreo5LiYekv8PbYX67rw5/DzNt9dQIDAQABo1MwUTAdBgNVHQ4EFgQUYj1PHsbHfkcX7/BBG1zthZKl3/wwHwYDVR0jBBgwFoAUYj1PHsbHfkcX7/BBG1zthZKl3/wwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAANBAGfYRhKwq0XFgoBLaaFG+/l0K+sQTCNhbG1X/IjUsrCkPv/iewqkt09duXRTpNseFaklkQ4h+qCC9BmKr6gqzyM="));

        /// <summary>
        /// Every helper path is relative to this base address on port 28385.
        /// </summary>
        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri("http://localhost:28385/") };

        public ServiceFixture()
        {
            // Walks up from the test binaries until a folder holding stubs is found; with no such
            // ancestor GetDirectoryName reaches null and Path.Combine throws.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }

            // Relative paths such as stubs/backend/packages/Installer.exe in the tests resolve
            // from here.
            Directory.SetCurrentDirectory(root);
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                // Removes all DSA settings, refresh times included; false means no error when the
                // key is absent.
                machine.DeleteSubKeyTree(@"SOFTWARE\Intel\DSA", false);
            }

            // File.Delete does not throw for a missing file, so a first run on a clean data folder
            // still works.
            foreach (var file in new[] { "InstallHistory.json", "HiddenUpdates.json", "HiddenMessages.json", "DSAService.log",
                         "detect-getproductsanddownloadsafterinstall.json" })
            {
                File.Delete(Path.Combine(Common.DataFolder, file));
            }

            // The certificates go in before Start, because start-up is what removes the legacy
            // ones.
            AddCertificate(StoreName.TrustedPeople, DsaLocalCertificate);
            AddCertificate(StoreName.TrustedPeople, OtherCertificate);
            AddCertificate(StoreName.Root, RootCaCertificate);
            DsaApp.Start();
        }

        public static void AddCertificate(StoreName storeName, X509Certificate2 certificate)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        /// <summary>
        /// Only GET can carry the integration bridge identity header.
        /// </summary>
        public Task<(HttpStatusCode Status, JToken Response)> Get(string path, bool fromIntegrationBridge = false)
        {
            return Send(HttpMethod.Get, path, null, fromIntegrationBridge);
        }

        /// <summary>
        /// The default empty body sends empty content, which the endpoints answer with a bad
        /// request.
        /// </summary>
        public Task<(HttpStatusCode Status, JToken Response)> Post(string path, string body = "")
        {
            return Send(HttpMethod.Post, path, body, false);
        }

        /// <summary>
        /// Asks again until the answer is done, for 20 s at most
        /// </summary>
        public async Task<JToken> WaitFor(string path, Func<JToken, bool> done)
        {
            // One first request and then up to 200 more 100 ms apart, about 20 s; the last answer
            // is returned even if it is not done, leaving the verdict to the caller's assertions.
            var response = (await Get(path)).Response;
            for (var i = 0; i < 200 && !done(response); i++)
            {
                await Task.Delay(100);
                response = (await Get(path)).Response;
            }

            return response;
        }

        private async Task<(HttpStatusCode, JToken)> Send(HttpMethod method, string path, string body, bool fromIntegrationBridge)
        {
            var request = new HttpRequestMessage(method, path);
            // Get passes null and sends no content; Post always sends a body, empty or not.
            if (body != null)
            {
                request.Content = new StringContent(body);
            }

            if (fromIntegrationBridge)
            {
                request.Headers.Add("X-Dsa-Identity", "DsaIntegrationBridge");
            }

            var response = await Client.SendAsync(request);
            // SendAsync does not throw on 4xx statuses, so errors come back as a status; the body
            // must be a JSON object or Parse throws.
            return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync())["Response"]);
        }

        public void Dispose()
        {
            // Runs once, after every test in the collection.
            DsaApp.Stop();
        }
    }

    /// <summary>
    /// Ties the Service collection name to the fixture; classes marked with it share one instance
    /// and do not run in parallel with one another.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
