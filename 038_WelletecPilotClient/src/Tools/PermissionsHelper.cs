/*
 * Decides whether a directory is writable by actually creating a one-byte file with a random GUID
 * name there and then deleting it.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace Welletec.Pilot.Client.Tools
{
    internal static class PermissionsHelper
    {
        public static bool CheckWritePermissionOnDirectory(string directory)
        {
            try
            {
                // A fresh GUID name avoids overwriting an existing file.
                var filePath = Path.Combine(directory, Guid.NewGuid().ToString());
                File.WriteAllBytes(filePath, new byte[1] { 0xff });
                File.Delete(filePath);
                return true;
            }
            catch (IOException)
            {
                // IO failures, including a missing directory or a delete that fails after the
                // write, count as not writable; other exception types propagate.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
