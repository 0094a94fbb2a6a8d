using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Tells scanned (image-only) XPS pages apart and loads the render's icons. A page counts as
    /// an image when its markup paints at least one ImageBrush and holds no Glyphs (no text).
    /// </summary>
    public static class XpsImageUtils
    {
        private const string FIXED_REPRESENTATION = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";
        private const string OXPS_FIXED_REPRESENTATION = "http://schemas.openxps.org/oxps/v1.0/fixedrepresentation";
        private const string ICONS_PREFIX = "Welletec.Pilot.XpsRender.Images.";

        /// <summary>
        /// True when the document has pages and every one of them is an image. The stream
        /// position is put back to the start.
        /// </summary>
        public static bool IsImageXps(Stream xpsStream)
        {
            var pages = ReadPages(xpsStream);
            return pages.Count > 0 && pages.All(IsImagePage);
        }

        /// <summary>
        /// True when the zero-based page exists and is an image.
        /// </summary>
        public static bool IsPageImageXps(Stream xpsStream, int pageNumber)
        {
            var pages = ReadPages(xpsStream);
            return pageNumber >= 0 && pageNumber < pages.Count && IsImagePage(pages[pageNumber]);
        }

        /// <summary>
        /// An icon embedded under Images of the render's namespace; a missing one throws.
        /// </summary>
        public static byte[] LoadIcon(string resourceName)
        {
            using (var stream = typeof(XpsImageUtils).Assembly.GetManifestResourceStream(ICONS_PREFIX + resourceName))
            {
                if (stream == null)
                    throw new InvalidOperationException("Incorrect resource name");
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// The fixed pages' markup in document order.
        /// </summary>
        private static List<string> ReadPages(Stream xpsStream)
        {
            var result = new List<string>();
            xpsStream.Position = 0;
            try
            {
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                {
                    foreach (var pageUri in GetFixedPageUris(package))
                    {
                        using (var reader = new StreamReader(package.GetPart(pageUri).GetStream(FileMode.Open, FileAccess.Read)))
                            result.Add(reader.ReadToEnd());
                    }
                }
            }
            finally
            {
                xpsStream.Position = 0;
            }

            return result;
        }

        /// <summary>
        /// The fixed pages' part names in document order: the fixed representation names the
        /// document sequence, its DocumentReferences the fixed documents, their PageContents the
        /// pages. Pages named but missing from the package are skipped.
        /// </summary>
        internal static List<Uri> GetFixedPageUris(Package package)
        {
            var result = new List<Uri>();
            var root = package.GetRelationships()
                .FirstOrDefault(r => r.RelationshipType == FIXED_REPRESENTATION || r.RelationshipType == OXPS_FIXED_REPRESENTATION);
            if (root == null)
                return result;

            var sequenceUri = PackUriHelper.CreatePartUri(root.TargetUri);
            foreach (var documentUri in ReadSources(package, sequenceUri, "DocumentReference"))
                result.AddRange(ReadSources(package, documentUri, "PageContent").Where(package.PartExists));
            return result;
        }

        private static IEnumerable<Uri> ReadSources(Package package, Uri partUri, string elementName)
        {
            if (!package.PartExists(partUri))
                return Enumerable.Empty<Uri>();

            var result = new List<Uri>();
            using (var reader = XmlReader.Create(package.GetPart(partUri).GetStream(FileMode.Open, FileAccess.Read)))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.LocalName != elementName)
                        continue;
                    var source = reader.GetAttribute("Source");
                    if (!string.IsNullOrEmpty(source))
                        result.Add(PackUriHelper.ResolvePartUri(partUri, new Uri(source, UriKind.Relative)));
                }
            }

            return result;
        }

        private static bool IsImagePage(string pageMarkup)
        {
            var hasImage = false;
            using (var reader = XmlReader.Create(new StringReader(pageMarkup)))
            {
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;
                    if (reader.LocalName == "Glyphs")
                        return false;
                    if (reader.LocalName == "ImageBrush")
                        hasImage = true;
                }
            }

            return hasImage;
        }
    }
}
