/*
 * Chooses a backend base URL from app settings, keyed by the source environment, and uses
 * Production unless the data environment flag is set. Catalog and download paths are resolved
 * against that base. GetCatalog downloads and parses the catalog JSON in one call. DownloadFile
 * streams a response to a file in 80 KB chunks and reports progress. It honours cancellation both
 * by aborting the request and by checking between chunks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Newtonsoft.Json;

namespace Intel.DSAService.Proxies
{
    /// <summary>
    /// Reads the catalog from the backend of the source environment in force, and downloads files from it
    /// </summary>
    public class BackendClient
    {
        private const string CATALOG_PATH = "catalog.json";
        private readonly Uri _baseUri;

        public BackendClient(ISettingsRead settings)
        {
            var environment = settings.GetDataEnvironmentFlag() ? settings.GetSourceEnvironment() : SourceEnvironment.Production;
            // Example: with the flag off, the key is BackendUrl.Production. A missing key passes
            // null to Uri, which throws.
            _baseUri = new Uri(ConfigurationManager.AppSettings["BackendUrl." + environment]);
        }

        public Catalog GetCatalog()
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JsonConvert.DeserializeObject<Catalog>(client.DownloadString(new Uri(_baseUri, CATALOG_PATH)));
            }
        }

        /// <summary>
        /// Downloads a file, reporting the bytes received and the total, until done or cancelled
        /// </summary>
        public void DownloadFile(string url, string filePath, Action<long, long> progress, CancellationToken cancellationToken)
        {
            // Relative URLs resolve against the base. If the base ends in a slash, "files/a.exe"
            // lands under it; if not, its last segment is replaced. An absolute URL replaces the
            // base entirely.
            var request = WebRequest.Create(new Uri(_baseUri, url));
            // Cancelling aborts the request, which makes a pending GetResponse or Read throw.
            using (cancellationToken.Register(request.Abort))
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(filePath))
            {
                // 81920 bytes, the same buffer size Stream.CopyTo uses by default.
                var buffer = new byte[81920];
                long received = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    received += read;
                    // ContentLength is -1 when the server sends no length, so the reported total
                    // can be -1.
                    progress?.Invoke(received, response.ContentLength);
                }
            }

            // A cancel that arrives during the final read still throws here instead of returning
            // normally.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
