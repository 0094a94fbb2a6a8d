/*
 * Reads resources embedded in the viewer assembly into byte arrays, such as the document-remark
 * SVG icon.
 */
using System.IO;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.XpsViewer.Tools
{
    internal static class IconsLoader
    {
        /// <summary>
        /// resourceName is appended to the fixed "Welletec.Pilot.XpsViewer.images." prefix, so
        /// "doc_remark.svg" becomes "Welletec.Pilot.XpsViewer.images.doc_remark.svg".
        /// </summary>
        public static byte[] LoadIcon(string resourceName)
        {
            // The full resource name must match an embedded name exactly, including case;
            // GetManifestResourceStream returns null when no resource matches.
            using (var stream = typeof(IconsLoader).Assembly.
                GetManifestResourceStream("Welletec.Pilot.XpsViewer.images." + resourceName))
            {
                return ReadBytes(stream);
            }
        }

        private static byte[] ReadBytes(Stream input)
        {
            using (var data = new MemoryStream())
            {
                input.CopyTo(data);
                return data.ToArray();
            }
        }

        /// <summary>
        /// No caching is done: every read of this property reopens the resource and allocates a new
        /// array.
        /// </summary>
        public static byte[] DocumentRemarkIcon => LoadIcon("doc_remark.svg");
    }
}
