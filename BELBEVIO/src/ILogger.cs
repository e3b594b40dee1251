/*
 * Logging contract for crashes and named events; both take an optional string key-value context
 * that defaults to null.
 */
using System;
using System.Collections.Generic;

namespace BELBEVIO
{
    public interface ILogger
    {
        void WriteCrash(Exception exception, IDictionary<string, string> contextParameters = null);
        void WriteEvent(string eventName, IDictionary<string, string> contextParameters = null);
    }
}
