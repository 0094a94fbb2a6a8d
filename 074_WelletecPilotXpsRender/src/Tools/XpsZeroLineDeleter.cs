using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Takes the zero-thickness lines out of an XPS document before it is printed: a Path stroked
    /// with StrokeThickness 0 shows nothing on screen, while printers draw it as the thinnest line
    /// they can. Such a Path with no fill is deleted; a filled one keeps its fill and loses its
    /// stroke.
    /// </summary>
    public class XpsZeroLineDeleter
    {
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        /// <summary>
        /// The mended copy of the document, from its start; the source is left as it was.
        /// </summary>
        public MemoryStream FixZeroLine(Stream stream)
        {
            var result = new MemoryStream();
            var position = stream.Position;
            stream.Position = 0;
            stream.CopyTo(result);
            stream.Position = position;
            result.Position = 0;

            using (var package = Package.Open(result, FileMode.Open, FileAccess.ReadWrite))
            {
                foreach (var page in package.GetParts().Where(p => p.ContentType == FixedPageContentType).ToList())
                {
                    XDocument markup;
                    using (var pageStream = page.GetStream(FileMode.Open, FileAccess.Read))
                        markup = XDocument.Load(pageStream, LoadOptions.PreserveWhitespace);

                    var zeroLines = markup.Descendants().Where(e => e.Name.LocalName == "Path" && IsZeroThickness((string)e.Attribute("StrokeThickness"))).ToList();
                    if (zeroLines.Count == 0)
                        continue;

                    foreach (var path in zeroLines)
                    {
                        if (path.Attribute("Fill") == null && !path.Elements().Any(e => e.Name.LocalName == "Path.Fill"))
                        {
                            path.Remove();
                            continue;
                        }
                        path.Attribute("Stroke")?.Remove();
                        path.Elements().Where(e => e.Name.LocalName == "Path.Stroke").Remove();
                    }

                    using (var pageStream = page.GetStream(FileMode.Create, FileAccess.Write))
                        markup.Save(pageStream, SaveOptions.DisableFormatting);
                }
            }

            result.Position = 0;
            return result;
        }

        private static bool IsZeroThickness(string value)
        {
            double thickness;
            return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out thickness) && thickness == 0;
        }
    }
}
