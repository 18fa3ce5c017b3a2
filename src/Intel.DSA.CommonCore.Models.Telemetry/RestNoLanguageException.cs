/*
 * A message-only exception whose type identifies the missing-language case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestNoLanguageException : Exception
    {
        public RestNoLanguageException(string message) : base(message)
        {
        }
    }
}
