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
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    /// <summary>
    /// The writer's instance side (IXpsWriter): text labels become glyph canvases, which are put
    /// with the barcodes, texts and graphic layer elements into copies of XPS streams. The WPF work
    /// runs through the dispatcher given. Glyph tuples: canvas markup, font part uri, font stream,
    /// zero-based page index (-1: every page).
    /// </summary>
    public partial class XpsWriter : IXpsWriter
    {
        private const string FIXED_PAGE_CONTENT_TYPE = "application/vnd.ms-package.xps-fixedpage+xml";
        private const string FONT_CONTENT_TYPE = "application/vnd.ms-package.obfuscated-opentype";
        private const string REQUIRED_RESOURCE = "http://schemas.microsoft.com/xps/2005/06/required-resource";
        private const string GRAPHIC_LAYER_RELS = "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890";
        private const string GRAPHIC_LAYER_FILE = "/graphicLayerElement.xml";
        private const string GRAPHIC_LAYER_CONTENT_TYPE = "application/x-welletec.graphicLayerElement+xml";

        private readonly IContextThreadDispatcher _dispatcher;

        public XpsWriter(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, Size pageSize)
        {
            return GenerateGlyphsFromTextLabels(textLabelsConfiguration, pageSize, null, null, null);
        }

        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, List<Size> pageSizes)
        {
            return GenerateGlyphsFromTextLabels(textLabelsConfiguration, pageSizes, null, null, null);
        }

        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, Size pageSize, Dictionary<string, object> attributesValues, List<INAttribute> attributes, IProjectionsRepository repository)
        {
            // One size for all pages: each label is made once and goes on every page.
            return OnDispatcher(() => GenerateGlyphs(textLabelsConfiguration, attributesValues, label => new List<Tuple<int, Size>> { Tuple.Create(-1, pageSize) }));
        }

        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, List<Size> pageSizes, Dictionary<string, object> attributesValues, List<INAttribute> attributes, IProjectionsRepository repository)
        {
            return OnDispatcher(() => GenerateGlyphs(textLabelsConfiguration, attributesValues, label => LabelPages(label, pageSizes)));
        }

        public Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream, int>> textLabels, BarcodeHolder barcode = null)
        {
            if (textLabels == null && barcode == null)
                return sourceStream;

            var barcodes = barcode?.Barcodes?.Where(b => b != null && !string.IsNullOrEmpty(b.Definition)).ToList() ?? new List<BarcodeOnPage>();
            var fixedDocContents = new List<FixedDocContent>();
            if (textLabels != null)
                fixedDocContents.Add(new FixedDocContent { Name = "text_label", Pages = textLabels.Select(l => l.Item4).Distinct().ToList() });
            if (barcodes.Any())
                fixedDocContents.Add(new FixedDocContent { Name = "barcode", Pages = barcodes.Select(b => b.Page).Distinct().ToList() });

            return ChangePages(sourceStream, fixedDocContents, (pageIndex, page, fonts) =>
            {
                RemoveNamedCanvas(page, "barcode");
                RemoveNamedCanvas(page, "text_label");

                var pageLabels = textLabels?.Where(l => l != null && (l.Item4 == pageIndex || l.Item4 < 0)).ToList();
                if (pageLabels != null && pageLabels.Any())
                {
                    AddCanvas(page, GetLabelsInCanvas(pageLabels, "text_label"));
                    fonts.AddRange(pageLabels.Select(l => Tuple.Create(l.Item2, l.Item3)));
                }

                foreach (var onPage in barcodes.Where(b => b.Page == pageIndex))
                {
                    AddCanvas(page, RotateBarcode(onPage.Definition, barcode.Angle));
                    fonts.Add(Tuple.Create(onPage.Uri, onPage.Stream));
                }
            });
        }

        public Stream AddText(Stream sourceStream, string configuration, string xmlAttributeName)
        {
            if (string.IsNullOrEmpty(configuration))
                return sourceStream;

            List<Size> sizes;
            using (var package = Package.Open(IoUtils.CreateMemoryStream(sourceStream), FileMode.Open, FileAccess.Read))
                sizes = GetPageSizes(package);

            var glyphs = GenerateGlyphsFromTextLabels(configuration, sizes) ?? new List<Tuple<string, Uri, Stream, int>>();
            var contents = new List<FixedDocContent> { new FixedDocContent { Name = xmlAttributeName, Pages = glyphs.Select(g => g.Item4).Distinct().ToList() } };
            return ChangePages(sourceStream, contents, (pageIndex, page, fonts) =>
            {
                var pageGlyphs = glyphs.Where(g => g.Item4 == pageIndex || g.Item4 < 0).ToList();
                if (!pageGlyphs.Any())
                    return;
                RemoveNamedCanvas(page, xmlAttributeName);
                AddCanvas(page, GetLabelsInCanvas(pageGlyphs, xmlAttributeName));
                fonts.AddRange(pageGlyphs.Select(g => Tuple.Create(g.Item2, g.Item3)));
            });
        }

        public List<Size> GetPagesSizes(Package package)
        {
            return GetPageSizes(package);
        }

        /// <summary>
        /// Stores the elements with their contents in a copy of the document, beside those it
        /// holds already (an element stored again replaces the stored one).
        /// </summary>
        public Stream InjectGraphicLayerElements(Stream sourceStream, List<GraphicLayerElement> graphicLayerElements)
        {
            if (graphicLayerElements == null || graphicLayerElements.Count == 0)
                return sourceStream;

            var result = IoUtils.CreateMemoryStream(sourceStream);
            using (var package = Package.Open(result, FileMode.Open, FileAccess.ReadWrite))
            {
                XpsTools.DeleteGraphicLayerElements(package, _dispatcher, out var stored);
                var comparer = new XpsTools.GraphicLayerElementComparer();
                var elements = graphicLayerElements.Concat(stored).Distinct(comparer).ToList();

                var packagingStrategy = new GraphicLayerXpsPackagingStrategy(package);
                foreach (var element in elements.Where(e => e.GraphicLayerElementContent != null))
                {
                    using (var target = packagingStrategy.GetPackageStream(element.ContentType, element.ContentId, true))
                    using (var content = element.GraphicLayerElementContent.GetStream())
                    {
                        if (target == null || content == null)
                            continue;
                        if (content.CanSeek)
                            content.Position = 0;
                        content.CopyTo(target);
                    }
                }

                using (var stream = XpsTools.GetStreamInPackage(package, GRAPHIC_LAYER_RELS, GRAPHIC_LAYER_FILE, GRAPHIC_LAYER_CONTENT_TYPE, true))
                    new XmlSerializer(typeof(GraphicLayerElementSaveObj)).Serialize(stream, new GraphicLayerElementSaveObj { GraphicLayerElements = elements });
            }

            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Glyphs of one TextBlock placed at its Canvas.Left/Top, on page 0.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GenerateGlyphsFromTextBlock(TextBlock textBlock)
        {
            return GenerateGlyphsFromTextBlock(textBlock, 0, 0, 0, 0);
        }

        /// <summary>
        /// The glyphs of the TextBlock in a Canvas aligned on a page of the given size (offsets
        /// counted from the aligned side) and turned by the angle about its placed corner; the
        /// Canvas.Left/Top offsets of the block are moved into the canvas transform.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GenerateGlyphsFromTextBlock(TextBlock textBlock, double pageWidth, double pageHeight, double angle, int pageIndex)
        {
            var top = Canvas.GetTop(textBlock);
            var left = Canvas.GetLeft(textBlock);
            top = double.IsNaN(top) ? 0 : top;
            left = double.IsNaN(left) ? 0 : left;
            Canvas.SetLeft(textBlock, 0);
            Canvas.SetTop(textBlock, 0);

            var resultBuilder = new StringBuilder();
            using (var writer = XmlWriter.Create(resultBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                var layoutSize = new Size(pageWidth > 0 ? pageWidth : double.PositiveInfinity, pageHeight > 0 ? pageHeight : double.PositiveInfinity);
                textBlock.Measure(layoutSize);
                textBlock.Arrange(new Rect(textBlock.DesiredSize));

                var dx = left;
                var dy = top;
                switch (textBlock.HorizontalAlignment)
                {
                    case HorizontalAlignment.Right:
                        dx = pageWidth + dx - textBlock.DesiredSize.Width;
                        break;
                    case HorizontalAlignment.Center:
                        dx = (pageWidth - textBlock.DesiredSize.Width) / 2 + dx;
                        break;
                }
                switch (textBlock.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        dy = pageHeight + dy - textBlock.DesiredSize.Height;
                        break;
                    case VerticalAlignment.Center:
                        dy = (pageHeight - textBlock.DesiredSize.Height) / 2 + dy;
                        break;
                }
                var matrix = new Matrix(1, 0, 0, 1, dx, dy);
                matrix.RotateAt(angle, dx, dy);
                writer.WriteRaw(string.Format(CultureInfo.InvariantCulture, "<Canvas RenderTransform=\"{0}, {1}, {2}, {3}, {4}, {5}\">",
                    matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));

                Uri fontUri = null;
                Stream fontStream = null;
                using (var written = new MemoryStream())
                {
                    WriteVisual(written, textBlock);
                    written.Position = 0;
                    using (var package = Package.Open(written, FileMode.Open, FileAccess.Read))
                    {
                        var pagePart = package.GetParts().FirstOrDefault(p => p.ContentType == FIXED_PAGE_CONTENT_TYPE);
                        var fontPart = package.GetParts().FirstOrDefault(p => p.ContentType == FONT_CONTENT_TYPE);
                        if (fontPart != null)
                        {
                            fontUri = fontPart.Uri;
                            fontStream = IoUtils.CreateMemoryStream(fontPart.GetStream(FileMode.Open, FileAccess.Read));
                        }
                        if (pagePart != null)
                        {
                            using (var pageReader = XmlReader.Create(pagePart.GetStream(FileMode.Open, FileAccess.Read)))
                            {
                                pageReader.MoveToContent();
                                while (!pageReader.EOF)
                                {
                                    if (pageReader.NodeType == XmlNodeType.Element && pageReader.LocalName == "Glyphs")
                                        writer.WriteRaw(pageReader.ReadOuterXml());
                                    else
                                        pageReader.Read();
                                }
                            }
                        }
                    }
                }
                writer.WriteRaw("</Canvas>");
                writer.Flush();
                return new Tuple<string, Uri, Stream, int>(resultBuilder.ToString(), fontUri, fontStream, pageIndex);
            }
        }

        /// <summary>
        /// Writes the TextBlock, on a canvas of its own, as the one page of an XPS package.
        /// </summary>
        private static void WriteVisual(Stream target, TextBlock textBlock)
        {
            var packageUri = IoUtils.GetRandomPackageUri();
            using (var package = Package.Open(target, FileMode.Create, FileAccess.ReadWrite))
            {
                PackageStore.AddPackage(packageUri, package);
                try
                {
                    using (var document = new XpsDocument(package, CompressionOption.Normal, packageUri.AbsoluteUri))
                    {
                        var canvas = new Canvas();
                        canvas.Children.Add(textBlock);
                        var size = textBlock.DesiredSize;
                        canvas.Measure(size);
                        canvas.Arrange(new Rect(size));
                        canvas.UpdateLayout();
                        XpsDocument.CreateXpsDocumentWriter(document).Write(canvas);
                        // A WPF element has one parent only: the block is let go for its caller.
                        canvas.Children.Clear();
                    }
                }
                finally
                {
                    PackageStore.RemovePackage(packageUri);
                }
            }
        }

        private List<Tuple<string, Uri, Stream, int>> GenerateGlyphs(string textLabelsConfiguration, Dictionary<string, object> attributesValues,
            Func<TextLabel, List<Tuple<int, Size>>> pagesOfLabel)
        {
            var labels = new TextLabelList(textLabelsConfiguration);
            if (labels.Count == 0)
                return null;

            var result = new List<Tuple<string, Uri, Stream, int>>();
            foreach (var label in labels)
            {
                var text = string.IsNullOrEmpty(label.Value) ? label.Text : label.Value;
                if (attributesValues != null && !string.IsNullOrEmpty(text))
                    text = text.Format(attributesValues);
                if (label.HideIfEmptyValue && string.IsNullOrWhiteSpace(text))
                    continue;

                foreach (var page in pagesOfLabel(label))
                {
                    var textBlock = BarcodeLabelsDrawer.DrawTextBlock(label);
                    textBlock.Text = text ?? string.Empty;
                    // Offsets are stored in millimetres from the side the label is aligned to.
                    Canvas.SetLeft(textBlock, label.HorizontalAlignment == HorizontalAlignment.Right ? -OffsetToDpi(label.RightValue) : OffsetToDpi(label.LeftValue));
                    Canvas.SetTop(textBlock, label.VerticalAlignment == VerticalAlignment.Bottom ? -OffsetToDpi(label.BottomValue) : OffsetToDpi(label.TopValue));
                    result.Add(GenerateGlyphsFromTextBlock(textBlock, page.Item2.Width, page.Item2.Height, label.Angle, page.Item1));
                }
            }

            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// The pages a label goes on with their sizes: its page range (pages counted from 1), the
        /// first page when it names none.
        /// </summary>
        private static List<Tuple<int, Size>> LabelPages(TextLabel label, List<Size> pageSizes)
        {
            if (pageSizes == null || pageSizes.Count == 0)
                return new List<Tuple<int, Size>>();
            var pages = string.IsNullOrWhiteSpace(label.PageRange)
                ? new[] { 1 }
                : PagesPrintOrder.Parse(label.PageRange, pageSizes.Count, 1);
            return pages.Distinct().Select(page => Tuple.Create(page - 1, pageSizes[page - 1])).ToList();
        }

        private static double OffsetToDpi(string millimetres)
        {
            return double.TryParse(millimetres, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? MillimetreConverter.ToDpi(value)
                : 0;
        }

        private T OnDispatcher<T>(Func<T> func)
        {
            if (_dispatcher == null)
                return func();
            var result = default(T);
            _dispatcher.Invoke(() => result = func());
            return result;
        }

        /// <summary>
        /// A copy of the document whose fixed pages are changed in turn (page index, page root, the
        /// fonts the new markup needs), with the contents noted in FixedDocInfo.xml beside the
        /// ones noted before.
        /// </summary>
        private static Stream ChangePages(Stream sourceStream, List<FixedDocContent> contents, Action<int, XElement, List<Tuple<Uri, Stream>>> changePage)
        {
            var result = IoUtils.CreateMemoryStream(sourceStream);
            using (var package = Package.Open(result, FileMode.Open, FileAccess.ReadWrite))
            {
                var serializer = new XmlSerializer(typeof(FixedDocInfo));
                var fixedDocInfo = new FixedDocInfo { FixedDocContents = new List<FixedDocContent>() };
                if (XpsTools.IsDataFileExist(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml"))
                {
                    using (var stream = XpsTools.GetStreamInPackage(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml", false))
                    {
                        if (serializer.Deserialize(stream) is FixedDocInfo stored && stored.FixedDocContents != null)
                            fixedDocInfo = stored;
                    }
                }
                fixedDocInfo.FixedDocContents.AddRange(contents);
                using (var stream = XpsTools.GetStreamInPackage(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml", true))
                    serializer.Serialize(stream, fixedDocInfo);

                var pageUris = XpsImageUtils.GetFixedPageUris(package);
                for (var pageIndex = 0; pageIndex < pageUris.Count; pageIndex++)
                {
                    var pagePart = package.GetPart(pageUris[pageIndex]);
                    XElement page;
                    using (var stream = pagePart.GetStream(FileMode.Open, FileAccess.Read))
                        page = XElement.Load(stream);

                    var fonts = new List<Tuple<Uri, Stream>>();
                    changePage(pageIndex, page, fonts);

                    // Markup added without a namespace takes the page's.
                    var pageNamespace = page.GetDefaultNamespace();
                    foreach (var element in page.DescendantsAndSelf().Where(e => e.Name.Namespace == XNamespace.None))
                        element.Name = pageNamespace + element.Name.LocalName;
                    using (var stream = pagePart.GetStream(FileMode.Create, FileAccess.Write))
                        page.Save(stream);

                    foreach (var font in fonts.Where(f => f.Item1 != null && f.Item2 != null))
                    {
                        var fontUri = PackUriHelper.CreatePartUri(font.Item1);
                        if (!package.PartExists(fontUri))
                        {
                            using (var target = package.CreatePart(fontUri, FONT_CONTENT_TYPE).GetStream(FileMode.Create, FileAccess.Write))
                            {
                                if (font.Item2.CanSeek)
                                    font.Item2.Position = 0;
                                font.Item2.CopyTo(target);
                            }
                        }
                        if (!pagePart.GetRelationshipsByType(REQUIRED_RESOURCE).Any(r => r.TargetUri == fontUri))
                            pagePart.CreateRelationship(fontUri, TargetMode.Internal, REQUIRED_RESOURCE);
                    }
                }
            }

            result.Position = 0;
            return result;
        }

        private static void RemoveNamedCanvas(XElement page, string name)
        {
            page.Descendants().Where(e => (string)e.Attribute("Name") == name).ToList().ForEach(e => e.Remove());
        }

        private static void AddCanvas(XElement page, string markup)
        {
            var element = XpsTools.TryParseXml(markup);
            if (element != null)
                page.Add(element);
        }

        private static string GetLabelsInCanvas(List<Tuple<string, Uri, Stream, int>> textLabels, string canvasName)
        {
            var builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, "<Canvas Name=\"{0}\" RenderTransform=\"1, 0, 0, 1, 0, 0\">", canvasName);
            foreach (var label in textLabels)
                builder.Append(label.Item1);
            builder.Append("</Canvas>");
            return builder.ToString();
        }

        /// <summary>
        /// The barcode canvas turned by the angle about its offset; without a transform it is
        /// given as it is.
        /// </summary>
        private static string RotateBarcode(string definition, double angle)
        {
            var element = XpsTools.TryParseXml(definition);
            var renderTransform = element?.Attribute("RenderTransform");
            if (renderTransform == null || angle == 0)
                return definition;

            var values = renderTransform.Value.Split(',').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            var matrix = new Matrix(values[0], values[1], values[2], values[3], values[4], values[5]);
            matrix.RotateAt(angle, values[4], values[5]);
            renderTransform.SetValue(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));
            return element.ToString();
        }
        public static string GetConstantTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, true);
        }

        public static string GetFloatingTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, false);
        }

        public static string GetConstantBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, false);
        }

        public static string GetFloatingBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, true);
        }

        /// <summary>
        /// The same barcode (angle, scale, alignment, floating, position, height, text block's
        /// font and place) with the new document link as its content.
        /// </summary>
        public static string GetBarcodeWithChangedDocumentLink(string oldbarcode, string encodedDocumentLink)
        {
            var barcode = XpsTools.GetBarcode(oldbarcode);
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                       "<Barcode Angle = \"{0}\" Scale = \"{1}\" HorizontalAlignment = \"{2}\" VerticalAlignment = \"{3}\" Floating = \"{4}\">",
                                       barcode.Angle, barcode.Scale, barcode.HorizontalAlignment, barcode.VerticalAlignment, barcode.IsFloating);

            if (barcode.Barcode != null)
            {
                var outText = BarcodeCreator.GetBarcodeDescription(encodedDocumentLink, barcode.Barcode.Data.Bounds.Height.ToString(CultureInfo.InvariantCulture),
                                                                   barcode.BarcodeOffsetX, barcode.BarcodeOffsetY);
                stringBuilder.Append(outText);
            }

            if (barcode.TextBlock != null)
            {
                barcode.TextBlock.Text = encodedDocumentLink;
                var xamlText = System.Windows.Markup.XamlWriter.Save(barcode.TextBlock).Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "").Trim();
                stringBuilder.Append(xamlText);
            }

            stringBuilder.Append("</Barcode>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The labels kept are the fixed ones (removeFloating) or the floating ones; null when none is left.
        /// </summary>
        private static string GetFilteredTextLabel(string xmlString, bool removeFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
                return xmlString;

            var xDocument = XElement.Parse(xmlString);
            xDocument.Elements().Where(IsFloating(removeFloating)).Remove();
            return xDocument.Elements().Any() ? xDocument.ToString() : null;
        }

        private static string GetFilteredBarcode(string xmlString, bool isFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
                return xmlString;

            var xDocument = XElement.Parse(xmlString);
            return IsFloating(isFloating)(xDocument) ? xDocument.ToString() : null;
        }

        /// <summary>
        /// A missing Floating attribute counts as fixed.
        /// </summary>
        private static Func<XElement, bool> IsFloating(bool isFloating)
        {
            return e => ((bool?)e.Attribute("Floating")).GetValueOrDefault() == isFloating;
        }
    }
}
