/*
 * Who started a telemetry request: the user's app or a self-update API call.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum TelemetryRequestInitiator
    {
        UserApp,
        SelfUpdateUpdateApiCall
    }
}
