/*
 * Reads an embedded manifest resource from the given assembly into a byte array. It throws
 * InvalidOperationException when the resource name matches nothing.
 */
using System.IO;
using System.Reflection;

namespace Welletec.Pilot.Common.Utils
{
    public static class IconsLoader
    {
        public static byte[] LoadIcon(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new System.InvalidOperationException("Incorrect resource name");
                }
                return ReadBytes(stream);
            }
        }

        private static byte[] ReadBytes(Stream input)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end into a buffer that grows as
                // needed.
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
