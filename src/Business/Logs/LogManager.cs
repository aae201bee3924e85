/*
 * Writes exceptions and messages to Trace under the Debug or Info category, for whatever listeners
 * are attached.
 */
using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.Logs
{
    public static class LogManager
    {
        public static void LogDebug(Exception exception) => Trace.WriteLine(exception, "Debug");

        public static void LogInfo(string message) => Trace.WriteLine(message, "Info");
    }
}
