/*
 * Stamps text labels and a barcode onto the first fixed page of an XPS package, and builds the
 * XAML fragments that go in. Text blocks are rendered into a temporary one-page package
 * (GetEmptyXps, then WriteToEmptyXpsPackage), so the XPS writer turns them into Glyphs plus font
 * parts. GenerateGlyphsFromTextBlock cuts those Glyphs out, wraps them in a positioned, rotated
 * Canvas and returns the font with them. AddTextLabelsAndBarcode puts the fragments into canvases
 * named "text_label" and "barcode", copies the fonts in as required resources and records what was
 * added in a FixedDocInfo.xml part, which HasBarcodeOrLabels reads back. Temporary packages are
 * registered in PackageStore under random URIs while in use and removed in finally blocks; the
 * other helpers build or rewrite barcode wrapper XML and split label and barcode XML by their
 * Floating attribute.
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
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public partial class XpsWriter : IBarcodeLabelsXpsWriter
    {   
        /// <summary>
        /// Each text label tuple is (Glyphs canvas XML, font part URI, font stream), as produced by
        /// GenerateGlyphsFromTextBlocks. The barcode tuple adds alignments and a rotation angle in
        /// degrees, which RotateBarcodeOnPage applies. Only one fixed page part is edited, and the
        /// metadata entries recorded here point at page 0. The result is a new stream rewound to
        /// position 0, or the source stream when there is nothing to add.
        /// </summary>
        public Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream>> textLabels, Tuple<Tuple<string, Uri, Stream>, HorizontalAlignment, VerticalAlignment, double> barcode = null)
        {
            if (textLabels == null && barcode == null)
                return sourceStream;
            // The edits go into this stream. The page is later looked up in it by the source
            // page's URI, so it is expected to hold the source package's parts.
            var resultMemoryStream = IoUtils.CreateMemoryStream(sourceStream);

                using (var sourcePackage = Package.Open(sourceStream, FileMode.Open, FileAccess.Read))
                using (var resultPackage = Package.Open(resultMemoryStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // Starts with an empty list, which is replaced when the package already has
                    // the metadata part. Entries from earlier runs are kept this way and new ones
                    // are appended after them.
                    var fixedDocInfo = new FixedDocInfo { FixedDocContents = new List<FixedDocContent>() };
                    var serializer = new XmlSerializer(typeof(FixedDocInfo));
                    var isDataFileExist = resultPackage.IsDataFileExist("/FixedDocInfo.xml",
                                                                        "/FixedDocInfo.xml",
                                                                        "application/x-welletec.fixeddocinfo+xml");
                    if (isDataFileExist)
                    {
                        using (var stream = resultPackage.GetStreamInPackage(
                            "/FixedDocInfo.xml",
                            "/FixedDocInfo.xml",
                            "application/x-welletec.fixeddocinfo+xml",
                            false))
                        {
                            // If the deserialized object is not a FixedDocInfo, the empty list
                            // stays in place.
                            var fileInfo = serializer.Deserialize(stream) as FixedDocInfo;
                            if (fileInfo != null)
                            {
                                fixedDocInfo = fileInfo;
                            }
                        }
                    }

                    var resultParts = new List<PackagePart>();
                    // Reopened with the last argument true, and the whole updated FixedDocInfo is
                    // serialized into this stream at the end of the block.
                    using (var stream = resultPackage.GetStreamInPackage(
                            "/FixedDocInfo.xml",
                            "/FixedDocInfo.xml",
                            "application/x-welletec.fixeddocinfo+xml",
                            true))
                    {
                        if (textLabels != null)
                        {
                            // An entry is appended on every call, so a package stamped twice lists
                            // "text_label" twice; HasBarcodeOrLabels only looks for the first
                            // match. Labels lacking a font URI or stream get no font part, but
                            // their XML still goes into the page canvas.
                            fixedDocInfo.FixedDocContents.Add(new FixedDocContent { Name = "text_label", Pages = new List<int> { 0 } });
                            foreach (var label in textLabels.Where(label => label != null && label.Item2 != null && label.Item3 != null))
                            {
                                resultParts.Add(AddFontResourceToPackage(resultPackage, label.Item2, label.Item3));
                            }
                        }
                        // The barcode font is copied and its metadata entry is written only when
                        // the tuple carries both a font URI and a stream. The barcode XML itself
                        // is added to the page further down whenever Item1 is present.
                        if (barcode != null && barcode.Item1 != null && (barcode.Item1.Item2 != null && barcode.Item1.Item3 != null))
                        {
                            resultParts.Add(AddFontResourceToPackage(resultPackage, barcode.Item1.Item2, barcode.Item1.Item3));

                            fixedDocInfo.FixedDocContents.Add(new FixedDocContent { Name = "barcode", Pages = new List<int> { 0 } });
                        }

                        // Disposing the writer flushes the serialized XML into the metadata part
                        // stream.
                        using (var outputStringWriter = new StreamWriter(stream))
                            serializer.Serialize(outputStringWriter, fixedDocInfo);
                    }

                    // Only the first fixed page part returned by GetParts is edited. A package
                    // with no fixed page is answered with the original stream.
                    var sourcePart = sourcePackage.GetParts().FirstOrDefault(part => part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml");
                    if (sourcePart == null)
                        return sourceStream;
                    using (var sourcePartStream = sourcePart.GetStream())
                    {
                        // The root is the FixedPage element. Its default namespace is kept so that
                        // newly inserted elements can be moved into it before saving.
                        var xDocument = XElement.Load(sourcePartStream);
                        var xamlNameSpace = xDocument.GetDefaultNamespace();

                        // Named elements are collected once, before any removal. Earlier stamps
                        // are found by the names "barcode" and "text_label" and replaced rather
                        // than stacked; only the first element with each name is removed.
                        var elementWithAttributes = xDocument.Descendants().Where(e => e.Attribute("Name") != null).ToList();
                        var barcodeCanvas = elementWithAttributes.FirstOrDefault(e => e.Attribute("Name").Value.Equals("barcode"));
                        if (barcodeCanvas != null)
                            barcodeCanvas.Remove();

                        // The rotation rewrites the barcode XML and replaces the tuple through
                        // ref. It must run before the insertion below so that the rotated XML is
                        // what ends up on the page.
                        RotateBarcodeOnPage(ref barcode);

                        var labelsCanvas = elementWithAttributes.FirstOrDefault(e => e.Attribute("Name").Value.Equals("text_label"));
                        if (labelsCanvas != null)
                            labelsCanvas.Remove();

                        // All labels share a single canvas named "text_label". With no labels, the
                        // builder returns an empty string instead of canvas XML.
                        var newCanvasElement1 = XpsTools.TryParseXml(GetLabelsInCanvas(textLabels, "text_label"));
                        if (newCanvasElement1 != null)
                            xDocument.Add(newCanvasElement1);

                        if (barcode != null && barcode.Item1 != null)
                        {
                            // The barcode fragment is inserted as it stands after rotation. If it
                            // does not parse, no barcode element is added.
                            var newCanvasElement2 = XpsTools.TryParseXml(barcode.Item1.Item1);
                            if (newCanvasElement2 != null)
                                xDocument.Add(newCanvasElement2);
                        }

                        //add the Xaml prefix to all the nodes
                        foreach (XElement elm in xDocument.DescendantsAndSelf())
                            elm.Name = xamlNameSpace + elm.Name.LocalName;

                        // Save the fixed page content
                        var targetPart = resultPackage.GetPart(sourcePart.Uri);
                        // FileMode.Create truncates the page part, so the whole edited page
                        // replaces the old content. The renaming loop above moves elements parsed
                        // without a namespace into the page's namespace; without it, LINQ to XML
                        // would save them with xmlns="" and they would no longer be fixed-page
                        // markup.
                        using (Stream s = targetPart.GetStream(FileMode.Create))
                        {
                            xDocument.Save(s);
                        }

                        foreach (var resultPart in resultParts)
                        {
                            // The required-resource relationship from the page to each copied font
                            // makes XPS consumers load the font together with the page.
                            targetPart.CreateRelationship(resultPart.Uri, TargetMode.Internal, "http://schemas.microsoft.com/xps/2005/06/required-resource");
                        }

                    }
                }

                // Rewound so that callers read the edited package from its start.
                resultMemoryStream.Position = 0;

            return resultMemoryStream;
        }
        /// <summary>
        /// Создает глифы по переданному одному текстовому блоку
        /// </summary>
        /// <param name="textBlock">текстовый блок</param>
        /// <returns>возвращает тьюпл со строку данных, с тэгом блока и даанных шрифта</returns>
        public static Tuple<string, Uri, Stream, int> GenerateGlyphsFromTextBlock(TextBlock textBlock)
        {
            // Zero page size leaves the alignment math relative to an empty page, and zero angle
            // means no rotation; the fourth tuple item is always 0.
            var glyphs = GenerateGlyphsFromTextBlock(textBlock, 0, 0, 0);
            return new Tuple<string, Uri, Stream, int>(glyphs.Item1, glyphs.Item2, glyphs.Item3, 0);
        }
        /// <summary>
        /// Renders one text block and returns (fragment, font part URI, font stream). The fragment
        /// is an opening Canvas with a RenderTransform, followed by every Glyphs element of the
        /// rendered page and the closing tag. The block's Canvas.Left and Canvas.Top are moved into
        /// that transform and are left at 0 on the text block afterwards.
        /// </summary>
        public static Tuple<string, Uri, Stream> GenerateGlyphsFromTextBlock(TextBlock textBlock, double pageWidth, double pageHeight, double angle)
        {
            // Keys the temporary result package in PackageStore. The finally block removes it even
            // when rendering throws.
            var uri = IoUtils.GetRandomPackageUri();
            try
            {
                var top = Canvas.GetTop(textBlock);
                var left = Canvas.GetLeft(textBlock);
                // Unset attached positions come back as NaN and are treated as 0.
                top = double.IsNaN(top) ? 0 : top;
                left = double.IsNaN(left) ? 0 : left;

                // The block is drawn at the origin of the temporary page, so the Glyphs carry no
                // offset of their own. The saved left and top are reapplied through the canvas
                // transform, which also makes the rotation pivot on the block's top-left corner.
                Canvas.SetLeft(textBlock, 0);
                Canvas.SetTop(textBlock, 0);
                // Must come before the canvas math, because measuring the block inside
                // WriteToEmptyXpsPackage is what gives DesiredSize the values the alignment cases
                // use.
                using (var xpsPackage = WriteToEmptyXpsPackage(uri, new[] { textBlock }, pageWidth, pageHeight))
                {
                    var resultStringBuilder = new StringBuilder();
                    // Fragment conformance lets the raw Canvas and Glyphs markup be written
                    // without a root element or an XML declaration.
                    var resultXmlWriter = XmlWriter.Create(resultStringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment });
                    GenerateAlignedAndRotatedCanvas(resultXmlWriter, left, top, angle, textBlock, pageWidth, pageHeight);
                    var pagePart = xpsPackage.GetParts().FirstOrDefault(p => p.ContentType == "application/vnd.ms-package.xps-fixedpage+xml");
                    // This is the font part the XPS writer embedded for the text. Its data is
                    // copied out here because the temporary package is disposed when the using
                    // block ends.
                    var fontPart = xpsPackage.GetParts().FirstOrDefault(p => p.ContentType == "application/vnd.ms-package.obfuscated-opentype");

                    var fontStream = IoUtils.CreateMemoryStream(fontPart.GetStream());
                    using (var pageReader = XmlReader.Create(pagePart.GetStream()))
                    {
                        //находим позиции начала и конца тегиа Glyphs в сгенерированной странице
                        // Iterate through the child nodes
                        pageReader.Read();
                        // Glyphs elements at any depth are copied verbatim; other markup on the
                        // rendered page is dropped.
                        while (!pageReader.EOF)
                        {
                            // ReadOuterXml moves the reader past the element, so the loop resumes
                            // at the node that follows each Glyphs element.
                            if (pageReader.NodeType == XmlNodeType.Element && pageReader.Name.Equals("Glyphs"))
                                resultXmlWriter.WriteRaw(pageReader.ReadOuterXml());
                            else
                                pageReader.Read();
                        }
                        // Closes the Canvas that GenerateAlignedAndRotatedCanvas opened as raw
                        // text. The two raw writes must stay paired, since the XmlWriter does not
                        // track them as elements.
                        resultXmlWriter.WriteRaw("</Canvas>");
                        resultXmlWriter.Close();
                        return new Tuple<string, Uri, Stream>(resultStringBuilder.ToString(), fontPart.Uri, fontStream);
                    }
                }
            }
            finally
            {
                PackageStore.RemovePackage(uri);
            }

        }
        /// <summary>
        /// Writes the opening Canvas tag whose RenderTransform places and rotates the glyphs. The
        /// offsets start at the saved left and top, which Left, Top and Stretch alignments keep
        /// unchanged.
        /// </summary>
        static void GenerateAlignedAndRotatedCanvas(XmlWriter xmlWriter, double left, double top, double angle, TextBlock textBlock, double pageWidth, double pageHeight)
        {
            var matrixM11 = 1.0;
            var matrixM12 = 0.0;
            var matrixM21 = 0.0;
            var matrixM22 = 1.0;

            var matrixDx = left;
            var matrixDy = top;

            switch (textBlock.HorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    // Puts the block's right edge at the page width, shifted by the offset.
                    // Example: page 800, left -20, desired width 100 gives 800 - 20 - 100 = 680.
                    matrixDx = pageWidth + matrixDx - textBlock.DesiredSize.Width;
                    break;
                case HorizontalAlignment.Center:
                    // Example: page 800, width 100, left 0 gives (800 - 100) / 2 + 0 = 350.
                    matrixDx = (pageWidth - textBlock.DesiredSize.Width) / 2 + matrixDx;
                    break;
            }

            switch (textBlock.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    // Example: page 1100, top 0, desired height 30 gives 1070.
                    matrixDy = pageHeight + matrixDy - textBlock.DesiredSize.Height;
                    break;
                case VerticalAlignment.Center:
                    matrixDy = (pageHeight - textBlock.DesiredSize.Height) / 2 + matrixDy;
                    break;
            }
            var matrix = new[] { matrixM11, matrixM12, matrixM21, matrixM22, matrixDx, matrixDy };

            var matrixTransform = new Matrix(matrix[0], matrix[1], matrix[2], matrix[3], matrix[4], matrix[5]);
            // Turns the linear part about the translated origin, so the offset stays where it is
            // and the text pivots on its top-left corner. Example: an angle of 90 degrees with
            // offset (350, 0) gives about 0, 1, -1, 0, 350, 0.
            matrixTransform.RotateAt(angle, matrix[4], matrix[5]);

            // Invariant culture keeps a point as the decimal separator inside the transform. The
            // tag is left open for the Glyphs that follow.
            xmlWriter.WriteRaw(string.Format(CultureInfo.InvariantCulture, "<Canvas RenderTransform=\"{0}, {1}, {2}, {3}, {4}, {5}\">",
                    matrixTransform.M11, matrixTransform.M12, matrixTransform.M21, matrixTransform.M22, matrixTransform.OffsetX, matrixTransform.OffsetY));
        }

        public Tuple<double, double> GetFirstPageWidthAndHeight(Stream docStream)
        {
            return GetFirstPageWidthAndHeightS(docStream);
        }
        /// <summary>
        /// Returns (width, height) of the first FixedPage element in the first fixed page part, or
        /// null for Stream.Null. A Width or Height attribute that is not found leaves that value at
        /// 0. Package.Open given only a stream opens it for reading and writing.
        /// </summary>
        public static Tuple<double, double> GetFirstPageWidthAndHeightS(Stream docStream)
        {
            if (docStream == Stream.Null)
                return null;

            var pageWidth = 0.0;
            var pageHeight = 0.0;

            using (var sourcePackage = Package.Open(docStream))
            {
                var sourcePart = sourcePackage.GetParts().FirstOrDefault(part => part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml");

                using (var sourceXml = XmlReader.Create(sourcePart.GetStream()))
                {
                    // Iterate through the child nodes
                    while (sourceXml.Read())
                    {
                        // Skips nodes until the first one named FixedPage; the break after it
                        // means no later node is examined.
                        if (!sourceXml.Name.Equals("FixedPage"))
                            continue;
                        var attribute = sourceXml.GetAttribute("Width");
                        if (attribute != null && sourceXml.NodeType == XmlNodeType.Element)
                        {
                            // The invariant parse expects a point decimal separator, for example
                            // "793.76".
                            pageWidth = Double.Parse(attribute, CultureInfo.InvariantCulture);
                        }
                        var heigthAtrr = sourceXml.GetAttribute("Height");
                        if (heigthAtrr != null && sourceXml.NodeType == XmlNodeType.Element)
                        {
                            pageHeight = Double.Parse(heigthAtrr, CultureInfo.InvariantCulture);
                        }
                        break;
                    }
                }
            }

            return new Tuple<double, double>(pageWidth, pageHeight);
        }

        /// <summary>
        /// True when the FixedDocInfo.xml part written by AddTextLabelsAndBarcode lists a "barcode"
        /// or "text_label" entry. An unreadable package or XML that does not deserialize gives
        /// false, because the catch swallows every exception.
        /// </summary>
        public static bool HasBarcodeOrLabels(Stream docStream)
        {
            if (docStream == Stream.Null)
                return false;

            try
            {
                using (var sourcePackage = Package.Open(docStream, FileMode.Open, FileAccess.Read))
                using (var stream = sourcePackage.GetStreamInPackage(
                        "/FixedDocInfo.xml",
                        "/FixedDocInfo.xml",
                        "application/x-welletec.fixeddocinfo+xml",
                        false))
                {
                    if (stream == null)
                        return false;

                    var serializer = new XmlSerializer(typeof(FixedDocInfo));

                    var fixedDocInfo = serializer.Deserialize(stream) as FixedDocInfo;
                    if (fixedDocInfo == null)
                        return false;

                    // Names are matched with case-sensitive, ordinal Equals.
                    var barcode = fixedDocInfo.FixedDocContents.FirstOrDefault(f => f.Name.Equals("barcode"));
                    var labels = fixedDocInfo.FixedDocContents.FirstOrDefault(f => f.Name.Equals("text_label"));

                    return barcode != null || labels != null;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Scans each fixed page part for an element whose Name attribute equals name exactly,
        /// returning at the first hit. For example, "barcode" finds a stamp added by
        /// AddTextLabelsAndBarcode.
        /// </summary>
        public static bool HasCanvasWithName(Stream docStream, string name)
        {
            if (docStream == Stream.Null)
                return false;

            using (var sourcePackage = Package.Open(docStream))
            {
                // loot all page parts
                var sourcePages = sourcePackage.GetParts().Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml");

                // read all pages
                foreach (var sourcePage in sourcePages)
                {
                    using (var sourceXml = XmlReader.Create(sourcePage.GetStream()))
                    {
                        // Iterate through the child nodes
                        while (sourceXml.Read())
                        {
                            // End tags and text nodes have no attributes, so they yield null and
                            // are passed over.
                            var attribute = sourceXml.GetAttribute("Name");
                            if (attribute != null && sourceXml.NodeType == XmlNodeType.Element && attribute.Equals(name))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Будайт глифы по переданным текст-блокам
        /// </summary>
        /// <param name="textBlocks">Список текст-блоков с углами поворота</param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <returns>Список тьюплов со строкой данных, тэгом и даанным файла шрифта</returns>
        internal static List<Tuple<string, Uri, Stream>> GenerateGlyphsFromTextBlocks(List<Tuple<TextBlock, double>> textBlocks, double pageWidth, double pageHeight)
        {           
            // Empty input gives null rather than an empty list. Otherwise there is one (fragment,
            // font URI, font stream) per block, in input order, each rendered in its own temporary
            // package with its own angle.
            if (textBlocks.Count == 0)
                return null;

            var listGlyphs = new List<Tuple<string, Uri, Stream>>();
            foreach (var textBlock in textBlocks)
            {
                listGlyphs.Add(GenerateGlyphsFromTextBlock(textBlock.Item1, pageWidth, pageHeight, textBlock.Item2));
            }

            return listGlyphs;
        }
        /// <summary>
        /// Будайт глифы по переданным текст-блокам
        /// </summary>
        /// <param name="textLabelsConfiguration">Данные XML</param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <returns>Список тьюплов со строкой данных, тэгом и даанным файла шрифта</returns>
        public List<Tuple<string, Uri, Stream>> GenerateGlyphsFromTextBlocks(string textLabelsConfiguration, double pageWidth, double pageHeight)
        {
            var xElement = XpsTools.TryParseXml(textLabelsConfiguration);
            if (xElement == null)
                return null;

            var textBlocks = new List<Tuple<TextBlock, double>>();
            foreach (var textBlockXml in xElement.Elements("TextBlock"))
            {
                var attribute = textBlockXml.Attribute("Angle");
                var angle = "0";
                if (attribute != null)
                {
                    // The Angle is removed from the element before it reaches
                    // ParseTextNoteToObject, so the text block XML parsed there has no Angle
                    // attribute. The value travels separately, paired with the block.
                    angle = attribute.Value;
                    //обнуляем угол поворота текстового блока
                    attribute.Remove();
                }

                var textBlock = XpsTools.ParseTextNoteToObject(textBlockXml.ToString());
                if (textBlock != null)
                    textBlocks.Add(new Tuple<TextBlock, double>(textBlock.TextBlock, Convert.ToDouble(angle, CultureInfo.InvariantCulture)));
            }

            if (textBlocks.Count == 0)
                return null;

            return GenerateGlyphsFromTextBlocks(textBlocks, pageWidth, pageHeight);
        }

        /// <summary>
        /// Builds a Barcode wrapper element carrying angle, scale, alignment and Floating
        /// attributes. It holds the barcode drawing unless TextOnly is set, and a text block
        /// showing the link when ShowText is set. A null configuration gives null.
        /// </summary>
        public static string GetBarcode(XElement barcodeConfiguration, string encodedDocumentLink)
        {
            //Обертка
            if (barcodeConfiguration != null)
            {
                var barcode = barcodeConfiguration.ToBarCode();
                var stringBuilder = new StringBuilder();
                // Floating is formatted from a bool, so it reads "True" or "False"; Predicate
                // later reads that value back.
                stringBuilder.AppendFormat("<Barcode Angle = \"{0}\" Scale = \"{1}\" HorizontalAlignment = \"{2}\" VerticalAlignment = \"{3}\" Floating = \"{4}\">",
                                           barcode.Angle, barcode.Scale, barcode.HorizontalAlignment, barcode.VerticalAlignment, barcode.IsFloating);

                if (!barcode.TextOnly)
                {
                    var outText = BarcodeCreator.GetBarcodeDescription(encodedDocumentLink, barcode.Height, barcode.OffsetX,
                                                                       barcode.OffsetY);
                    stringBuilder.Append(outText);
                }
                if (barcode.ShowText)
                {
                    var textBlock = new TextBlock { Text = encodedDocumentLink, FontFamily = new FontFamily("Arial") };

                    // The offsets are compared as strings. Exactly "0" leaves the attached
                    // property unset; any other value is parsed invariantly and positions the
                    // text.
                    if (!barcode.OffsetX.Equals("0"))
                        Canvas.SetLeft(textBlock, Double.Parse(barcode.OffsetX, CultureInfo.InvariantCulture));
                    if (!barcode.OffsetY.Equals("0"))
                        Canvas.SetTop(textBlock, Double.Parse(barcode.OffsetY, CultureInfo.InvariantCulture));

                    // XamlWriter emits the WPF presentation namespace declaration. Stripping it
                    // lets the text block sit inside the Barcode element without its own xmlns.
                    var xamlText = XamlWriter.Save(textBlock).Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "").Trim();
                    stringBuilder.Append(xamlText);
                }
                stringBuilder.Append("</Barcode>");
                return stringBuilder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Rebuilds a Barcode wrapper from existing wrapper XML for a new link. The attributes,
        /// offsets and barcode height come from the old wrapper, the drawing is regenerated from
        /// the new link and the text block gets the new text. Parts missing from the old wrapper
        /// stay missing.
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
                // The height comes from the bounds of the existing barcode geometry, formatted
                // invariantly, so the new drawing keeps the old height.
                var outText = BarcodeCreator.GetBarcodeDescription(encodedDocumentLink, barcode.Barcode.Data.Bounds.Height.ToString(CultureInfo.InvariantCulture),
                                                                   barcode.BarcodeOffsetX, barcode.BarcodeOffsetY);
                stringBuilder.Append(outText);
            }

            if (barcode.TextBlock != null)
            {
                barcode.TextBlock.Text = encodedDocumentLink;
                var xamlText = XamlWriter.Save(barcode.TextBlock).Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", "").Trim();
                stringBuilder.Append(xamlText);
            }

            stringBuilder.Append("</Barcode>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Rewrites Canvas.Top, Left, Right and Bottom on the element in place through
        /// MillimetreConverter.ToDpiAsString; attributes that are missing are skipped.
        /// </summary>
        private void CanvasConvertToDpiPoints(XElement textBlock)
        {

            var attrList = new List<string> {"Canvas.Top", "Canvas.Left", "Canvas.Right", "Canvas.Bottom"};
            foreach (var attr in attrList)
            {
                var attrTop = textBlock.Attribute(attr);
                if (attrTop == null)
                    continue;
                attrTop.Value = MillimetreConverter.ToDpiAsString(attrTop.Value);
            }
        }

        /// <summary>
        /// Creates a part at the given URI with the embedded-font content type and copies the
        /// stream into it. The passed stream is disposed here, so the caller cannot reuse it.
        /// Package.CreatePart throws when a part with that URI already exists.
        /// </summary>
        private static PackagePart AddFontResourceToPackage(Package resultPackage, Uri fontUri, Stream fontStream)
        {
            var fontPart = resultPackage.CreatePart(PackUriHelper.CreatePartUri(fontUri), "application/vnd.ms-package.obfuscated-opentype");

            if (fontPart == null)
                return null;

            using (var fileStream = fontPart.GetStream())
            {
                using (fontStream)
                    fontStream.CopyTo(fileStream);
            }

            return fontPart;
        }


        /// <summary>
        /// Wraps the label fragments in one named Canvas with an identity transform, so each label
        /// keeps the placement of its own inner canvas. A null or empty list gives "".
        /// </summary>
        private static string GetLabelsInCanvas(List<Tuple<string, Uri, Stream>> textLabels, string textBlockCanvasName)
        {
            if (textLabels == null || textLabels.Count == 0)
                return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "<Canvas Name=\"{0}\" RenderTransform=\"1, 0, 0, 1, 0, 0\">", textBlockCanvasName);
            foreach (var label in textLabels)
            {
                stringBuilder.Append(label.Item1);
            }
            stringBuilder.Append("</Canvas>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Rotates the barcode XML by Item4 degrees about the translation point of its root
        /// RenderTransform. It then replaces the caller's tuple with one holding the rewritten XML
        /// and the same font, alignments and angle. A null barcode or null Item1 is left untouched.
        /// </summary>
        private static void RotateBarcodeOnPage(ref Tuple<Tuple<string, Uri, Stream>, HorizontalAlignment, VerticalAlignment, double> barcode)
        {
            if (barcode == null || barcode.Item1 == null)
                return;

            var barcodeElement = XElement.Parse(barcode.Item1.Item1);
            var renderTransform = barcodeElement.Attribute("RenderTransform");
            // The transform holds six comma-separated numbers. Spaces around them, as in "1, 0, 0,
            // 1, 100, 50", are accepted by Double.Parse.
            var renderTransformMatrix = renderTransform.Value.Split(',');
            var matrixDoubles = renderTransformMatrix.Select(t => Double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
            var matrix = new Matrix(matrixDoubles[0], matrixDoubles[1], matrixDoubles[2], matrixDoubles[3], matrixDoubles[4], matrixDoubles[5]);
            // Example: "1, 0, 0, 1, 100, 50" with an angle of 180 becomes about
            // "-1,0,0,-1,100,50". The pivot is the offset, so the barcode turns around its
            // placement point.
            matrix.RotateAt(barcode.Item4, matrixDoubles[4], matrixDoubles[5]);
            renderTransform.SetValue(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));

            // Tuples cannot be changed, so a new one is built and assigned back through ref.
            barcode = new Tuple<Tuple<string, Uri, Stream>, HorizontalAlignment, VerticalAlignment, double>(new Tuple<string, Uri, Stream>(barcodeElement.ToString(), barcode.Item1.Item2, barcode.Item1.Item3), barcode.Item2, barcode.Item3, barcode.Item4);
        }

        /// <summary>
        /// Renders the text blocks onto a blank page of the given size and returns a new in-memory
        /// XPS package holding that page, registered in PackageStore under packageUri. The caller
        /// must dispose the package and remove that URI. The blocks are left measured, which fills
        /// the DesiredSize used by GenerateAlignedAndRotatedCanvas.
        /// </summary>
        private static Package WriteToEmptyXpsPackage(Uri packageUri, IEnumerable<TextBlock> textBlocks, double pageWidth, double pageHeight)
        {
            using (var emptyXpsPackage = Package.Open(GetEmptyXps(pageWidth, pageHeight), FileMode.Open, FileAccess.ReadWrite))
            {
                var uri = IoUtils.GetRandomPackageUri();
                // The blank package is registered so that XpsDocument and the pack URIs below can
                // resolve its parts; the finally block unregisters it.
                PackageStore.AddPackage(uri, emptyXpsPackage);
                try
                {
                    using (var emptyXpsDocument = new XpsDocument(emptyXpsPackage, CompressionOption.Normal, uri.AbsoluteUri))
                    {
                        var emptyXpsSeqReader = emptyXpsDocument.FixedDocumentSequenceReader;
                        var resultXpsPackage = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
                        PackageStore.AddPackage(packageUri, resultXpsPackage);

                        using (var resultXpsDocument = new XpsDocument(resultXpsPackage, CompressionOption.Normal, packageUri.AbsoluteUri))
                        {
                            var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(resultXpsDocument);

                            var emptyDocumentReader = emptyXpsSeqReader.FixedDocuments.FirstOrDefault();
                            var emptyPageReader = emptyDocumentReader.FixedPages.FirstOrDefault();

                            // PageContent resolves its relative Source against a BaseUri that is a
                            // pack URI of the blank document. This lets GetPageRoot load the blank
                            // FixedPage from the registered package.
                            var pageContent = new PageContent();
                            ((IUriContext)pageContent).BaseUri = PackUriHelper.Create(emptyXpsDocument.Uri, emptyDocumentReader.Uri);
                            pageContent.Source = PackUriHelper.GetRelativeUri(emptyDocumentReader.Uri, emptyPageReader.Uri);

                            var fixedPage = pageContent.GetPageRoot(false);

                            var width = fixedPage.Width;
                            var height = fixedPage.Height;
                            var documentSize = new Size(width, height);
                            // The blank page is laid out at its own declared size, and that same
                            // size bounds the text block measurement below.
                            fixedPage.Measure(documentSize);
                            fixedPage.Arrange(new Rect(new Point(), documentSize));
                            fixedPage.UpdateLayout();

                            var canvas = new Canvas();
                            foreach (var textBlock in textBlocks)
                            {
                                canvas.Children.Add(textBlock);
                                // Measuring each block at page size sets the DesiredSize that
                                // later drives alignment.
                                textBlock.Measure(documentSize);
                            }
                            canvas.Measure(documentSize);
                            var rect = new Rect(new Point(), documentSize);
                            canvas.Arrange(rect);
                            canvas.UpdateLayout();

                            // The XPS writer serializes the canvas as a fixed page, turning the
                            // text into Glyphs and embedding the fonts as parts that
                            // GenerateGlyphsFromTextBlock picks out.
                            xpsDocumentWriter.Write(canvas);
                            // Detaching the blocks lets them be added to another parent later,
                            // since a WPF element can have only one logical parent.
                            canvas.Children.Clear();

                            return resultXpsPackage;
                        }
                    }
                }
                finally
                {
                    PackageStore.RemovePackage(uri);
                }
            }
        }

        /// <summary>
        /// Builds an in-memory XPS with one FixedDocumentSequence, one FixedDocument and one empty
        /// FixedPage of the given size, rewound to position 0 for reading.
        /// </summary>
        private static MemoryStream GetEmptyXps(double pageWidth, double pageHeight)
        {
            var resultStream = new MemoryStream();
            var uri = IoUtils.GetRandomPackageUri();

            try
            {
                using (var resultXpsPackage = Package.Open(resultStream, FileMode.Create, FileAccess.ReadWrite))
                {
                    PackageStore.AddPackage(uri, resultXpsPackage);
                    using (var resultXpsDocument = new XpsDocument(resultXpsPackage, CompressionOption.Normal, uri.AbsoluteUri))
                    {
                        // add a FixedDocumentSequence
                        var fixedDocSeqWriter = resultXpsDocument.AddFixedDocumentSequence();
                        // add a FixedDocument
                        var fixedDocWriter = fixedDocSeqWriter.AddFixedDocument();
                        // add a FixedPage
                        var fixedPageWriter = fixedDocWriter.AddFixedPage();
                        // en-US formatting keeps a decimal point in Width and Height, for example
                        // 793.7 rather than 793,7.
                        var fixedPageXaml = string.Format(
                            new CultureInfo("en-US"),
                            "<FixedPage xmlns=\"{0}\" xmlns:x=\"{1}\" xml:lang=\"und\" Width=\"{2}\" Height=\"{3}\">\r\n                              <FixedPage.Resources>    \r\n                              </FixedPage.Resources> \r\n                            </FixedPage>",
                                @"http://schemas.microsoft.com/xps/2005/06",
                                @"http://schemas.microsoft.com/xps/2005/06/resourcedictionary-key",
                                pageWidth,
                                pageHeight);

                        var xmlFixedPageWriter = fixedPageWriter.XmlWriter;
                        xmlFixedPageWriter.WriteRaw(fixedPageXaml);

                        // The commits run from page to document to sequence, innermost first.
                        fixedPageWriter.Commit();
                        fixedDocWriter.Commit();
                        fixedDocSeqWriter.Commit();
                    }
                }
            }
            finally
            {
                PackageStore.RemovePackage(uri);
            }
            resultStream.Position = 0;

            return resultStream;

        }

        /// <summary>
        /// Keeps text blocks that are not floating. Predicate(true) matches blocks with Floating
        /// set to true, and those are removed; blocks without the attribute count as not floating
        /// and stay.
        /// </summary>
        public static string GetConstantTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, true);
        }

        /// <summary>
        /// Keeps only the text blocks whose Floating attribute is true.
        /// </summary>
        public static string GetFloatingTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, false);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. If no child element survives the filter, the
        /// result is null.
        /// </summary>
        private static string GetFilteredTextLabel(string xmlString, bool removeFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
                return xmlString;

            var xDocument = XElement.Parse(xmlString);
            
            //удаляем "лишние" для данного типа фильтрации TextBlockи
            xDocument.Elements().Where(Predicate(removeFloating)).Remove();

            //если TextBlockи есть - обновляем рабочий список
            if (xDocument.Elements().Any())
                return xDocument.ToString();
            
            //иначе указываем на отсутствие значимых элементов
            return null;
        }

        /// <summary>
        /// Returns the whole barcode XML when its root Floating value equals isFloating, and null
        /// otherwise. A missing attribute counts as false.
        /// </summary>
        private static string GetFilteredBarcode(string xmlString, bool isFloating)
        {
            if (string.IsNullOrEmpty(xmlString))
                return xmlString;

            var xDocument = XElement.Parse(xmlString);

            //если barcode не подходит - возвращаем null
            if (!Predicate(isFloating)(xDocument))
                return null;

            //иначе возвращаем вербатим row
            return xDocument.ToString();
        }

        /// <summary>
        /// Passing false matches barcodes whose Floating attribute is absent or false.
        /// </summary>
        public static string GetConstantBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, false);
        }

        public static string GetFloatingBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, true);
        }

        private static Func<XElement, bool> Predicate(bool isFloating)
        {
            // The explicit bool? conversion gives null for a missing attribute, which becomes
            // false. It lowercases the value first, so "True" written by GetBarcode reads as true;
            // text that is not a boolean throws FormatException.
            return e => ((bool?)e.Attribute("Floating")).GetValueOrDefault() == isFloating;
        }
    }
}
