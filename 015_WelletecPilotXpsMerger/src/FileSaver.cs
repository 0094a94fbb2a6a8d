/*
 * Creates a uniquely named folder under the application temp path and writes images decoded from
 * streams into it, returning the file path, or an empty string on failure.
 */
using System;
using System.Drawing;
using System.IO;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsMerger
{
    public static class FileSaver
    {
        public static string CreateTempPath()
        {
            var xpsMergerTempDir = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(xpsMergerTempDir);

            return xpsMergerTempDir;
        }

        public static string SaveTo(Stream stream, string tempPath)
        {
            // The file name is a new GUID without an extension, so repeated saves into one folder
            // do not collide.
            var fileName = Guid.NewGuid().ToString();
            var filePath = Path.Combine(tempPath, fileName);

            try
            {
                // Reads the whole stream into a buffer before decoding; Image.FromStream then
                // decodes from that buffer.
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                Image.FromStream(new MemoryStream(buffer)).Save(filePath);
                return filePath;
            }
            catch
            {
            }

            // Any exception in reading, decoding or saving ends here, so callers must test for the
            // empty result.
            return string.Empty;
        }

        public static void Remove(string path)
        {
        }
    }
}
