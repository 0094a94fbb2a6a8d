/*
 * Converts between paths relative to the mounted virtual drive and absolute paths. On Unix the
 * mount point is a directory used as it is; elsewhere it is a drive letter to which :\ is
 * appended. Every converter that takes the storage returns null when it is not mounted.
 */
using System;
using System.IO;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    public static class PathConverter
    {
        private const string DEVICE_LETTER_POSTFIX = ":\\";

        public static string GetProjectItemAbsolutePath(ProjectItem item, IPilotStorageInfo storage)
        {
            if (item == null)
                return null;

            if (storage.IsMounted == false)
                return null;

            return Path.Combine(GetVirtualDriveRootPath(storage), item.FullPath);
        }

        public static string GetAbsolutePath(string relativePath, IPilotStorageInfo storage)
        {
            if (storage.IsMounted == false)
                return null;

            // A leading backslash would make Path.Combine treat the second part as rooted and drop
            // the mount point. Mount P with \Docs\a.txt gives P:\Docs\a.txt. Only one backslash is
            // removed.
            if (relativePath.StartsWith(@"\"))
                relativePath = relativePath.Remove(0, 1);

            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return Path.Combine(storage.MountPoint, relativePath);

            return Path.Combine(storage.MountPoint + DEVICE_LETTER_POSTFIX, relativePath);
        }

        public static string GetVirtualDriveRootPath(IPilotStorageInfo storage)
        {
            if (storage.IsMounted == false)
                return null;

            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return storage.MountPoint;

            return storage.MountPoint + DEVICE_LETTER_POSTFIX;
        }

        public static string GetRelativePath(this string absolutePath, IPilotStorageInfo storage)
        {
            if (storage.IsMounted == false)
                return null;

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Both paths are normalised and the mount's trailing separator is trimmed, so
                // /mnt/pilot/ with /mnt/pilot/a/b.txt gives a/b.txt. The separator in the prefix
                // check stops /mnt/pilot2 from matching.
                var storagePath = Path.GetFullPath(storage.MountPoint).TrimEnd(Path.DirectorySeparatorChar);
                var childPath = Path.GetFullPath(absolutePath);

                if (string.Equals(childPath, storagePath, StringComparison.Ordinal))
                    return string.Empty;

                if (childPath.StartsWith(storagePath + Path.DirectorySeparatorChar, StringComparison.Ordinal) == false)
                    return null;

                return childPath.Substring(storagePath.Length).TrimStart(Path.DirectorySeparatorChar);
            }
            
            // Drops the drive letter, colon and backslash, so P:\Docs\a.txt becomes Docs\a.txt,
            // without checking which drive the path is on.
            return absolutePath.Remove(0, 3);
        }

        public static string GetRelativePathUnix(string absolutePath, string storageDriveName)
        {
            // After slashes become backslashes, this takes the text between the first and any
            // second occurrence of the drive name. For example, /mnt/pilot/a with pilot gives \a.
            // A name that isn't found makes the index throw.
            return Path.GetFullPath(absolutePath).Replace("/", @"\").Split(new[] { storageDriveName }, StringSplitOptions.None)[1];
        }
    }
}
