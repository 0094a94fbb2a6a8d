/*
 * Reads an embedded icon from the assembly that defines DatabaseUpdater and returns its bytes. The
 * resource name is the Icons namespace prefix followed by the given name.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Server
{
    public static class IconLoader
    {
        public static byte[] LoadIcon(string resourceName)
        {
            using (var stream = typeof(DatabaseUpdater).Assembly.GetManifestResourceStream($"Welletec.Pilot.Server.Core.Icons.{resourceName}"))
            {
                // A missing resource yields a null stream, which is reported as an
                // ArgumentException.
                if (stream == null)
                    throw new ArgumentException("Resource not found");

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
