/*
 * An exception that carries only the message given to its constructor.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsWrongTypeException : Exception
    {
        public SettingsWrongTypeException(string message) : base(message)
        {
        }
    }
}
