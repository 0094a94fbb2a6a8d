/*
 * Reads an embedded image resource into a byte array by copying its manifest stream into memory.
 */
using System.IO;
using System.Reflection;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    internal class IconLoader
    {
        /// <summary>
        /// Reads a manifest resource from the IconsResources namespace, e.g. "a.png" becomes
        /// "Welletec.Pilot.BimViewer.IconsResources.a.png".
        /// </summary>
        public static byte[] GetIcon(string resourceName)
        {
            var resourcePath = "Welletec.Pilot.BimViewer.IconsResources." + resourceName;

            // The name must match an embedded resource exactly. An unknown name gives a null
            // stream, and ReadBytes then throws.
            using (Stream inputStream = typeof(IconLoader).Assembly.GetManifestResourceStream(resourcePath))
            {
                return ReadBytes(inputStream);
            }
        }

        private static byte[] ReadBytes(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
