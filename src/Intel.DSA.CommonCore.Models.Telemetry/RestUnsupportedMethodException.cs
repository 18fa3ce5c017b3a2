/*
 * A message-only exception whose type alone identifies the unsupported-method case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestUnsupportedMethodException : Exception
    {
        public RestUnsupportedMethodException(string message) : base(message)
        {
        }
    }
}
