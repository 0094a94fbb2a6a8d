/*
 * Reads embedded image resources of this assembly into byte arrays, looking names up under the
 * client's Images resource prefix.
 */
using System.IO;
using System.Reflection;

namespace Welletec.Pilot.Client.Tools
{
    static class IconsLoader
    {
        public static byte[] LoadIcon(string resourceName)
        {
            using (var stream = typeof(IconsLoader).Assembly.GetManifestResourceStream($"Welletec.Pilot.Client.Images.{resourceName}"))
            {
                return ReadBytes(stream);
            }
        }

        /// <summary>
        /// Reads the resource again on every access; nothing is cached.
        /// </summary>
        public static byte[] SmartFolderIcon => LoadIcon("smart_folder.svg");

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
