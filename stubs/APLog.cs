// Stand-in for the plugin SDK's logger, which no package registry serves. It holds only what
// LicenceRemoteObjectWrapper calls, and writes one line to standard error for each call.
using System;

namespace ASM300PluginSDK.ApLogLib
{
    public static class APLog
    {
        public enum LogLevel
        {
            Error,
            Info
        }
        public static void PrintEx(string category, LogLevel level, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}", DateTime.Now, category, level, message);
        }
    }
}
