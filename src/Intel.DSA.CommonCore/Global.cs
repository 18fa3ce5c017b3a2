/*
 * Holds the shared logging, telemetry, localization and registry services as settable static
 * properties, each created when the type initializes. Code reaches them through Global, so
 * assigning a property swaps the service for every later caller.
 */
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    public static class Global
    {
        public static ILogging Logging { get; set; } = new LoggingController();
        public static ITelemetry Telemetry { get; set; } = new TelemetryController();
        public static LocalizationController Localization { get; set; } = new LocalizationController();
        public static RegistryController Registry { get; set; } = new RegistryController();
    }
}
