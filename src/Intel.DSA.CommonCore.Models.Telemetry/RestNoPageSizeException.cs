/*
 * A message-only exception whose type identifies the missing-page-size case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoPageSizeException : Exception
    {
        public RestNoPageSizeException(string message) : base(message)
        {
        }
    }
}
