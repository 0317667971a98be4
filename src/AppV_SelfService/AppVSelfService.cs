/*
 * The event log threshold and the machine group list are static, so every caller in the process
 * shares them. DumpToEventLog drops any message whose level is above EventLogLevel. On the first
 * message it lets through, it tries once to register the event source. It then writes levels of 1
 * or below as errors and higher levels as information. Any failure while logging is swallowed, so
 * callers never see an exception from it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;

//
//  AppVSelfService - what the session lists share: the log levels, the event log and the machine's groups
//
namespace AppV_SelfService
{
    public class AppVSelfService
    {
        public enum LogLevels
        {
            StateDumps = 1,             // errors
            Debugging = 2,
            comparelogic = 7,
            ComplexDebugging = 8,
            verbose_commandprogress = 9,
            fun_with_fentavel = 10
        }

        /// <summary>
        /// This list starts empty and is the same list for every caller in the process.
        /// </summary>
        static public List<Principal> MachinesGroupsPrincipalList = new List<Principal>();

        // messages above this level are not logged
        static public int EventLogLevel = (int)LogLevels.StateDumps;

        /// <summary>
        /// This flag becomes true after the first attempt even if that attempt failed, so source
        /// creation is tried only once per process.
        /// </summary>
        private static bool EventLogCreationState = false;
        private static string eSource = "AppV-SelfService";
        private static string eLog = "LorroTia";

        /// <summary>
        /// For example, 3 gives "Session 3:", which callers use as a prefix for their messages.
        /// </summary>
        static public string PrintSessionId(int SessionId)
        {
            return "Session " + SessionId.ToString() + ":";
        }

        //event log stuff
        static private void InitializeEventLogs()
        {
            if (EventLogCreationState == false)
            {
                try
                {
                    if (!EventLog.SourceExists(eSource))
                    {
                        // The source is registered under the log named by eLog. Registering a
                        // source needs administrative rights, so this call can throw for an
                        // ordinary user.
                        EventLog.CreateEventSource(new EventSourceCreationData(eSource, eLog));
                    }
                }
                catch
                {
                    // this is not a complete fail because the EventLog may already be created
                }
                EventLogCreationState = true;
            }
        }

        static public void DumpToEventLog(int DebugLevel, string msg)
        {
            // A lower number means a more important message. With EventLogLevel 1, a level 9
            // message is dropped and a level 1 message is written.
            if (DebugLevel <= EventLogLevel)
            {
                try
                {
                    InitializeEventLogs();
                    // Level 1, and any lower value, is written as an Error entry; every higher
                    // level is written as Information.
                    if (DebugLevel <= (int)LogLevels.StateDumps)
                    {
                        // The level is also used as the event ID of the entry.
                        EventLog.WriteEntry(eSource, msg, EventLogEntryType.Error, DebugLevel);
                    }
                    else
                    {
                        EventLog.WriteEntry(eSource, msg, EventLogEntryType.Information, DebugLevel);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
