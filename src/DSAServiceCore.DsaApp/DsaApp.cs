/*
 * Starts the service: removes certificates, loads the install history, starts the WebSocket
 * server, then opens an HTTP listener on localhost. Both ports come from app settings. A
 * background loop accepts each request and answers it on its own task: it hands the URL path,
 * minus its leading slash, and the request to the dispatcher, and writes the result back as JSON.
 * Stop closes the listener, which ends the loop, then stops the WebSocket server. Main starts the
 * service and then blocks its thread forever.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DSARestService;
using DSAServiceCore.Controllers;
using Intel.DSA.CommonCore;
using Newtonsoft.Json;

namespace DSAServiceCore.DsaApp
{
    /// <summary>
    /// The service's start: serves the REST API on localhost until stopped
    /// </summary>
    public static class DsaApp
    {
        private static HttpListener _httpListener;
        private static Dispatcher _dispatcher;

        public static WebSocketHttpListener WebSocketHttpListener { get; private set; }
        public static InstallHistoryController InstallHistory { get; private set; }

        public static void Main()
        {
            Start();
            Console.WriteLine($"DSA service listening on http://localhost:{ConfigurationManager.AppSettings["RestPort"]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start()
        {
            new SslCertificateController().RemoveCertificates();
            InstallHistory = new InstallHistoryController();
            // Loaded before the listener opens, so requests never see an empty history from before
            // loading.
            InstallHistory.Load();
            WebSocketHttpListener = new WebSocketHttpListener();
            // int.Parse throws if the setting is missing or not a number, which aborts Start
            // before the HTTP listener opens.
            WebSocketHttpListener.Start(int.Parse(ConfigurationManager.AppSettings["WebSocketPort"]));
            _dispatcher = new Dispatcher();

            _httpListener = new HttpListener();
            _httpListener.Prefixes.Add($"http://localhost:{ConfigurationManager.AppSettings["RestPort"]}/");
            _httpListener.Start();
            // Runs on the thread pool, so Start returns as soon as the listener is open.
            Task.Run(Serve);
        }

        public static void Stop()
        {
            _httpListener.Close();
            WebSocketHttpListener.Stop();
        }

        private static async Task Serve()
        {
            try
            {
                // The loop ends only when Close makes GetContextAsync throw HttpListenerException
                // or ObjectDisposedException, which the catch treats as a stop.
                while (true)
                {
                    var context = await _httpListener.GetContextAsync();
                    // Not awaited, so a slow request does not delay accepting the next one.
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
            ApiResponse response;
            try
            {
                var method = new ApiMethod(context.Request.Url.AbsolutePath.Substring(1), context.Request);
                response = await _dispatcher.Dispatch(method);
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(context.Request.Url.AbsolutePath, e, typeof(DsaApp));
                // Any failure while building or dispatching the call becomes a 400 reply whose
                // message is the exception text.
                response = new ApiResponse().Populate(400, e.Message);
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
            // The HTTP status copies the status code carried inside the ApiResponse.
            context.Response.StatusCode = response.StatusCode;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
