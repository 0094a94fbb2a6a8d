/*
 * Locates the folder that holds server update packages, which differs by operating system, builds
 * package paths inside it, and rejects files that lie outside it.
 */
using System.IO;
using System.ServiceModel.Security;
using Welletec.Pilot.Common;
using System;
using System.Reflection;

namespace Welletec.Pilot.Server
{
    class UpdateUtils
    {
        /// <summary>
        /// Version of the running assembly, read once when the class is first used.
        /// </summary>
        public static readonly Version Version = Assembly.GetExecutingAssembly().GetName().Version;

        public static string GetUpdatePathForCurrentOs()
        {
            // Any Unix platform id selects the Update folder beside the application.
            return IsLinux() ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update") : 
                SpecialDirectoryProvider.CommonApplicationUpdateFolder;
        }

        public static void CheckAccess(string filePath)
        {
            var updatePath = GetUpdatePathForCurrentOs();
            var filePathFolder = Path.GetDirectoryName(filePath);

            // This is a plain string comparison: the file must sit directly in the update folder,
            // spelled the same way, so a file in a subfolder fails.
            if (updatePath != filePathFolder)
            {
                throw new SecurityAccessDeniedException("Access denied");
            }
        }

        public static string GetUpdatePackage(string version)
        {
            var updateFolder = GetUpdatePathForCurrentOs();

            if (!Directory.Exists(updateFolder))
                Directory.CreateDirectory(updateFolder);
    
            // For version 1.2 this gives Pilot-update_1.2.zip inside the update folder; whether
            // that file exists is not checked.
            var fileName = "Pilot-update_" + version + ".zip";
            var filePath = Path.Combine(updateFolder, fileName);

            return filePath;
        }

        private static bool IsLinux()
        {
            return Environment.OSVersion.Platform.Equals(PlatformID.Unix);
        }
    }
}
