using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Splits an XPS document into layers, each a copy of the document keeping part of every
    /// page's markup: the text (Glyphs), everything but the images, or the images alone. An image
    /// is a Path painted with an ImageBrush, in its markup or through a page resource.
    /// </summary>
    public class XpsGraphicsRemover
    {
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";
        private const string ResourceKeyNamespace = "http://schemas.microsoft.com/xps/2005/06/resourcedictionary-key";

        private enum Layer
        {
            Text,
            Geometry,
            Image
        }

        /// <summary>
        /// The text-only copy of the document, from its start; the source is left as it was.
        /// </summary>
        public Stream CreateTextOnlyXps(MemoryStream stream)
        {
            var hasImages = false;
            return GetText(stream, ref hasImages);
        }

        /// <summary>
        /// The document with the text of its pages only; hasImages tells whether any page holds
        /// an image.
        /// </summary>
        public static MemoryStream GetText(MemoryStream xpsStream, ref bool hasImages)
        {
            var found = false;
            var result = Copy(xpsStream, Layer.Text, ref found);
            hasImages = found;
            return result;
        }

        /// <summary>
        /// The document without its images: text and vector graphics.
        /// </summary>
        public static MemoryStream GetGeometry(MemoryStream xpsStream)
        {
            var found = false;
            return Copy(xpsStream, Layer.Geometry, ref found);
        }

        /// <summary>
        /// The document with its images only.
        /// </summary>
        public static MemoryStream GetImage(MemoryStream xpsStream)
        {
            var found = false;
            return Copy(xpsStream, Layer.Image, ref found);
        }

        private static MemoryStream Copy(MemoryStream source, Layer layer, ref bool hasImages)
        {
            var result = new MemoryStream();
            var position = source.Position;
            source.Position = 0;
            source.CopyTo(result);
            source.Position = position;
            result.Position = 0;

            using (var package = Package.Open(result, FileMode.Open, FileAccess.ReadWrite))
            {
                var pages = package.GetParts().Where(p => p.ContentType == FixedPageContentType).ToList();
                foreach (var page in pages)
                {
                    XDocument markup;
                    using (var pageStream = page.GetStream(FileMode.Open, FileAccess.Read))
                        markup = XDocument.Load(pageStream, LoadOptions.PreserveWhitespace);

                    if (Strip(markup, layer))
                        hasImages = true;

                    using (var pageStream = page.GetStream(FileMode.Create, FileAccess.Write))
                        markup.Save(pageStream, SaveOptions.DisableFormatting);
                }
            }

            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Removes from the page what its layer leaves out; true when the page holds an image.
        /// </summary>
        private static bool Strip(XDocument page, Layer layer)
        {
            var imageKeys = new HashSet<string>(page.Descendants()
                .Where(e => e.Name.LocalName == "ImageBrush")
                .Select(e => (string)e.Attribute(XName.Get("Key", ResourceKeyNamespace)))
                .Where(k => k != null));

            var paths = page.Descendants().Where(e => e.Name.LocalName == "Path" && !IsInResources(e)).ToList();
            var images = paths.Where(p => IsImage(p, imageKeys)).ToList();
            var glyphs = page.Descendants().Where(e => e.Name.LocalName == "Glyphs" && !IsInResources(e)).ToList();

            IEnumerable<XElement> removed;
            switch (layer)
            {
                case Layer.Text:
                    removed = paths;
                    break;
                case Layer.Geometry:
                    removed = images;
                    break;
                default:
                    removed = glyphs.Concat(paths.Except(images));
                    break;
            }
            foreach (var element in removed.ToList())
                element.Remove();

            return images.Count > 0;
        }

        private static bool IsImage(XElement path, HashSet<string> imageKeys)
        {
            if (path.Descendants().Any(e => e.Name.LocalName == "ImageBrush"))
                return true;
            foreach (var attribute in new[] { "Fill", "Stroke", "OpacityMask" })
            {
                var key = GetResourceKey((string)path.Attribute(attribute));
                if (key != null && imageKeys.Contains(key))
                    return true;
            }
            return false;
        }

        // "{StaticResource key}" names a resource of the page.
        private static string GetResourceKey(string value)
        {
            const string prefix = "{StaticResource ";
            if (value == null || !value.StartsWith(prefix, StringComparison.Ordinal) || !value.EndsWith("}", StringComparison.Ordinal))
                return null;
            return value.Substring(prefix.Length, value.Length - prefix.Length - 1).Trim();
        }

        private static bool IsInResources(XElement element)
        {
            return element.Ancestors().Any(a => a.Name.LocalName == "ResourceDictionary");
        }
    }
}
