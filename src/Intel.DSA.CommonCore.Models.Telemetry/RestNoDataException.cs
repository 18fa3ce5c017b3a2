/*
 * A message-only exception whose type identifies the missing-data case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoDataException : Exception
    {
        public RestNoDataException(string message) : base(message)
        {
        }
    }
}
