/*
 * A message-only exception whose type alone identifies the failed method case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestMethodFailedException : Exception
    {
        public RestMethodFailedException(string message) : base(message)
        {
        }
    }
}
