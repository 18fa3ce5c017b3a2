/*
 * A message-only exception whose type identifies the missing-id case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoIdException : Exception
    {
        public RestNoIdException(string message) : base(message)
        {
        }
    }
}
