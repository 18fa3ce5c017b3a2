/*
 * Describes one incoming API call (version, method name, HTTP verb, origin and string parameters)
 * for IDispatcher.Dispatch.
 */
using System;
using System.Collections.Generic;

namespace DSARestService
{
    public class BaseApiMethod
    {
        public Version Version { get; set; }
        public string Method { get; set; }
        public string HttpMethod { get; set; }
        public bool FromIntegrationBridge { get; set; }
        /// <summary>
        /// Starts empty so handlers can look up parameters without a null check.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }
}
