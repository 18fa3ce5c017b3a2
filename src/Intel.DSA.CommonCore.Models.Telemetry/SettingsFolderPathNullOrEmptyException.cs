/*
 * It declares no constructor of its own, so it carries the default Exception message.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class SettingsFolderPathNullOrEmptyException : Exception
    {
    }
}
