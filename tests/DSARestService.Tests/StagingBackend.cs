/*
 * Runs a local HTTP server for tests and points the service at it through registry values. The
 * constructor starts the listener and its accept loop, then writes the settings; Dispose writes
 * production values back and closes the listener, which ends the loop. Each request is answered on
 * its own task: the catalog path gets a fixed JSON catalog, and any other path gets 100 KiB of
 * zeros sent slowly.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DSARestService.Tests
{
    /// <summary>
    /// A backend at BackendUrl.Staging, made the source environment while it runs: its DSA is this
    /// service's version, and its one update's package (for the graphics device) arrives slowly
    /// </summary>
    public sealed class StagingBackend : IDisposable
    {
        /// <summary>
        /// Matches the Id of the single update in CATALOG.
        /// </summary>
        public const int SLOW_UPDATE_ID = 7;
        private const string SETTINGS_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\DSA";
        /// <summary>
        /// The HardwareIds backslashes are escaped twice: C# turns four into two, which JSON reads
        /// as one.
        /// </summary>
        private const string CATALOG = "{\"LatestDsaVersion\":\"1.0.0.0\",\"DsaInstallerUrl\":\"Installer.exe\",\"Messages\":[]," +
                                       "\"Updates\":[{\"Id\":7,\"Name\":\"Slow\",\"Version\":\"99.0\",\"HardwareIds\":[\"PCI\\\\VEN_8086&DEV_46A6\"],\"PackageUrl\":\"slow.bin\"}]}";
        private readonly HttpListener _listener = new HttpListener();

        public StagingBackend()
        {
            // Fixed port, so Start throws if another listener already holds it.
            _listener.Prefixes.Add("http://127.0.0.1:28388/");
            _listener.Start();
            // Not awaited; the loop runs until Close makes GetContextAsync throw.
            Task.Run(Serve);
            Registry.SetValue(SETTINGS_PATH, "DataEnvironmentFlag", 1);
            Registry.SetValue(SETTINGS_PATH, "SourceEnvironment", "Staging");
        }

        private async Task Serve()
        {
            try
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    // Discarded so that a slow download never blocks accepting the next request.
                    var _ = Task.Run(() => Answer(context));
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                // stopped
            }
        }

        private static async Task Answer(HttpListenerContext context)
        {
            try
            {
                var output = context.Response.OutputStream;
                if (context.Request.Url.AbsolutePath == "/catalog.json")
                {
                    var catalog = Encoding.UTF8.GetBytes(CATALOG);
                    await output.WriteAsync(catalog, 0, catalog.Length);
                }
                else
                {
                    // 100 chunks × 1024 bytes = 102400, declared before any write.
                    context.Response.ContentLength64 = 100 * 1024;
                    for (var i = 0; i < 100; i++)
                    {
                        await output.WriteAsync(new byte[1024], 0, 1024);
                        await output.FlushAsync();
                        // 100 waits of 100 ms make each download last at least ten seconds.
                        await Task.Delay(100);
                    }
                }

                // Reached only when every write succeeds; a client abort throws and skips it.
                context.Response.Close();
            }
            catch (Exception)
            {
                // the download was cancelled
            }
        }

        public void Dispose()
        {
            // Writes fixed production values rather than restoring whatever was there before.
            Registry.SetValue(SETTINGS_PATH, "DataEnvironmentFlag", 0);
            Registry.SetValue(SETTINGS_PATH, "SourceEnvironment", "Production");
            _listener.Close();
        }
    }
}
