/*
 * A message-only exception whose type alone identifies the failure to open a folder.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsOpenFolderFailedException : Exception
    {
        public SettingsOpenFolderFailedException(string message) : base(message)
        {
        }
    }
}
