/*
 * Writes messages to the Windows event log under a fixed source in the Application log, and
 * creates that source on first use. Setting LogEvents to false silences it, and any exception
 * raised inside is swallowed.
 */
using System;
using System.Diagnostics;

namespace Marshal.Router
{
	internal class EventLogger
	{
		public const string sSource = "Marshal.Router";
		public const string sLog = "Application";
		public static bool LogEvents = true;
		public static void Log(string message, EventLogEntryType type)
		{
			if (EventLogger.LogEvents)
			{
				try
				{
					if (!EventLog.SourceExists(EventLogger.sSource))
					{
						EventLog.CreateEventSource(EventLogger.sSource, EventLogger.sLog);
					}
					EventLog.WriteEntry(EventLogger.sSource, message, type);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
