using System;
using System.IO;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Reads icons embedded in the server assembly under the Welletec.Pilot.Server.Icons namespace.
    /// </summary>
    static class IconLoader
    {
        /// <summary>
        /// Retrieves icon from ResourceStream by resource name without .ico extension
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns>The byte array of icon</returns>
        public static byte[] LoadIcon(string resourceName)
        {
            // The name must include the extension the resource was embedded with, e.g.
            // "folder.ico" maps to Welletec.Pilot.Server.Icons.folder.ico.
            using (var stream = typeof(DatabaseConnector).Assembly.GetManifestResourceStream(string.Format("Welletec.Pilot.Server.Icons.{0}", resourceName)))
            {
                // A missing resource makes GetManifestResourceStream return null, so the error is
                // raised here rather than on read.
                if (stream == null) { throw new ArgumentException("Resource not found"); }
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
