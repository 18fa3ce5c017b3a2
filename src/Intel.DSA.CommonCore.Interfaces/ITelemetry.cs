/*
 * Records an exception from a source type and reports whether telemetry is opted in.
 */
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ITelemetry
    {
        void RecordException(Exception exception, Type source, bool fromIntegrationBridge = false);
        bool GetOptIn();
    }
}
