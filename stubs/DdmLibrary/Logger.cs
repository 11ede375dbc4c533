/*
 * Stand-in for the host program's DdmLibrary logger: each call writes one timestamped line with
 * its level to the trace output.
 */
using System.Diagnostics;

namespace DdmLibrary
{
    public enum LogLevel
    {
        ERROR,
        Warning,
        Debug,
        USER_ACTION,
    }

    public static class Logger
    {
        public static void LogLine(LogLevel level, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }

        public static void LogLine(string message, LogLevel level)
        {
            LogLine(level, message);
        }
    }
}
