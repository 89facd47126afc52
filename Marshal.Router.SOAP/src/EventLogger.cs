/*
 * Writes messages to the Windows Application event log under a fixed source, creating the source
 * on first use. LogEvents switches logging off. Any failure, such as lacking rights to create the
 * source, is swallowed so logging never throws.
 */
using System.Diagnostics;
using System;

namespace Marshal.Router.SOAP
{
    public class EventLogger
    {
        public static bool LogEvents = true;

        public const string sSource = "Marshal SOAP Router";
        public const string sLog = "Application";

        public static void Log(string message, EventLogEntryType type = EventLogEntryType.Error)
        {
            if(LogEvents)
            {
                try
                {
                    if(!EventLog.SourceExists(sSource))
                    {
                        EventLog.CreateEventSource(sSource, sLog);
                    }
                    
                    EventLog.WriteEntry(sSource, message, type);
                }
                catch(Exception)
                { }
            }
        }
    }
}
