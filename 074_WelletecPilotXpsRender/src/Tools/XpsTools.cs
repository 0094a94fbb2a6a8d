/*
 * Reads and rewrites label markup and XPS packages for rendering. Barcode and text-label markup
 * arrives as XML strings; it is parsed into WPF TextBlock and Path objects, and its offsets and
 * alignments are read or written back into the string. Data stored in a package is found through a
 * relationship of a given type on the first fixed document sequence part (GetDocumentPart) and
 * opened with GetStreamInPackage. Graphic layer elements add one content part per element, read
 * through GraphicLayerXpsPackagingStrategy. The Inject methods take a document stream and return a
 * stream with labels, graphic elements, red pencil drawings or micromarks added.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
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
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class XpsTools
    {
        /// <summary>
        /// Builds a BarcodeDescription from the root element's attributes and its first TextBlock
        /// and Path children. Returns null for null, empty or malformed XML. A missing child leaves
        /// the matching property null.
        /// </summary>
        public static BarcodeDescription GetBarcode(string barcodeConfiguration)
        {
            var xElement = TryParseXml(barcodeConfiguration);

            if (xElement == null)
            {
                return null;
            }

            var description = new BarcodeDescription();

            var angle = xElement.Attribute("Angle")?.Value ?? "0";
            description.Angle = Convert.ToDouble(angle, CultureInfo.InvariantCulture);
            var pageRange = xElement.Attribute("PageRange")?.Value ?? "1";
            description.PageRange = pageRange;

            var scale = xElement.Attribute("Scale")?.Value ?? "0";
            description.Scale = Convert.ToDouble(scale, CultureInfo.InvariantCulture);

            var vAlignment = xElement.Attribute("VerticalAlignment")?.Value ?? "";
            // A missing or unknown alignment name makes TryParse fail and leaves the enum's zero
            // value, so the result is Top and, below, Left.
            Enum.TryParse(vAlignment, out VerticalAlignment alignmentV);
            description.VerticalAlignment = alignmentV;

            var hAlignment = xElement.Attribute("HorizontalAlignment")?.Value ?? "";
            Enum.TryParse(hAlignment, out HorizontalAlignment alignmentH);
            description.HorizontalAlignment = alignmentH;

            var textElement = xElement.Elements("TextBlock").FirstOrDefault();

            if (textElement != null)
            {
                // An element with no text gets its content replaced by an empty text node, so it
                // is serialized with a separate closing tag rather than as a self-closing tag.
                if (string.IsNullOrEmpty(textElement.Value))
                {
                    textElement.Value = string.Empty;
                }

                var textBlock = BarcodeLabelsDrawer.DrawTextBlock(new TextLabel(textElement.ToString()));
                

                description.TextBlock = textBlock;
            }

            var path = xElement.Elements("Path").FirstOrDefault();

            if (path != null)
            {
                if (string.IsNullOrEmpty(path.Value))
                {
                    path.Value = string.Empty;
                }



                // ParsePathToObject yields null if the markup does not load as a Path. The offsets
                // are still read from the XML either way.
                description.Barcode = ParsePathToObject(path.ToString());

                // Offsets stay as the attribute's raw string; an absent Canvas.Left or Canvas.Top
                // becomes "0".
                var offsetXAttribute = path.Attribute("Canvas.Left");
                description.BarcodeOffsetX = offsetXAttribute != null ? offsetXAttribute.Value : "0";
                var offsetYAttribute = path.Attribute("Canvas.Top");
                description.BarcodeOffsetY = offsetYAttribute != null ? offsetYAttribute.Value : "0";

            }

            // The explicit bool cast of XAttribute accepts XML boolean text such as "true" or "1"
            // and throws FormatException for other text; without the attribute, IsFloating is
            // false.
            description.IsFloating = xElement.Attribute("Floating") != null && (bool)xElement.Attribute("Floating");
            return description;
        }

        /// <summary>
        /// Extension used by every markup method here. Null or empty input gives null without
        /// parsing, and a parse error is written to the console and also gives null, so callers
        /// only need a null check.
        /// </summary>
        public static XElement TryParseXml(this string xml)
        {
            try
            {
                return string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Loads the markup through SafeXamlLoader. It returns null for empty input, for any
        /// exception during loading, and when the loaded object is not a Path.
        /// </summary>
        public static System.Windows.Shapes.Path ParsePathToObject(string textBlock)
        {
            if (string.IsNullOrEmpty(textBlock))
            {
                return null;
            }

            try
            {
                return SafeXamlLoader.Load(textBlock) as System.Windows.Shapes.Path;
            }
            catch //intentionally without any actions
            {

            }

            return null;
        }

        /// <summary>
        /// A stored text label (its TextBlock element) as a TextBlock in the label's font, size and
        /// alignment, placed at its offsets (stored in millimetres from the side it is aligned to),
        /// with its stamping rules; null for empty or malformed markup.
        /// </summary>
        public static TextLabelTextBlock ParseTextNoteToObject(string textNote)
        {
            if (TryParseXml(textNote) == null)
                return null;

            var label = new TextLabel(textNote);
            var textBlock = BarcodeLabelsDrawer.DrawTextBlock(label);
            // A right-aligned label takes its right offset, negated, as Canvas.Left; otherwise the
            // left offset is used. Bottom and top offsets work the same way for Canvas.Top.
            Canvas.SetLeft(textBlock, label.HorizontalAlignment == HorizontalAlignment.Right ? -OffsetToDpi(label.RightValue) : OffsetToDpi(label.LeftValue));
            Canvas.SetTop(textBlock, label.VerticalAlignment == VerticalAlignment.Bottom ? -OffsetToDpi(label.BottomValue) : OffsetToDpi(label.TopValue));
            return new TextLabelTextBlock(textBlock, label.Floating, label.HideIfEmptyValue, label.PageRange);
        }

        /// <summary>
        /// Parses a millimetre string with the invariant culture and converts it with
        /// MillimetreConverter.ToDpi; unparseable or missing text gives 0, so a bad offset places
        /// the label at the edge rather than failing.
        /// </summary>
        private static double OffsetToDpi(string millimetres)
        {
            return double.TryParse(millimetres, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
                ? Converters.MillimetreConverter.ToDpi(value)
                : 0;
        }

        /// <summary>
        /// Writes x and y into the Canvas.Left and Canvas.Top attributes of the first Path, or of
        /// the first TextBlock when there is no Path, and returns the new XML. A null coordinate
        /// removes that attribute. The result is null only when the input does not parse.
        /// </summary>
        public static string SetOffsetsToBarcode(string barcodeTextDescription, double? x, double? y)
        {
            var xElement = TryParseXml(barcodeTextDescription);

            if (xElement == null)
            {
                return null;
            }

            var path = xElement.Elements("Path").FirstOrDefault();

            if (path != null)
            {
                if (string.IsNullOrEmpty(path.Value))
                {
                    path.Value = string.Empty;
                }

                // SetAttributeValue formats a double in XML (invariant) form, e.g. 12.5 becomes
                // "12.5" whatever the current culture.
                path.SetAttributeValue("Canvas.Left", x);
                path.SetAttributeValue("Canvas.Top", y);

            }
            else
            {
                var text = xElement.Elements("TextBlock").FirstOrDefault();

                if (text != null)
                {
                    if (string.IsNullOrEmpty(text.Value))
                    {
                        text.Value = string.Empty;
                    }

                    text.SetAttributeValue("Canvas.Left", x);
                    text.SetAttributeValue("Canvas.Top", y);
                }


            }




            return xElement.ToString();
        }

        /// <summary>
        /// Removes HorizontalAlignment and VerticalAlignment from the root element (a null value
        /// deletes the attribute) and returns the rewritten XML, or null for unparseable input.
        /// After this, GetBarcode reads both alignments as Top and Left.
        /// </summary>
        public static string DeleteAlignments(string barcodeTextDescription)
        {
            var xElement = TryParseXml(barcodeTextDescription);

            if (xElement == null)
            {
                return null;
            }

            xElement.SetAttributeValue("HorizontalAlignment", null);
            xElement.SetAttributeValue("VerticalAlignment", null);

            return xElement.ToString();
        }

        /// <summary>
        /// True when the document sequence part has at least one relationship of relsType. Throws
        /// InvalidOperationException from GetDocumentPart when the package has no fixed document
        /// sequence.
        /// </summary>
        public static bool IsDataFileExist(this Package package, string relsType, string dataFile, string contentType)
        {
            var documentPart = GetDocumentPart(package);
            PackageRelationship packageRelationship = null;

            foreach (var relationship in documentPart.GetRelationshipsByType(relsType))
            {
                packageRelationship = relationship;
            }

            return packageRelationship != null;
        }

        /// <summary>
        /// Opens the data part behind the relsType relationship. With isCreateMode true, a missing
        /// part is created at dataFile with contentType and linked from the document sequence part,
        /// and an existing part is truncated by FileMode.Create. With isCreateMode false, a missing
        /// relationship returns null. The caller owns and must dispose the stream.
        /// </summary>
        public static Stream GetStreamInPackage(this Package package, string relsType, string dataFile, string contentType, bool isCreateMode)
        {
            var documentPart = GetDocumentPart(package);
            PackageRelationship packageRelationship = null;
            var fileMode = isCreateMode ? FileMode.Create : FileMode.Open;

            // When several relationships share the type, the last one enumerated wins.
            foreach (var relationship in documentPart.GetRelationshipsByType(relsType))
            {
                packageRelationship = relationship;
            }

            PackagePart packagePart = null;

            if (packageRelationship == null)
            {
                if (isCreateMode)
                {
                    // dataFile must be a relative URI such as "/Barcode.xml"; CreatePart throws if
                    // a part already exists at that URI.
                    packagePart = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(dataFile, UriKind.Relative)), contentType);
                    if (packagePart != null)
                    {
                        documentPart.CreateRelationship(packagePart.Uri, TargetMode.Internal, relsType);
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                packagePart = package.GetPart(packageRelationship.TargetUri);
            }

            return packagePart.GetStream(fileMode);
        }

        /// <summary>
        /// Unlike GetStreamInPackage, this always creates a new part and hangs the relationship on
        /// the first fixed page part, so several parts can share one relationship type. Each call
        /// needs a dataFile not yet in the package, because CreatePart throws for an existing URI.
        /// </summary>
        public static Stream GetStreamInPackageAllowingMultipleFiles(Package package, string relsType, string dataFile, string contentType)
        {
            var documentPart = GetPagePart(package);
            PackagePart packagePart = null;

            packagePart = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(dataFile, UriKind.Relative)), contentType);
            if (packagePart != null)
            {
                documentPart.CreateRelationship(packagePart.Uri, TargetMode.Internal, relsType);
            }

            return packagePart.GetStream(FileMode.Create);
        }



        /// <summary>
        /// Reads the graphic layer element list and each element's content, then removes the
        /// content parts and the list part from the package. The loaded elements are returned
        /// through the out parameter, so they can be written back later. The package must be open
        /// for writing.
        /// </summary>
        public static void DeleteGraphicLayerElements(Package package, IContextThreadDispatcher dispatcher,
            out IList<GraphicLayerElement> deletedGraphicLayerElements)
        {
            var isDataFileExist = XpsTools.IsDataFileExist(package, "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890",
                "/graphicLayerElement.xml", "application/x-welletec.graphicLayerElement+xml");

            // Set before any reading, so callers get an empty list when the package holds no
            // graphic layer data.
            deletedGraphicLayerElements = new List<GraphicLayerElement>(0);
            if (isDataFileExist)
            {
                using (var barcodeFileStream = GetStreamInPackage(package,
                    "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890", "/graphicLayerElement.xml",
                    "application/x-welletec.graphicLayerElement+xml", false))
                {
                    var serializer = new XmlSerializer(typeof(GraphicLayerElementSaveObj));
                    var saveObj =
                        serializer.Deserialize(barcodeFileStream) as GraphicLayerElementSaveObj;

                    // Duplicate entries with the same ElementId are dropped; Distinct keeps the
                    // first occurrence.
                    if (saveObj != null)
                        deletedGraphicLayerElements =
                            saveObj.GraphicLayerElements
                                .Distinct(new GraphicLayerElementComparer()).ToList();
                    var contentFactory = new GraphicElementContentFactory(dispatcher);
                    var packagingStrategy =
                        new GraphicLayerXpsPackagingStrategy(package);
                    foreach (var graphicLayerElement in deletedGraphicLayerElements)
                    {
                        // The content is copied into memory and its package stream disposed before
                        // DeleteRecentPartAndRelationships runs, so MakeContent reads from the
                        // copy rather than from the package.
                        MemoryStream memoryStream;
                        using (var graphicElementSource =
                               packagingStrategy.GetPackageStream(
                                   graphicLayerElement.ContentType, graphicLayerElement.ContentId, false))
                        {
                            memoryStream = IoUtils.CreateMemoryStream(graphicElementSource);
                        }

                        packagingStrategy.DeleteRecentPartAndRelationships();
                        graphicLayerElement.GraphicLayerElementContent =
                            contentFactory.MakeContent(graphicLayerElement.ContentType, memoryStream);
                    }
                }

                // Runs after the using block has disposed the list stream, then deletes the list
                // part and its relationship.
                DeletePartAndRelationship(package, "/graphicLayerElement.xml",
                    "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890");
            }
        }

        /// <summary>
        /// Same reading as DeleteGraphicLayerElements but leaves the package unchanged. Returns an
        /// empty list when there is no list part or it does not deserialize.
        /// </summary>
        public static IList<GraphicLayerElement> GetGraphicLayerElements(this Package package,
            IContextThreadDispatcher dispatcher)
        {
            var isDataFileExist = IsDataFileExist(package, "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890",
                "/graphicLayerElement.xml", "application/x-welletec.graphicLayerElement+xml");

            var graphicLayersElements = new List<GraphicLayerElement>(0);
            if (isDataFileExist)
            {
                using (var barcodeFileStream = GetStreamInPackage(package,
                    "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890", "/graphicLayerElement.xml",
                    "application/x-welletec.graphicLayerElement+xml", false))
                {
                    var serializer = new XmlSerializer(typeof(GraphicLayerElementSaveObj));
                    var saveObj =
                        serializer.Deserialize(barcodeFileStream) as GraphicLayerElementSaveObj;
                    if (saveObj != null)
                        graphicLayersElements =
                            saveObj.GraphicLayerElements
                                .Distinct(new GraphicLayerElementComparer()).ToList();
                    var contentFactory = new GraphicElementContentFactory(dispatcher);
                    var packagingStrategy =
                        new GraphicLayerXpsPackagingStrategy(package);
                    foreach (var graphicLayerElement in graphicLayersElements)
                    {
                        using (var graphicElementSource = packagingStrategy.GetPackageStream(
                                   graphicLayerElement.ContentType, graphicLayerElement.ContentId, false))
                        {
                            var memoryStream = IoUtils.CreateMemoryStream(graphicElementSource);
                            graphicLayerElement.GraphicLayerElementContent =
                                contentFactory.MakeContent(graphicLayerElement.ContentType, memoryStream);
                        }
                    }

                    return graphicLayersElements;
                }
            }

            return graphicLayersElements;
        }

        /// <summary>
        /// Deletes the part at dataFile, then the first relationship of relsType on the document
        /// sequence part, so GetStreamInPackage and IsDataFileExist stop finding it.
        /// </summary>
        public static void DeletePartAndRelationship(this Package package, string dataFile, string relsType)
        {
            package.DeletePart(new Uri(dataFile, UriKind.Relative));

            // получаем необходимые файлы, удаляем ссылку
            var documentPart = GetDocumentPart(package);
            var packageRelationship = documentPart.GetRelationshipsByType(relsType).FirstOrDefault();

            if (packageRelationship != null)
            {
                documentPart.DeleteRelationship(packageRelationship.Id);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no part has the fixed document sequence content
        /// type; only the first such part is used.
        /// </summary>
        internal static PackagePart GetDocumentPart(Package package)
        {
            // Get the document part from the package.
            // Navigate from the package to the first document
            var documentUri = package.GetParts()
                .Where(part => part.ContentType == "application/vnd.ms-package.xps-fixeddocumentsequence+xml")
                .Select(part => part.Uri).FirstOrDefault();

            if (documentUri == null)
            {
                throw new InvalidOperationException("Invalid document file");
            }

            return package.GetPart(documentUri);
        }

        /// <summary>
        /// Same lookup for the first fixed page part; used to attach relationships to a page
        /// instead of the document sequence.
        /// </summary>
        internal static PackagePart GetPagePart(Package package)
        {
            var documentUri = package.GetParts()
                .Where(part => part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml").Select(part => part.Uri).FirstOrDefault();

            if (documentUri == null)
            {
                throw new InvalidOperationException("Invalid document file");
            }

            return package.GetPart(documentUri);
        }

        /// <summary>
        /// Returns the raw Canvas.Left and Canvas.Top strings of the first Path, or of the first
        /// TextBlock when there is no Path, each defaulting to "0". Null when the XML does not
        /// parse or has neither child. Mirrors the element choice of SetOffsetsToBarcode.
        /// </summary>
        public static Tuple<string, string> GetOffsetsOfBarcode(string barcodeTextDescription)
        {
            var xElement = TryParseXml(barcodeTextDescription);

            if (xElement == null)
            {
                return null;
            }

            var path = xElement.Elements("Path").FirstOrDefault();

            if (path != null)
            {
                var offsetXAttribute = path.Attribute("Canvas.Left");
                var offsetYAttribute = path.Attribute("Canvas.Top");
                var offsetX = "0";
                var offsetY = "0";
                if (offsetXAttribute != null)
                {
                    offsetX = offsetXAttribute.Value;
                }

                if (offsetYAttribute != null)
                {
                    offsetY = offsetYAttribute.Value;
                }

                return new Tuple<string, string>(offsetX, offsetY);
            }
            else
            {
                var text = xElement.Elements("TextBlock").FirstOrDefault();

                if (text != null)
                {
                    var offsetXAttribute = text.Attribute("Canvas.Left");
                    var offsetYAttribute = text.Attribute("Canvas.Top");
                    var offsetX = "0";
                    var offsetY = "0";
                    if (offsetXAttribute != null)
                    {
                        offsetX = offsetXAttribute.Value;
                    }

                    if (offsetYAttribute != null)
                    {
                        offsetY = offsetYAttribute.Value;
                    }

                    return new Tuple<string, string>(offsetX, offsetY);
                }

                
            }

            // Reached when the root has neither a Path nor a TextBlock child.
            return null;
        }


        /// <summary>
        /// Extension that stamps barcode and text labels into an XPS stream through
        /// BarcodeLabelsMerger, using an XpsWriter and BarcodeCreator built for each call.
        /// </summary>
        public static Stream InjectBarcodeLabels(this Stream source, BarcodeLabelContent barcodelabelcontent, IContextThreadDispatcher dispatcher, IProjectionsRepository repository )
        {
            // With no label content the same stream instance is returned untouched, not a copy.
            if (barcodelabelcontent == null)
            {
                return source;
            }

            var merger =
                new BarcodeLabelsMerger(new XpsWriter(dispatcher), new BarcodeCreator());

            // Text labels are serialized into one markup string here; barcode description, values,
            // attributes and repository pass through to Merge unchanged.
            return merger.Merge(
                source, 
                BarcodeLabelsDrawer.TextLabelListToString(barcodelabelcontent.TextLabelsDescription), 
                barcodelabelcontent.BarcodeDescription, 
                barcodelabelcontent.Values,
                barcodelabelcontent.Attributes,
                repository);
        }

        /// <summary>
        /// Delegates to an XpsWriter created for this call; the stream it returns comes from
        /// InjectGraphicLayerElements.
        /// </summary>
        public static Stream InjectGraphicLayerElements(this Stream source, List<GraphicLayerElement> elements,
            IContextThreadDispatcher dispatcher)
        {
            var writer = new XpsWriter(dispatcher);
            return writer.InjectGraphicLayerElements(
                source, elements);
        }

        /// <summary>
        /// Opens the stream read-only as a package, registers it through XpsUtils and reads the
        /// fixed document sequence URI. Any exception while opening or reading gives false, so it
        /// reports failure rather than throwing.
        /// </summary>
        public static bool IsValidXps(this Stream stream)
        {
            try
            {
                using (var container = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        XpsUtils.WithRegistered(container, CompressionOption.NotCompressed,
                            v => { var temp = v.FixedDocumentSequenceReader.Uri; });
                        return true;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Draws red pencil annotations onto their pages in a copy of the document. Returns the
        /// original stream when the list is empty. Otherwise returns the copy rewound to position
        /// 0, even if no annotation is a red pencil.
        /// </summary>
        public static Stream InjectAnnotations(Stream documentStream, List<AnnotationContainer> annotations)
        {
            if (!annotations.Any())
            {
                return documentStream;
            }

            // Only annotations whose Kind contains "RedPencil" are drawn, merged into one canvas
            // markup string per page number.
            var redPencils = GetAnnotationVisual(annotations.Where(a => a.Kind.Contains("RedPencil")).ToList());

            // Writes go into a memory copy opened read-write, while the source package is opened
            // read-only to read the page XML.
            var writeStream = IoUtils.CreateMemoryStream(documentStream);
            using (var container = Package.Open(documentStream, FileMode.Open, FileAccess.Read))
            using (var writeContainer = Package.Open(writeStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))

            {
                // The fixed page parts are collected in the order GetParts returns them, and an
                // annotation's page number is used as an index into this list.
                var sourceParts = container.GetParts().Where(sourcePart =>
                        sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                    .ToList();

                foreach (var annotation in redPencils)
                {
                    var sourcePart = sourceParts[annotation.Key];
                    if (sourcePart == null)
                    {
                        return documentStream;
                    }

                    var stream = sourcePart.GetStream();
                    using (stream)
                    {
                        var content = XElement.Load(stream);
                        // The canvas markup is parsed and appended as the last child of the page
                        // root, so it is drawn over the existing content; XContainer.Add ignores
                        // null, so unparseable markup adds nothing.
                        var elem = XpsTools.TryParseXml(annotation.Value);

                        content.Add(elem);

                        // The page part with the same URI in the copy is overwritten with
                        // FileMode.Create, replacing its whole content with the edited XML.
                        using (var destination = writeContainer.GetPart(sourcePart.Uri)
                                   .GetStream(FileMode.Create))
                        {
                            content.Save(destination);
                        }
                    }
                }
            }

            // Rewound so the caller can read the modified package from the start.
            writeStream.Position = 0;
            return writeStream;
        }

        /// <summary>
        /// Numbers are written with the invariant culture and UnicodeString is XML-escaped.
        /// FontFamily is always "Arial", whatever the description holds.
        /// </summary>
        static string CreateConfiguration(TextGlyphDescription description)
        {
            // Example: FontSize 8, alignment Left and Top, offsets 5 and 10, text "A&B" give
            // <TextBlocks><TextBlock FontFamily="Arial" FontSize="8" HorizontalAlignment="Left"
            // VerticalAlignment="Top" Canvas.Left="5" Canvas.Top="10"
            // >A&amp;B</TextBlock></TextBlocks>.
            var result = new StringBuilder("<TextBlocks>");

            result.Append("<TextBlock ");

            result.Append("FontFamily=\"Arial\" ");
            result.Append(FormattableString.Invariant($"FontSize=\"{description.FontSize}\" "));
            result.Append(FormattableString.Invariant($"HorizontalAlignment=\"{description.HorizontalAlignment}\" "));
            result.Append(FormattableString.Invariant($"VerticalAlignment=\"{description.VerticalAlignment}\" "));
            result.Append(FormattableString.Invariant($"Canvas.Left=\"{description.OffsetX}\" "));
            result.Append(FormattableString.Invariant($"Canvas.Top=\"{description.OffsetY}\" "));
            result.Append(">" + System.Security.SecurityElement.Escape(description.UnicodeString) + "</TextBlock>");

            result.Append("</TextBlocks>");

            return result.ToString();
        }

        /// <summary>
        /// Adds the micromark text to a memory copy of the document under the canvas name
        /// "micromark_item". When that canvas already exists, the copy is returned unchanged, so
        /// repeated calls do not stack micromarks.
        /// </summary>
        public static Stream InjectMicromarks(Stream documentStream, TextGlyphDescription description,
            IContextThreadDispatcher dispatcher)
        {
            var writer = new XpsWriter(dispatcher);
            var resultStream = IoUtils.CreateMemoryStream(documentStream);
            var configuration = CreateConfiguration(description);
            if (!string.IsNullOrEmpty(configuration) && !XpsWriter.HasCanvasWithName(resultStream, "micromark_item"))
            {
                return writer.AddText(resultStream, configuration, "micromark_item");
            }

            return resultStream;
        }

        /// <summary>
        /// Builds one XPS Canvas string per page number holding a filled red Path for each pencil
        /// annotation; annotations whose geometry is null are skipped. The page number is the
        /// dictionary key.
        /// </summary>
        static Dictionary<int, string> GetAnnotationVisual(IEnumerable<AnnotationContainer> annotations)
        {
            var result = new Dictionary<int, string>();
            foreach (var annotation in annotations)
            {
                var pageNumber = annotation.PageNumber;
                var path = annotation.ReadData<PencilData>().GetGeometry(annotation.GetPosition());

                if (path != null)
                {
                    var visualBuilder = new StringBuilder();

                    visualBuilder.AppendFormat(CultureInfo.InvariantCulture, "<Path Data=\"{0}\" Fill=\"#ff0000\" />",
                        path.Data);

                    // First annotation on a page opens a new canvas with the XPS namespace, so the
                    // inserted Path elements belong to the fixed page's namespace.
                    if (!result.TryGetValue(pageNumber, out var pageAdditions))
                    {
                        var newPageAddition = new StringBuilder()
                            .Append("<Canvas xmlns=\"http://schemas.microsoft.com/xps/2005/06\">");

                        newPageAddition.Append(visualBuilder).Append("</Canvas>");

                        result.Add(pageNumber, newPageAddition.ToString());
                    }
                    else
                    {
                        // Later annotations on the same page cut the closing "</Canvas>" (9
                        // characters) off the end, append their Path and close the canvas again.
                        // Example: "<Canvas …><Path A/></Canvas>" becomes "<Canvas …><Path
                        // A/><Path B/></Canvas>".
                        const string canvasEndTagText = "</Canvas>";

                        var newPageAddition = new StringBuilder().Append(pageAdditions)
                            .Remove(pageAdditions.Length - canvasEndTagText.Length, canvasEndTagText.Length);

                        newPageAddition.Append(visualBuilder).Append(canvasEndTagText);

                        result[pageNumber] = newPageAddition.ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads annotation messages from the document package opened read-only. Returns an empty
        /// list when the package has no annotation message relationship, because GetStreamInPackage
        /// then returns null.
        /// </summary>
        public static IList<DAnnotationMessage> ReadAnnotationMessages(Stream docStream)
        {
            var messages = (IList<DAnnotationMessage>)new List<DAnnotationMessage>(0);

            using (var package = Package.Open(docStream, FileMode.Open, FileAccess.Read))
            {
                using (var stream = GetStreamInPackage(
                           package, "urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD", "/AnnotationMessages.xml",
                           "application/x-welletec.annotationmessages+xml", false))
                {
                    if (stream != null)
                    {
                        messages = AnnotationMessages.Deserialize(stream).Messages;
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Returns the stored text label markup as raw text, or an empty string when the package
        /// has no such data part; the caller parses it.
        /// </summary>
        public static string GetFloatingTextLabels(this Package package)
        {
            var isDataFileExist = IsDataFileExist(package, "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9",
                "/TextLabels.xml", "application/x-welletec.textlabels+xml");
            if (!isDataFileExist)
            {
                return string.Empty;
            }

            using (var barcodeFileStream = GetStreamInPackage(package,
                       "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9", "/TextLabels.xml",
                       "application/x-welletec.textlabels+xml", false))
            {
                if (barcodeFileStream == null)
                {
                    return string.Empty;
                }

                using (var reader = new StreamReader(barcodeFileStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Returns the stored barcode markup as raw text in the form GetBarcode reads, or an empty
        /// string when the package has none.
        /// </summary>
        public static string GetNotInjectedBarcode(this Package package)
        {
            var isDataFileExist = IsDataFileExist(package, "urn:uuid:710D8FDD-942A-422F-8C5F-BC5D614AE45B",
                "/Barcode.xml", "application/x-welletec.barcode+xml");
            if (!isDataFileExist)
            {
                return string.Empty;
            }

            using (var barcodeFileStream = GetStreamInPackage(package,
                "urn:uuid:710D8FDD-942A-422F-8C5F-BC5D614AE45B", "/Barcode.xml",
                "application/x-welletec.barcode+xml", false))
            {
                if (barcodeFileStream == null)
                {
                    return string.Empty;
                }

                using (var reader = new StreamReader(barcodeFileStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Treats graphic layer elements as equal when their ElementId values are equal, and hashes
        /// that same ElementId to keep Equals and GetHashCode consistent; used by Distinct when the
        /// element list is read.
        /// </summary>
        public class GraphicLayerElementComparer : IEqualityComparer<GraphicLayerElement>
        {
            public bool Equals(GraphicLayerElement x, GraphicLayerElement y)
            {
                return x.ElementId == y.ElementId;
            }

            public int GetHashCode(GraphicLayerElement obj)
            {
                return obj.ElementId.GetHashCode();
            }
        }
    }
}
