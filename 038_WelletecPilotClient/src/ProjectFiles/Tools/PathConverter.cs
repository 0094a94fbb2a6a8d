/*
 * Builds absolute paths on the mounted virtual drive from relative item paths and returns null
 * while nothing is mounted.
 */
using System.IO;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;

namespace Welletec.Pilot.Client.ProjectFiles.Tools
{
    static class PathConverter
    {
        private const string DEVICE_LETTER_POSTFIX = @":\";

        public static string GetProjectItemAbsolutePath(ProjectItem item, IPilotStorageInfo storage)
        {
            if (item == null || !storage.IsMounted)
            {
                return null;
            }
            // With drive letter P and FullPath a\b.txt this gives P:\a\b.txt. A null item also
            // returns null.
            return Path.Combine(storage.VirtualDriveLetter + DEVICE_LETTER_POSTFIX, item.FullPath);
        }

        public static string GetAbsolutePath(string relativePath, IPilotStorageInfo storage)
        {
            if (!storage.IsMounted)
            {
                return null;
            }
            return Path.Combine(storage.VirtualDriveLetter + DEVICE_LETTER_POSTFIX, relativePath);
        }

        public static string GetVirtualDriveRootPath(IPilotStorageInfo storage)
        {
            if (!storage.IsMounted)
            {
                return null;
            }
            // Gives P:\ for drive P.
            return storage.VirtualDriveLetter + DEVICE_LETTER_POSTFIX ;
        }
    }
}
