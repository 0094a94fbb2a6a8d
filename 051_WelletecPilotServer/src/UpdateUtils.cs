/*
 * Finds the folder that holds update packages, builds package paths in it and rejects files that
 * lie outside it. The assembly version is read once.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel.Security;
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Server
{
    class UpdateUtils
    {
        public static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version;

        public static string GetUpdatePathForCurrentOs()
        {
            // On any platform that reports Unix, this is an Update folder under the application
            // base directory; elsewhere it is a shared folder from SpecialDirectoryProvider.
            return IsLinux() ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update") : SpecialDirectoryProvider.CommonApplicationUpdateFolder;
        }

        public static void CheckAccess(string filePath)
        {
            var updateFolder = GetUpdatePathForCurrentOs();
            var path = Path.GetDirectoryName(filePath);
            // An exact string comparison of directories. If the folder is /app/Update, then
            // /app/Update/p.zip passes, while /app/Update/sub/p.zip or the same folder spelled
            // differently throws.
            if (updateFolder != path)
                throw new SecurityAccessDeniedException("Access denied");
        }

        /// <summary>
        /// Creates the folder if needed and returns the path without checking for the file. Version
        /// "1.2" gives Pilot-update_1.2.zip.
        /// </summary>
        public static string GetUpdatePackage(string version)
        {
            var path = GetUpdatePathForCurrentOs();
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            var filename = $"Pilot-update_{version}.zip";
            return Path.Combine(path, filename);
        }

        private static bool IsLinux()
        {
            var os = Environment.OSVersion;
            return os.Platform.Equals(PlatformID.Unix);
        }
    }
}
