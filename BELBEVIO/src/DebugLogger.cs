/*
 * ILogger that writes to the console, prefixing crashes with [CRASH] and events with [EVENT].
 */
using System;
using System.Collections.Generic;

namespace BELBEVIO
{
    public class DebugLogger : ILogger
    {
        public void WriteCrash(Exception exception, IDictionary<string, string> contextParameters = null)
        {
            // contextParameters is ignored; interpolating the exception prints its ToString text,
            // including message and stack trace.
            Console.WriteLine($"[CRASH] {exception}");
        }

        public void WriteEvent(string eventName, IDictionary<string, string> contextParameters = null)
        {
            Console.WriteLine($"[EVENT] {eventName}");
        }
    }
}
