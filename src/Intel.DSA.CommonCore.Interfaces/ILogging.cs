/*
 * Logging calls for information and errors, each tagged with a source type, plus SaveLogFile to
 * write whole content to a named file.
 */
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILogging
    {
        void TraceInformation(string message, Type source);
        void TraceError(Exception exception, Type source);
        void TraceError(string message, Type source);
        void TraceError(string message, Exception exception, Type source);
        void SaveLogFile(string content, string fileName);
    }
}
