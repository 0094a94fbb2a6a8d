/*
 * Derives an extensions folder as a sibling directory named Extensions next to a storage file.
 */
using System.IO;

namespace Welletec.Pilot.Server.Extensions
{
    static class ServerExtensionDirectoryMapper
    {
        const string EXTENSION_DIRECTORY_NAME = "Extensions";

        public static string Map(string storageFileName)
        {
            var directoryName = Path.GetDirectoryName(storageFileName);
            // A bare file name such as "storage.dat" gives an empty directory, so both that case
            // and a null directory return null instead of a relative Extensions path.
            if (string.IsNullOrEmpty(directoryName)) return null;

            return Path.Combine(directoryName, EXTENSION_DIRECTORY_NAME);
        }
    }
}
