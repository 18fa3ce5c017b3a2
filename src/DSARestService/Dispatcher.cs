/*
 * Routes REST API calls, each already parsed into a BaseApiMethod carrying a method name, HTTP
 * verb, version, string parameters and a flag for integration-bridge calls, to the detection,
 * download, install, self-update, settings, hide and report controllers, and wraps each result in
 * an ApiResponse. Dispatch checks the API version first and hands valid calls to V1Dispatch, which
 * picks a branch by method name, checks the verb through IsSupportedVerb, then validates
 * parameters or the JSON body before calling a controller. Bad input yields 400, a wrong verb or
 * unknown method 405, and any exception 500, with most failures also reported to global telemetry.
 * The settings, listener, hidden-item and install-history collaborators are held in properties set
 * by the constructor and read only inside this class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Intel.DSAService.Proxies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DSARestService.ClientInterfaces;
using DSARestService.ClientModels;
using DSARestService.ClientServices;
using DSAServiceCore;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.DsaApp;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;

namespace DSARestService
{
    /// <summary>
    /// Stateless between calls apart from the collaborator properties, so one instance can serve
    /// any number of requests; each branch that needs a controller beyond those properties creates
    /// a fresh one per call.
    /// </summary>
    public class Dispatcher : IDispatcher
    {
        public ITelemetry Telemetry { get; set; }
        /// <summary>
        /// Setter is public but getter private, so replacements can be assigned from outside while
        /// only this class reads the value; settings branches call it without a null check, so it
        /// must not be set to null.
        /// </summary>
        public IClientSettings ClientSettings { private get; set; }
        /// <summary>
        /// May be null; the websocket branch checks for that and reports no port.
        /// </summary>
        public IWebSocketListener WebSocketListener { private get; set; }
        public IHiddenUpdates HiddenUpdates { private get; set; }
        public IHiddenMessages HiddenMessages { private get; set; }
        /// <summary>
        /// Read by the installhistory/getpage branch without a null check.
        /// </summary>
        public InstallHistoryController InstallHistory { private get; set; }
        private readonly string[] _supportedVerbs = {"GET", "PATCH", "POST", "PUT"};

        public Dispatcher()
        {
            // Client-facing settings are built over a new SettingsController instance for each
            // Dispatcher.
            ClientSettings = new ClientSettingsController(new SettingsController());
            // The listener and install history are copied from DsaApp when the Dispatcher is
            // built, so a listener DsaApp creates afterwards is not seen by this instance.
            WebSocketListener = DsaApp.WebSocketHttpListener;
            HiddenUpdates = new HiddenUpdatesController();
            HiddenMessages = new HiddenMessagesController();
            InstallHistory = DsaApp.InstallHistory;
        }

        /// <summary>
        /// Entry point: returns 404 for an unsupported version, otherwise the V1Dispatch result, so
        /// only one handler set exists and every valid version is served by it.
        /// </summary>
        public async Task<ApiResponse> Dispatch(BaseApiMethod method)
        {
            var versionController = new VersionController();
            if (versionController.ValidVersion(method.Version))
            {
                try
                {
                    // V1Dispatch catches its own exceptions, so this catch only turns into a 500
                    // whatever still escapes it; the exception text, stack trace included, goes
                    // back in the message.
                    return await V1Dispatch(method);
                }
                catch (Exception exception)
                {
                    return new ApiResponse
                    {
                        StatusCode = 500,
                        Message = $"Dispatcher.Dispatch: Unhandled exception: {exception}"
                    };
                }
            }

            return new ApiResponse
            {
                StatusCode = 404,
                Message = $"Dispatcher.Dispatch: API version ${method.Version} not supported"
            };
        }

        /// <summary>
        /// Each case fills the shared response object and breaks, and the single return at the end
        /// hands it back; the shape of every result comes from the Populate calls in the case that
        /// ran, and a case that neither populates nor throws leaves the response as constructed.
        /// </summary>
        private async Task<ApiResponse> V1Dispatch(BaseApiMethod method)
        {
            var response = new ApiResponse();
            try
            {
                // Method names are matched exactly and case-sensitively, so "Ping" lands in the
                // default branch and gets 405.
                switch (method.Method)
                {
                    case "ping":
                        // Every case starts with this verb check; on a mismatch the helper has
                        // already written 405 into the response, so breaking out is enough.
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }
                        // Echo test: a numeric id comes back doubled, e.g. id "21" returns {"id":
                        // 42}; "abc" fails TryParse and returns 400.
                        if (method.Parameters.ContainsKey("id"))
                        {
                            if (Int32.TryParse(method.Parameters["id"], out var id))
                            {
                                response.Populate(200, content: new Dictionary<string, int>
                                {
                                    { "id", id * 2 }
                                });
                            }
                            else
                            {
                                response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with invalid data");
                                Global.Telemetry.RecordException(new RestInvalidDataException(method.Method),
                                    GetType());
                            }
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called without id");
                            // This and some other RecordException calls also pass
                            // FromIntegrationBridge as a third argument, while others pass only
                            // the type.
                            Global.Telemetry.RecordException(new RestNoIdException(method.Method),
                                GetType(), method.FromIntegrationBridge);
                        }
                        break;

                    // Three scan variants share validation and language resolution, and differ
                    // only in the Detect call chosen further down.
                    case "detect/getproductsanddownloads" :
                    case "detect/getproductsanddownloadsrefresh" :
                    case "detect/getproductsanddownloadsafterinstall" :
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }

                        // Stays 0 when pagesize is absent, and TryParse also writes 0 when the
                        // value is not an integer, so "ten" and a missing key give the same page
                        // size.
                        var pageSize = 0;
                        // Integration-bridge calls may omit language and country; all other
                        // callers must send both or get 400.
                        var validLanguageAndCountry = method.Parameters.ContainsKey("language") && method.Parameters.ContainsKey("country");
                        if (validLanguageAndCountry || method.FromIntegrationBridge)
                        {
                            if (method.Parameters.ContainsKey("pagesize"))
                            {
                                Int32.TryParse(method.Parameters["pagesize"], out pageSize);
                            }

                            UserLanguage lang;
                            // Only a bridge call lacking one of the pair takes its language from
                            // stored settings and the system default; a bridge call with both,
                            // e.g. language "en" and country "us", resolves from those values like
                            // any other caller.
                            if (method.FromIntegrationBridge && !validLanguageAndCountry)
                            {
                                var settings = new SettingsReadController();
                                var languageSetting = settings.GetLanguageSetting();
                                var systemDefaultLanguage = settings.GetSystemDefaultLanguage();

                                lang = Global.Localization.GetUserLanguageFromLanguageSetting(
                                    languageSetting, systemDefaultLanguage);
                            }
                            else
                            {
                                lang = Global.Localization.GetUserLanguageFromUriPath(method.Parameters["language"],
                                    method.Parameters["country"]);
                            }

                            var detect = new Detect();
                            ScanResults scanResults;
                            // The exact method name picks the Detect call; anything that is not
                            // one of the first two names reaches this point only as
                            // "afterinstall".
                            if (method.Method == "detect/getproductsanddownloads")
                            {
                                scanResults = await detect.GetProductsAndDownloads(lang, pageSize, method.FromIntegrationBridge);
                            }
                            else if (method.Method == "detect/getproductsanddownloadsrefresh")
                            {
                                scanResults = await detect.GetProductsAndDownloadsRefresh(lang, pageSize, method.FromIntegrationBridge);
                            }
                            else
                            {
                                scanResults = await detect.GetProductsAndDownloadsAfterInstall(lang, pageSize, method.FromIntegrationBridge);
                            }

                            // Don't save logs in production builds.
                            if (!Common.IsProdBuild())
                            {
                                try
                                {
                                    Logging.SaveLogFile(
                                        JsonConvert.SerializeObject(scanResults, Formatting.Indented),
                                        method.Method.Replace("/", "-") + ".json");
                                }
                                catch
                                {
                                    // ignored
                                }
                            }

                            response.Populate(200, content: scanResults);
                        }
                        else
                        {
                            // Only language and country decide the branch, but telemetry below
                            // records one exception for each of language, country, pageindex and
                            // pagesize absent, so a call lacking all four yields four records.
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called without valid language, country, or install history size");

                            if (!method.Parameters.ContainsKey("language"))
                            {
                                Global.Telemetry.RecordException(new RestNoLanguageException(method.Method), GetType());
                            }

                            if (!method.Parameters.ContainsKey("country"))
                            {
                                Global.Telemetry.RecordException(new RestNoCountryException(method.Method), GetType(), method.FromIntegrationBridge);
                            }

                            if (!method.Parameters.ContainsKey("pageindex"))
                            {
                                Global.Telemetry.RecordException(new RestNoPageIndexException(method.Method), GetType());
                            }

                            if (!method.Parameters.ContainsKey("pagesize"))
                            {
                                Global.Telemetry.RecordException(new RestNoPageSizeException(method.Method), GetType());
                            }
                        }
                        break;

                    case "download":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        // The body arrives as a string under the "__requestbody" parameter key; a
                        // missing key yields 400, while malformed JSON or a body without an ids
                        // array throws and reaches the outer catch as 500.
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            var request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            // Expects {"ids": [..]} with integer entries, e.g. {"ids": [3, 7]}
                            // gives a list of 3 and 7.
                            List<int> ids = request.ids.ToObject<List<int>>();

                            var download = new Download();
                            await download.Start(ids, method.FromIntegrationBridge);
                            // Success returns an empty object once Start has completed.
                            response.Populate(200, content: new object());
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),
                                GetType(), method.FromIntegrationBridge);
                        }
                        break;

                    case "download/progress" :
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }

                        // A new Download instance is created just to read progress.
                        var progress = new Download();
                        AllDownloadsStatus downloadProgress = await progress.GetProgress();
                        response.Populate(200, content: downloadProgress);
                        break;

                    case "download/cancel" :
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            var cancelDownloadRequestBody = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            var cancel = new Download();
                            // The body must hold an integer id; -1 is passed on as null and any
                            // other value as itself, e.g. {"id": 5} calls Cancel(5) and {"id": -1}
                            // calls Cancel(null).
                            int id = cancelDownloadRequestBody.id;
                            var cancelDownloadResponse = await cancel.Cancel(id == -1 ? (int?)null : id);
                            response.Populate(200, content: cancelDownloadResponse);
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),
                                GetType(), method.FromIntegrationBridge);
                        }
                        break;

                    case "selfupdate/islatest":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }

                        var selfUpdate = new SelfUpdate();
                        IsLatestResult isLatestResult = await selfUpdate.IsLatest();
                        response.Populate(200, content: isLatestResult);
                        break;

                    case "selfupdate/update" :
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        var selfUpdateUpdate = new SelfUpdate();
                        // The telemetry initiator records who asked: bridge calls are tagged
                        // UserApp, all others SelfUpdateUpdateApiCall.
                        var telemetrySource = method.FromIntegrationBridge ? TelemetryRequestInitiator.UserApp : TelemetryRequestInitiator.SelfUpdateUpdateApiCall;
                        // Update is called without await, and its return value is placed in the
                        // response as is.
                        var updateResult = selfUpdateUpdate.Update(telemetrySource);
                        response.Populate(200, content: updateResult);
                        break;

                    case "settings/get":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }
                        // Unlike the detect branch there is no bridge fallback here; both language
                        // and country are required from every caller.
                        if (method.Parameters.ContainsKey("language") && method.Parameters.ContainsKey("country"))
                        {
                            var lang = Global.Localization.GetUserLanguageFromUriPath(method.Parameters["language"],
                                method.Parameters["country"]);
                            var settings = ClientSettings.GetAllSettings(lang);
                            response.Populate(200, content: settings);
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called without language and/or country");
                            // Each missing key gets its own telemetry record, so a call with
                            // neither produces two.
                            if (!method.Parameters.ContainsKey("language"))
                            {
                                Global.Telemetry.RecordException(new RestNoLanguageException(method.Method), GetType());
                            }

                            if (!method.Parameters.ContainsKey("country"))
                            {
                                Global.Telemetry.RecordException(new RestNoCountryException(method.Method), GetType());
                            }
                        }
                        break;

                    case "settings/set" :
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            var request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);

                            // Name and Value must both be JSON strings, e.g. {"Name": "x",
                            // "Value": "1"} passes while {"Name": "x", "Value": 1} has an Integer
                            // Value and returns 400; a body lacking Name or Value throws when Type
                            // is read and becomes a 500.
                            if (!(request.Name.Type == JTokenType.String && request.Value.Type == JTokenType.String))
                            {
                                response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                       "called with invalid data");
                                Global.Telemetry.RecordException(new RestInvalidDataException(method.Method), GetType());
                                // Leaves the switch at once, skipping SetSetting, with the 400
                                // already in the response.
                                break;
                            }

                            var result = ClientSettings.SetSetting(request.Name.ToString(), request.Value.ToString());
                            // Whatever SetSetting returns goes back with 200.
                            response.Populate(200, content: result);
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType());
                        }
                        break;

                    case "settings/openicip" :
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        var openIcip = ClientSettings.OpenIcip();
                        response.Populate(200, content: openIcip);
                        break;

                    case "settings/openfolder":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        var openFolder = ClientSettings.OpenFolder();
                        response.Populate(200, content: openFolder);
                        break;

                    case "settings/openfolderdialog":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        var folder = ClientSettings.OpenFolderDialog();
                        response.Populate(200, content: folder);
                        break;

                    case "settings/remainingrefreshes":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }

                        // Counted at the current UTC time with freshly built settings and
                        // build-kind controllers, and returned under the key "RemainingRefreshes".
                        var count = SessionController.GetRemainingRefreshes(DateTime.UtcNow,
                            new SettingsController(),
                            new Intel.DSA.CommonCore.Controllers.BuildKindController());

                        response.Populate(200, content: new Dictionary<string, object>
                            {
                                {"RemainingRefreshes", count}
                            });
                        break;

                    case "update/sethiddenstatus" :
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            // The language for this branch always comes from stored settings and
                            // the system default, never from request parameters.
                            var settings = new SettingsReadController();
                            var languageSetting = settings.GetLanguageSetting();
                            var systemDefaultLanguage = settings.GetSystemDefaultLanguage();

                            var lang = Global.Localization.GetUserLanguageFromLanguageSetting(
                                languageSetting, systemDefaultLanguage);
                            var request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);

                            // UpdateId, Hidden and Duration are passed as the text of their JSON
                            // tokens; a body lacking any of them throws and reaches the outer
                            // catch. The return code decides the result, and hiddenUntil is used
                            // only when it is 0.
                            int errorCode = HiddenUpdates.SetUpdateHiddenStatus(request.UpdateId.ToString(),
                                request.Hidden.ToString(), request.Duration.ToString(), lang, out string hiddenUntil);
                            // Both outcomes return HTTP 200; callers must read Success and
                            // ErrorCode to learn whether the change was applied.
                            if (errorCode == 0)
                            {
                                response.Populate(200, content: new Dictionary<string, object>
                                {
                                    { "Success", true },
                                    { "HiddenUntil", hiddenUntil },
                                    { "ErrorCode" , errorCode}
                                });
                            }
                            else
                            {
                                response.Populate(200, content: new Dictionary<string, object>
                                {
                                    { "Success", false },
                                    { "HiddenUntil", "" },
                                    { "ErrorCode" , errorCode}
                                });
                            }
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                    "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType());
                        }
                        break;

                    case "install":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            var request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            List<int> requestIds = request.ids.ToObject<List<int>>();
                            // Plain install is the default; only bridge calls can choose another
                            // mode, read from the body's "mode" field and converted to InstallMode
                            // at run time, and a value that will not convert throws into the outer
                            // catch.
                            var mode = InstallMode.Install;
                            if (method.FromIntegrationBridge)
                            {
                                mode = request.mode;
                            }
                            try
                            {
                                var install = new Install();
                                await install.Start(requestIds, mode, method.FromIntegrationBridge);
                                response.Populate(200, content: new object());
                            }
                            catch (RebootRequiredException)
                            {
                                response.Populate(200, content: new Dictionary<string, int>
                                {
                                    { "errorCode", 1 }
                                });
                            }
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),
                                GetType(), method.FromIntegrationBridge);
                        }
                        break;

                    case "install/progress":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }
                        // Progress comes back as the dictionary the new Install instance produces,
                        // passed through unchanged.
                        var installProgress = new Install();
                        Dictionary<string, object> status = await installProgress.GetProgress();
                        response.Populate(200, content: status);
                        break;

                    case "install/cancel":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            var cancelInstallRequestBody = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            var cancel = new Install();
                            // Same -1 rule as download cancel: {"id": -1} calls Cancel(null), any
                            // other integer is passed as is.
                            int id = cancelInstallRequestBody.id;
                            var cancelResponse = await cancel.Cancel(id == -1 ? (int?)null : id);
                            response.Populate(200, content: cancelResponse);
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),
                                GetType(), method.FromIntegrationBridge);
                        }
                        break;

                    case "installhistory/getpage":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }
                        // Both keys are required, and their values go to the history controller as
                        // raw strings, unparsed here.
                        if (method.Parameters.ContainsKey("pageindex") && method.Parameters.ContainsKey("pagesize"))
                        {
                            var installedAppList = InstallHistory.GetInstallHistoryPage(
                                method.Parameters["pageindex"],
                                method.Parameters["pagesize"]);
                            response.Populate(200, content: installedAppList);
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called without index and/or size");
                            // Each missing key is recorded separately, as in the settings/get
                            // branch.
                            if (!method.Parameters.ContainsKey("pageindex"))
                            {
                                Global.Telemetry.RecordException(new RestNoPageIndexException(method.Method), GetType());
                            }

                            if (!method.Parameters.ContainsKey("pagesize"))
                            {
                                Global.Telemetry.RecordException(new RestNoPageSizeException(method.Method), GetType());
                            }
                        }
                        break;

                    case "report/save":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }

                        // Although the verb is POST, the branch only builds the report and returns
                        // its HTML as content with an empty message; nothing in this branch writes
                        // a file.
                        var report = new Report();
                        var reportHtml = report.ReportHtml();
                        response.Populate(200, string.Empty, reportHtml);
                        break;

                    // Provides Websocket info to the UI
                    case "websocket":
                        if (!IsSupportedVerb(method, response, "GET"))
                        {
                            break;
                        }

                        // The port is reported as null when no listener exists or when its port
                        // reads 0, e.g. a listener on 8080 gives {"Port": 8080} and one on 0 gives
                        // {"Port": null}.
                        int? wsPort = null;
                        if (WebSocketListener != null)
                        {
                            wsPort = WebSocketListener.HttpPort;
                            if (wsPort == 0)
                            {
                                wsPort = null;
                            }
                        }

                        response.Populate(200, content: new Dictionary<string, int?>
                        {
                            {"Port", wsPort}
                        });
                        break;

                    case "message/sethiddenstatus":
                        if (!IsSupportedVerb(method, response, "POST"))
                        {
                            break;
                        }
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            // MessageId, Hidden and Duration go over as token text; unlike update
                            // hiding, no language is resolved and no HiddenUntil is returned.
                            var request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);

                            int errorCode = HiddenMessages.SetMessageHiddenStatus(request.MessageId.ToString(),
                                request.Hidden.ToString(), request.Duration.ToString());
                            // As with update hiding, failure still returns 200, with Success false
                            // and the non-zero code.
                            if (errorCode == 0)
                            {
                                response.Populate(200, content: new Dictionary<string, object>
                                {
                                    { "Success", true },
                                    { "ErrorCode" , errorCode}
                                });
                            }
                            else
                            {
                                response.Populate(200, content: new Dictionary<string, object>
                                {
                                    { "Success", false },
                                    { "ErrorCode" , errorCode}
                                });
                            }
                        }
                        else
                        {
                            response.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} " +
                                                   "called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType());
                        }
                        break;

                    default:
                        // Unknown method names give 405, the same status as a wrong verb, and are
                        // also recorded in telemetry.
                        response.Populate(405, $"Dispatcher.V1Dispatch: {method.Method} not supported");
                        Global.Telemetry.RecordException(new RestUnsupportedMethodException(method.Method),
                            GetType(), method.FromIntegrationBridge);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Catches everything from the cases above, including JSON parse errors, dynamic
                // member errors and controller failures; the error is traced, the response is
                // overwritten with 500, and telemetry gets the exception type's full name joined
                // to the method, e.g. "Newtonsoft.Json.JsonReaderException download".
                Logging.TraceError(method.Method + " failed", exception, GetType());
                response.Populate(500, $"Dispatch.V1Dispatch: {method.Method} failed: {exception}");
                Global.Telemetry.RecordException(new RestMethodFailedException($"{exception.GetType().FullName} {method.Method}"),
                    GetType(), method.FromIntegrationBridge);
            }

            return response;
        }

        /// <summary>
        /// Shared guard for every case: an exact, case-sensitive match of the request verb against
        /// the one verb the case accepts, so "get" does not match "GET".
        /// </summary>
        private static bool IsSupportedVerb(BaseApiMethod method, ApiResponse response, string verb)
        {
            if (method.HttpMethod == verb) return true;

            // Writes the 405 into the caller's response before returning false, so callers need
            // only break.
            response.Populate(405, $"Dispatcher.V1Dispatch: {method.Method} does not support {method.HttpMethod}");
            return false;
        }
    }
}
