/*
 * An exception that only passes its message on to Exception; its type alone marks the failure.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class IcipOpenDialogFailedException : Exception
    {
        public IcipOpenDialogFailedException(string message) : base(message)
        {
        }
    }
}
