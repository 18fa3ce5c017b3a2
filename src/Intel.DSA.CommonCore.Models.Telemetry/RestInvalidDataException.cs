/*
 * An exception that carries only a message; its type alone identifies the case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class RestInvalidDataException : Exception
    {
        public RestInvalidDataException(string message) : base(message)
        {
        }
    }
}
