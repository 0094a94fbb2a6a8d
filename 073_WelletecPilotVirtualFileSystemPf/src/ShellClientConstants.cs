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
        /// The name of a client's shell pipe: the pipe's own name ("PilotInfoPipe",
        /// "PilotCommandPipe") and the client's name, so each client and each pipe has its own.
        /// </summary>
        public static string BuildServerAddress(string serverName, string clientName)
        {
            return $"{serverName}.{clientName}";
        }
    }
}
