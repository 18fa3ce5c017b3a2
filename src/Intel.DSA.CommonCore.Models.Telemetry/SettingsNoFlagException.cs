/*
 * A message-only exception whose type identifies the missing-flag case.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsNoFlagException : Exception
    {
        public SettingsNoFlagException(string message) : base(message)
        {
        }
    }
}
