/*
 * Reads switches and values from the process command line on every property access, with nothing
 * cached. A switch is detected only when a whole argument equals the name exactly, with case
 * significant. A value argument is the item right after the first occurrence of its switch.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class CommandLineArgs
    {
        private const string LOCAL_CACHE = "localCache";
        private const string LOG_VIRTUAL_DRIVE = "logVirtualDrive";
        private const string LOG_AUTOMATION_SCRIPTS = "logAutomation";
        private const string RECONNECT_DELAY = "reconnectDelay";

        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable at index 0, so a switch is never
        /// found there.
        /// </summary>
        public static bool UseLocalCache => Environment.GetCommandLineArgs().Contains(LOCAL_CACHE);

        public static string LocalCachePath
        {
            get
            {
                if (!UseLocalCache)
                    throw new InvalidOperationException($"{LOCAL_CACHE} argument is not defined");

                var args = Environment.GetCommandLineArgs().ToList();
                var ind = args.IndexOf(LOCAL_CACHE);
                // With args [exe, localCache], Count 2 minus index 1 gives 1, which is less than
                // 2, so it throws. With [exe, localCache, path] the result is args[2].
                if (args.Count - ind < 2)
                    throw new InvalidOperationException("local cache path argument is not defined");

                return args[ind + 1];
            }
        }

        public static bool LogVirtualDrive => Environment.GetCommandLineArgs().Contains(LOG_VIRTUAL_DRIVE);
        public static bool LogAutomation => Environment.GetCommandLineArgs().Contains(LOG_AUTOMATION_SCRIPTS);

        public static int? ReconnectDelay
        {
            get
            {
                var args = Environment.GetCommandLineArgs();
                if (!args.Contains(RECONNECT_DELAY))
                    return null;
                
                var ind = args.ToList().IndexOf(RECONNECT_DELAY);
                // The switch is the last argument, so there is no value to read.
                if (args.Length - ind <= 1)  
                    throw new InvalidOperationException($"delay for reconnect argument is not properly defined (use format: {RECONNECT_DELAY} {{time in seconds}})");

                // Parses with invariant culture and NumberStyles.Integer, which allows surrounding
                // whitespace and a sign. For example, "reconnectDelay -5" yields -5 and
                // "reconnectDelay 5s" throws.
                bool success = int.TryParse(args[ind + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var reconnectDelay);
                if (!success)
                    throw new InvalidOperationException($"wrong value in seconds for reconnect argument (use format: {RECONNECT_DELAY} {{time in seconds}})");
                
                return reconnectDelay;
            }
        }
    }
}
