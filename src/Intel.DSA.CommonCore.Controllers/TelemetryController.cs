using System;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Records telemetry events in the local log; Intel's telemetry server is not part of this service.
    /// </summary>
    public class TelemetryController : ITelemetry
    {
        public void RecordException(Exception exception, Type source, bool fromIntegrationBridge = false)
        {
            Global.Logging.TraceError($"Telemetry {exception.GetType().Name}: {exception.Message}" +
                                      (fromIntegrationBridge ? " (integration bridge)" : ""), source);
        }

        public bool GetOptIn()
        {
            return Global.Registry.GetIntValue(RegistryHive.LocalMachine, @"SOFTWARE\Intel\SUR\ICIP", "Consent", 0) == 1;
        }
    }
}
