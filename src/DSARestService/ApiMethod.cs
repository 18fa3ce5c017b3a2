/*
 * Parses an incoming HTTP listener request into a versioned API call. The path supplies the
 * version and the lowercased method name. Query-string pairs, and the raw body of PATCH, POST or
 * PUT requests that have one, go into the inherited Parameters. An identity header sets
 * FromIntegrationBridge, and any parsing failure surfaces as one "Invalid API call" exception.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;

namespace DSARestService
{
    public class ApiMethod : BaseApiMethod
    {
        public const string REQUEST_BODY_KEY = "__requestbody";

        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_PATCH = "PATCH";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_PUT = "PUT";
        public const string DSA_IDENTITY_HEADER = "X-Dsa-Identity";
        public const string DSA_IDENTITY_VALUE = "DsaIntegrationBridge";

        private readonly string[] _bodyVerbs = {HTTP_METHOD_PATCH, HTTP_METHOD_POST, HTTP_METHOD_PUT};

        public ApiMethod(string apiPath, HttpListenerRequest request)
        {
            HttpMethod = request.HttpMethod;

            try
            {
                if (apiPath.Length < 4)
                    throw new Exception("Unexpected format");

                // The first character is skipped and the version runs up to the first slash, so
                // "v2.1/Scan" gives slashIndex 4, version "2.1" and Method "scan". A path that
                // starts with a slash, or has a single character before its first slash, fails
                // here.
                var slashIndex = apiPath.IndexOf(@"/", StringComparison.Ordinal);
                if (slashIndex < 2)
                    throw new Exception("Unexpected format");

                var version = apiPath.Substring(1, slashIndex - 1);
                // A bare major number such as "2" becomes "2.0" because Version needs at least two
                // components.
                if (!version.Contains(@"."))
                    version += @".0";
                Version = new Version(version);

                Method = apiPath.Remove(0, slashIndex + 1).ToLowerInvariant();
                if (Method == "")
                    throw new Exception("No method found");

                if (request.QueryString.HasKeys())
                {
                    foreach (var key in request.QueryString.AllKeys)
                        Parameters.Add(key.ToLowerInvariant(), request.QueryString[key]);
                }

                // The header must match exactly, and a missing header compares as null and yields
                // false.
                if (Equals(request.Headers[DSA_IDENTITY_HEADER], DSA_IDENTITY_VALUE))
                {
                    FromIntegrationBridge = true;
                }
                else
                {
                    FromIntegrationBridge = false;
                }

                // Only PATCH, POST and PUT bodies are read, and the verb match is case-sensitive.
                if (_bodyVerbs.All(v => v != HttpMethod))
                    return;

                if (!request.HasEntityBody)
                    return;

                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    var body = reader.ReadToEnd();
                    request.InputStream.Close();
                    Parameters.Add(REQUEST_BODY_KEY, body);
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with the original kept as the inner exception.
                throw new Exception("Invalid API call", ex);
            }
        }
    }
}
