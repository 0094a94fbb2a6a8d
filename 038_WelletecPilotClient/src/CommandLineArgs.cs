/*
 * Reads switches from the process command line. Each property rescans
 * Environment.GetCommandLineArgs() on every access and matches whole arguments exactly and
 * case-sensitively.
 */
using System;
using System.Linq;

namespace Welletec.Pilot.Client
{
    public static class CommandLineArgs
    {
        private static string LOCAL_CACHE = "localCache";
        private static string LOG_VIRTUAL_DRIVE = "logVirtualDrive";
        private static string LOG_AUTOMATION_SCRIPTS = "logAutomation";

        public static bool UseLocalCache => Environment.GetCommandLineArgs().Contains(LOCAL_CACHE);
        public static string LocalCachePath
        {
            get
            {
                if (!UseLocalCache)
                {
                    throw new InvalidOperationException($"{LOCAL_CACHE} argument is not defined");
                }
                // The path is the argument right after the first localCache. For [app, localCache,
                // D:\cache], idx is 1 and Count - idx is 2, so D:\cache is returned; a trailing
                // localCache gives 1 and throws.
                var args = Environment.GetCommandLineArgs().ToList();
                var idx = args.IndexOf(LOCAL_CACHE);
                if (args.Count - idx < 2)
                {
                    throw new InvalidOperationException("local cache path argument is not defined");
                }
                return args[idx + 1];
            }
        }

        public static bool LogVirtualDrive => Environment.GetCommandLineArgs().Contains(LOG_VIRTUAL_DRIVE);
        public static bool LogAutomation => Environment.GetCommandLineArgs().Contains(LOG_AUTOMATION_SCRIPTS);
    }
}
