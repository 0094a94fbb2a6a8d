/*
 * Builds and reads XPS packages through System.IO.Packaging. GetEmptyXps creates the package root
 * relationship, one fixed document sequence, one fixed document and one page part per requested
 * size, and writes each part's XML through WriteXml. The readers find pages through
 * XpsImageUtils.GetFixedPageUris and take each page root's Width and Height in ReadPageSize.
 * GetPageSize opens its own read-only package on the caller's stream and leaves that stream
 * rewound either way, so the stream can be read again or handed on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Xml;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// Reads page sizes of XPS packages and writes empty XPS documents of given
    /// page sizes (the layer the render draws a PDF's pages over). Sizes are in XPS units (1/96 inch).
    /// </summary>
    public partial class XpsWriter
    {
        /// <summary>
        /// Namespace of every element GetEmptyXps writes; FIXED_REPRESENTATION is the package-level
        /// relationship type that points readers at the fixed document sequence, where the document
        /// starts.
        /// </summary>
        private const string XPS_NAMESPACE = "http://schemas.microsoft.com/xps/2005/06";
        private const string FIXED_REPRESENTATION = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";
        private const string SEQUENCE_CONTENT_TYPE = "application/vnd.ms-package.xps-fixeddocumentsequence+xml";
        private const string DOCUMENT_CONTENT_TYPE = "application/vnd.ms-package.xps-fixeddocument+xml";
        private const string PAGE_CONTENT_TYPE = "application/vnd.ms-package.xps-fixedpage+xml";

        /// <summary>
        /// One size a fixed page, in document order; a page without a valid Width or Height gives
        /// an empty size.
        /// </summary>
        public static List<Size> GetPageSizes(Package package)
        {
            // Pages come in the order GetFixedPageUris gives them, so index i of the list is page
            // i; an XPS without pages gives an empty list.
            return XpsImageUtils.GetFixedPageUris(package).Select(uri => ReadPageSize(package.GetPart(uri))).ToList();
        }

        /// <summary>
        /// The size of the zero-based page; a page out of range throws ArgumentOutOfRangeException.
        /// The stream position is put back to the start.
        /// </summary>
        public static Size GetPageSize(Stream xpsStream, int pageIndex)
        {
            // Rewinding first lets a stream that was just written or read be opened as a package
            // from its start.
            xpsStream.Position = 0;
            try
            {
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                {
                    var pages = XpsImageUtils.GetFixedPageUris(package);
                    if (pageIndex < 0 || pageIndex >= pages.Count)
                        throw new ArgumentOutOfRangeException(nameof(pageIndex));
                    return ReadPageSize(package.GetPart(pages[pageIndex]));
                }
            }
            finally
            {
                // The finally rewinds even when the index check throws or the package fails to
                // open.
                xpsStream.Position = 0;
            }
        }

        /// <summary>
        /// Same as GetPageSize with index 0, so an XPS without pages throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Size GetFirstPageSizeS(Stream xpsStream)
        {
            return GetPageSize(xpsStream, 0);
        }

        /// <summary>
        /// An XPS document of one fixed document whose empty pages have the given sizes, in a
        /// memory stream positioned at its start.
        /// </summary>
        public static Stream GetEmptyXps(List<Size> pageSizes)
        {
            var result = new MemoryStream();
            // The package is written into the memory stream when it is disposed at the end of this
            // using block, so the stream is complete only after it.
            using (var package = Package.Open(result, FileMode.Create, FileAccess.ReadWrite))
            {
                var sequenceUri = PackUriHelper.CreatePartUri(new Uri("/FixedDocumentSequence.fdseq", UriKind.Relative));
                var documentUri = PackUriHelper.CreatePartUri(new Uri("/Documents/1/FixedDocument.fdoc", UriKind.Relative));

                var sequence = package.CreatePart(sequenceUri, SEQUENCE_CONTENT_TYPE, CompressionOption.Normal);
                WriteXml(sequence, writer =>
                {
                    writer.WriteStartElement("FixedDocumentSequence", XPS_NAMESPACE);
                    writer.WriteStartElement("DocumentReference", XPS_NAMESPACE);
                    writer.WriteAttributeString("Source", documentUri.OriginalString);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
                package.CreateRelationship(sequenceUri, TargetMode.Internal, FIXED_REPRESENTATION);

                var document = package.CreatePart(documentUri, DOCUMENT_CONTENT_TYPE, CompressionOption.Normal);
                WriteXml(document, writer =>
                {
                    writer.WriteStartElement("FixedDocument", XPS_NAMESPACE);
                    for (var i = 0; i < pageSizes.Count; i++)
                    {
                        writer.WriteStartElement("PageContent", XPS_NAMESPACE);
                        // Source is relative to the document part, so Pages/2.fpage resolves to
                        // /Documents/1/Pages/2.fpage, the part the loop below creates for i = 1;
                        // an empty size list gives a document with no pages.
                        writer.WriteAttributeString("Source", $"Pages/{i + 1}.fpage");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                });

                for (var i = 0; i < pageSizes.Count; i++)
                {
                    var pageUri = PackUriHelper.CreatePartUri(new Uri($"/Documents/1/Pages/{i + 1}.fpage", UriKind.Relative));
                    var page = package.CreatePart(pageUri, PAGE_CONTENT_TYPE, CompressionOption.Normal);
                    var size = pageSizes[i];
                    WriteXml(page, writer =>
                    {
                        writer.WriteStartElement("FixedPage", XPS_NAMESPACE);
                        // Invariant culture keeps a decimal point in the value, e.g. 793.7 and not
                        // 793,7 under a comma culture, as XML readers need.
                        writer.WriteAttributeString("Width", size.Width.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Height", size.Height.ToString(CultureInfo.InvariantCulture));
                        // Every page gets xml:lang with the value und, since XPS expects the
                        // attribute on each FixedPage.
                        writer.WriteAttributeString("xml", "lang", null, "und");
                        writer.WriteEndElement();
                    });
                }
            }

            // Rewound after the package has been flushed, so the caller reads from the first byte.
            result.Position = 0;
            return result;
        }

        private static Size ReadPageSize(PackagePart pagePart)
        {
            using (var reader = XmlReader.Create(pagePart.GetStream(FileMode.Open, FileAccess.Read)))
            {
                // MoveToContent skips the declaration and whitespace to the root element; an
                // absent attribute gives null, which TryParse rejects, so a missing or unparsable
                // Width or Height gives Size.Empty.
                reader.MoveToContent();
                return double.TryParse(reader.GetAttribute("Width"), NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                       && double.TryParse(reader.GetAttribute("Height"), NumberStyles.Float, CultureInfo.InvariantCulture, out var height)
                    ? new Size(width, height)
                    : Size.Empty;
            }
        }

        private static void WriteXml(PackagePart part, Action<XmlWriter> write)
        {
            // FileMode.Create empties the part before writing, and the writer's encoding gives
            // UTF-8 without a byte order mark.
            using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false) }))
            {
                writer.WriteStartDocument();
                write(writer);
                writer.WriteEndDocument();
            }
        }
    }
}
