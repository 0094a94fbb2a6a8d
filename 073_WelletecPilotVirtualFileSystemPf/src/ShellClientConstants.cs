namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// Names the shell side and the drive share with the client.
    /// </summary>
    public static class ShellClientConstants
    {
        /// <summary>
        /// The mount library's formatter name of a client's drive: the client's name, as the
        /// client's own mounter gives it.
        /// </summary>
        public static string GetDriveId(string clientName)
        {
            return clientName;
        }

        /// <summary>
        /// Whether the path lies on the client's drive: the drive it is on reports the client's
        /// drive id (GetDriveId, the mount's formatter name) as its file system. A path on no
        /// ready drive lies on none.
        /// </summary>
        public static bool IsVirtualDrivePathFor(string path, string clientName)
        {
            var root = System.IO.Path.GetPathRoot(path);
            if (string.IsNullOrEmpty(root))
                return false;
            try
            {
                return string.Equals(new System.IO.DriveInfo(root).DriveFormat, GetDriveId(clientName), System.StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.ArgumentException || e is System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether a drive's file system is a mounted virtual drive: the mount library's formatters
        /// report "pfmfs." names (the options dialog filters drives the same way).
        /// </summary>
        public static bool IsVirtualDriveFormat(string driveFormat)
        {
            return driveFormat != null && driveFormat.StartsWith("pfmfs.", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The name of a client's shell pipe: the pipe's own name ("PilotInfoPipe",
        /// "PilotCommandPipe") and the client's name, so each client and each pipe has its own.
        /// </summary>
        public static string BuildServerAddress(string serverName, string clientName)
        {
            return $"{serverName}.{clientName}";
        }

        /// <summary>
        /// The path of an item inside the drive from its absolute path on the drive, the form the
        /// storage looks items up by: the drive letter and its colon dropped ("P:\a\b" gives "\a\b").
        /// </summary>
        public static string GetVirtualPath(string absolutePath)
        {
            return absolutePath.Length > 1 && absolutePath[1] == ':' ? absolutePath.Substring(2) : absolutePath;
        }
    }
}
