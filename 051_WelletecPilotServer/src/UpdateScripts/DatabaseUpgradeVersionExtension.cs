using System;
using System.Diagnostics;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version facts for update steps that refuse to upgrade a database directly: the running
    /// server's file version and the text telling which version the database must pass through
    /// first.
    /// </summary>
    internal static class DatabaseUpgradeVersionExtension
    {
        /// <summary>
        /// File version of the server assembly; when the assembly has no file of its own (a
        /// single-file program), that of the program file.
        /// </summary>
        public static FileVersionInfo GetCurrentAssemblyVersion()
        {
            var location = typeof(DatabaseUpgradeVersionExtension).Assembly.Location;
            return FileVersionInfo.GetVersionInfo(string.IsNullOrEmpty(location) ? Environment.ProcessPath : location);
        }

        public static string GetFormattedExceptionText(string currentVersion, string requiredVersion)
        {
            return $"The database is too old to be upgraded by server version {currentVersion}. " +
                   $"Upgrade it with server version {requiredVersion} first, then start this version again.";
        }
    }
}
