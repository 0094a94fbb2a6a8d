/*
 * Helpers for merging XPS packages. They pull an embedded font out of a throwaway XPS, write a
 * relationships part pointing at that font, place a page number, resolve the page sources listed
 * by fixed-document parts, and copy parts and XML between packages. CreateRequestedFont returns
 * the font part URI that CreatePageRelation then takes as its target. The class holds no state, so
 * calls share data only through arguments and return values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using XpsDocument = System.Windows.Xps.Packaging.XpsDocument;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class MergerHelper
    {
        /// <summary>
        /// Renders the ten digits in the requested family into an in-memory XPS so the writer
        /// stores the font as a part. It returns a copy of the first part with the font content
        /// type and reports that part's URI through fontPartUri.
        /// </summary>
        public MemoryStream CreateRequestedFont(string fontFamily, out Uri fontPartUri)
        {
            using (var emptyPackage = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite))
            {
                XpsUtils.WithRegistered(emptyPackage, CompressionOption.Maximum, emptyXps =>
                {
                    var writer = XpsDocument.CreateXpsDocumentWriter(emptyXps);
                    var canvas = new Canvas();
                    canvas.Children.Add(new TextBlock { Text = "1234567890", FontFamily = new FontFamily(fontFamily) });
                    canvas.UpdateLayout();
                    writer.Write(canvas);
                    canvas.Children.Clear();
                });

                var fontPart = emptyPackage.GetParts()
                    .FirstOrDefault(p => p.ContentType == "application/vnd.ms-package.obfuscated-opentype");

                fontPartUri = fontPart.Uri;
                // The copy is taken while the package is still open, because the using block
                // disposes it on return.
                return IoUtils.CreateMemoryStream(fontPart.GetStream());
            }
        }

        /// <summary>
        /// Writes a relationships document with one required-resource relationship, Id F0, whose
        /// target is the font URI as given. XmlWriter.Create leaves the caller's stream open by
        /// default.
        /// </summary>
        public void CreatePageRelation(Stream stream, Uri fontFamilyUri)
        {
            Stream outStream = stream;
            var documentSettings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true };

            using (XmlWriter writer = XmlWriter.Create(outStream, documentSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
                writer.WriteStartElement("Relationship");
                writer.WriteAttributeString("Target", fontFamilyUri.OriginalString);
                writer.WriteAttributeString("Id", "F0");
                writer.WriteAttributeString("Type", "http://schemas.microsoft.com/xps/2005/06/required-resource");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        /// <summary>
        /// Measures the number with the family's first typeface and returns where to draw it. X is
        /// the text's left edge; for Top, Bottom and Center, y includes the baseline. For example,
        /// Right on an 800-wide page with text 20 wide and xOffset 30 gives 800 - 20 - 30 = 750.
        /// Center adds xOffset instead of subtracting it.
        /// </summary>
        public Point CountNumerationPosition(int number, double pageWidth, double pageHeight, string fontFamily, int fontSize, double xOffset, double yOffset, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            // The scale is passed to FormattedText as its pixels-per-dip value.
            var scale = Dpi.GetScale();
            var tempFontFamily = new FontFamily(fontFamily);
            FormattedText text = new FormattedText(number.ToString(), new CultureInfo("en-US"), FlowDirection.LeftToRight, new Typeface(new FontFamily(fontFamily), tempFontFamily.FamilyTypefaces.First().Style, tempFontFamily.FamilyTypefaces.First().Weight, tempFontFamily.FamilyTypefaces.First().Stretch), fontSize, Brushes.Black, scale);

            double xPosition;
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    xPosition = xOffset;
                    break;
                case HorizontalAlignment.Right:
                    xPosition = pageWidth - text.Width - xOffset;
                    break;
                case HorizontalAlignment.Center:
                    xPosition = pageWidth / 2 - text.Width / 2 + xOffset;
                    break;
                // Other values, such as Stretch, use the offset from the left edge.
                default:
                    xPosition = xOffset;
                    break;
            }

            double yPosition;
            switch (verticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // With pageHeight 1000, text height 16, baseline 12 and yOffset 20, this gives
                    // y = 1000 - 16 + 12 - 20 = 976.
                    yPosition = pageHeight - text.Height + text.Baseline - yOffset;
                    break;
                case VerticalAlignment.Top:
                    yPosition = text.Baseline + yOffset;
                    break;
                case VerticalAlignment.Center:
                    yPosition = pageHeight / 2 - text.Height / 2 + text.Baseline + yOffset;
                    break;
                // Stretch and other values use the raw offset, with no baseline added.
                default:
                    yPosition = yOffset;
                    break;
            }

            return new Point(xPosition, yPosition);
        }

        /// <summary>
        /// Gathers PageContent sources from every fixed-document part, in part order and then
        /// document order. A source is kept as written when some page URI starts with its folder,
        /// the text before its last slash. Otherwise the fixed document's own folder is put in
        /// front. For example, Pages/1.fpage in /Documents/1/FixedDocument.fdoc matches no page, so
        /// it becomes /Documents/1/Pages/1.fpage.
        /// </summary>
        public List<string> GetPagesFromFdoc(Package sourcePackage, List<PackagePart> fixedPages)
        {
            var fixedDocuments = sourcePackage.GetParts().Where(part => part.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml"));
            var result = new List<string>();
            foreach (var part in fixedDocuments)
            {
                var x = XElement.Load(part.GetStream());
                var pages = x.Descendants(x.GetDefaultNamespace() + "PageContent").Select(e => e.Attribute("Source").Value).ToList();
                foreach (var pageContent in pages)
                {
                    //обработка случая, когда фдок сслылается на несуществующую страницу(решается путем проверки наличия страниц в нужной директории)
                    if (!fixedPages.Any(p => p.Uri.OriginalString.StartsWith(pageContent.Substring(0, pageContent.LastIndexOf("/")))))
                    {
                        var mainFdocFolder = part.Uri.OriginalString.Substring(0, part.Uri.OriginalString.LastIndexOf("/"));
                        result.Add(new StringBuilder().Append(mainFdocFolder).Append("/").Append(pageContent).ToString());
                    }
                    else
                    {
                        result.Add(pageContent);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the current element's start tag, namespace and attributes, defaults included.
        /// Only an empty element is closed here; for any other element the caller copies the
        /// children and writes the end tag.
        /// </summary>
        public static void WriteElement(XmlReader reader, XmlWriter writer)
        {
            writer.WriteStartElement(reader.Name, reader.NamespaceURI);
            writer.WriteAttributes(reader, defattr: true);
            if (reader.IsEmptyElement)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Copies the part to the same URI with normal compression. CreatePart throws if that URI
        /// already exists in the destination.
        /// </summary>
        public void CopyPart(PackagePart sourcePart, Package destinationPackage)
        {
            using (var scrStream = destinationPackage.CreatePart(sourcePart.Uri, sourcePart.ContentType, CompressionOption.Normal).GetStream(FileMode.Open, FileAccess.Write))
            {
                using (var fdocStream = sourcePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    fdocStream.CopyTo(scrStream);
                }
            }
        }

        /// <summary>
        /// This overload places the copy at uri, so a part can be renamed as it moves.
        /// </summary>
        public void CopyPart(PackagePart sourcePart, Package destinationPackage, Uri uri)
        {
            using (var scrStream = destinationPackage.CreatePart(uri, sourcePart.ContentType, CompressionOption.Normal).GetStream(FileMode.Open, FileAccess.Write))
            {
                using (var fdocStream = sourcePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    fdocStream.CopyTo(scrStream);
                }
            }
        }

        public static void WritePageContent(XmlWriter writer, string source)
        {
            writer.WriteStartElement("PageContent");
            writer.WriteAttributeString("Source", source);
            writer.WriteEndElement();
        }
    }
}
