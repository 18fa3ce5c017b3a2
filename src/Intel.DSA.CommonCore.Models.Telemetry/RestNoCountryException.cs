/*
 * A message-only exception whose type identifies the missing-country case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoCountryException : Exception
    {
        public RestNoCountryException(string message) : base(message)
        {
        }
    }
}
