using System.IO;

namespace Welletec.Pilot.PDF2XPS
{
    internal static class IconLoader
    {
        /// <summary>
        /// Reads a manifest resource from the IconsResources folder, e.g. "error.svg" becomes
        /// "Welletec.Pilot.PDF2XPS.IconsResources.error.svg".
        /// </summary>
        public static byte[] GetIcon(string resourceName)
        {
            var resourcePath = "Welletec.Pilot.PDF2XPS.IconsResources." + resourceName;

            using (var inputStream = typeof(IconLoader).Assembly.GetManifestResourceStream(resourcePath))
            using (var ms = new MemoryStream())
            {
                // An unknown name yields a null stream, which makes CopyTo throw.
                inputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
