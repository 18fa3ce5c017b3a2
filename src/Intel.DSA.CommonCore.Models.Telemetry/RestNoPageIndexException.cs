/*
 * A message-only exception whose type identifies the missing-page-index case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoPageIndexException : Exception
    {
        public RestNoPageIndexException(string message) : base(message)
        {
        }
    }
}
