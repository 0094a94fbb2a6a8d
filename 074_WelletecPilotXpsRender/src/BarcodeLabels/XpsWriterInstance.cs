/*
 * Adds content to existing XPS documents and returns each result as a new memory stream rewound to
 * its start. Text label configurations go through GenerateGlyphs, run via OnDispatcher, into glyph
 * tuples. AddTextLabelsAndBarcode and AddText then hand a per-page callback to ChangePages, which
 * records the added content names in FixedDocInfo.xml, rewrites every fixed page after the
 * callback has removed old named canvases and added new ones, and links the fonts the new markup
 * needs. InjectGraphicLayerElements works on its own copy, merging new elements with stored ones
 * and saving their content parts and the serialized list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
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
        private const string REQUIRED_RESOURCE = "http://schemas.microsoft.com/xps/2005/06/required-resource";
        private const string GRAPHIC_LAYER_RELS = "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890";
        private const string GRAPHIC_LAYER_FILE = "/graphicLayerElement.xml";
        private const string GRAPHIC_LAYER_CONTENT_TYPE = "application/x-welletec.graphicLayerElement+xml";

        /// <summary>
        /// May be null; OnDispatcher then runs the work on the calling thread.
        /// </summary>
        private readonly IContextThreadDispatcher _dispatcher;

        public XpsWriter(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration, Size pageSize)
        {
            // Without attribute values the label text is used as written, with no formatting.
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
            // Each label goes on the pages of its own page range, each glyph set measured against
            // that page's size.
            return OnDispatcher(() => GenerateGlyphs(textLabelsConfiguration, attributesValues, label => LabelPages(label, pageSizes)));
        }

        public Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream, int>> textLabels, BarcodeHolder barcode = null)
        {
            // With nothing to add, the very same stream is returned, not a copy.
            if (textLabels == null && barcode == null)
                return sourceStream;

            // Barcodes without a definition are dropped before any page is touched; a holder
            // without a list gives none.
            var barcodes = barcode?.Barcodes?.Where(b => b != null && !string.IsNullOrEmpty(b.Definition)).ToList() ?? new List<BarcodeOnPage>();
            var fixedDocContents = new List<FixedDocContent>();
            if (textLabels != null)
                fixedDocContents.Add(new FixedDocContent { Name = "text_label", Pages = textLabels.Select(l => l.Item4).Distinct().ToList() });
            if (barcodes.Any())
                fixedDocContents.Add(new FixedDocContent { Name = "barcode", Pages = barcodes.Select(b => b.Page).Distinct().ToList() });

            return ChangePages(sourceStream, fixedDocContents, (pageIndex, page, fonts) =>
            {
                // Both named canvases are cleared on every page, including pages with no new
                // content, so a second call replaces earlier labels and barcodes instead of
                // stacking them.
                RemoveNamedCanvas(page, "barcode");
                RemoveNamedCanvas(page, "text_label");

                // A label belongs to this page when its index matches or is negative (every page).
                var pageLabels = textLabels?.Where(l => l != null && (l.Item4 == pageIndex || l.Item4 < 0)).ToList();
                if (pageLabels != null && pageLabels.Any())
                {
                    AddCanvas(page, GetLabelsInCanvas(pageLabels.Select(l => Tuple.Create(l.Item1, l.Item2, l.Item3)).ToList(), "text_label"));
                    fonts.AddRange(pageLabels.Select(l => Tuple.Create(l.Item2, l.Item3)));
                }

                foreach (var onPage in barcodes.Where(b => b.Page == pageIndex))
                {
                    // The barcode markup is packed with the holder's alignments and angle;
                    // RotateBarcodeOnPage works on the tuple by reference, and the markup read
                    // back from it afterwards is what goes on the page.
                    var rotated = Tuple.Create(Tuple.Create(onPage.Definition, onPage.Uri, onPage.Stream), barcode.HorizontalAlignment, barcode.VerticalAlignment, barcode.Angle);
                    RotateBarcodeOnPage(ref rotated);
                    AddCanvas(page, rotated.Item1.Item1);
                    // Each barcode's font is queued so ChangePages can add the font part and link
                    // it to this page.
                    fonts.Add(Tuple.Create(onPage.Uri, onPage.Stream));
                }
            });
        }

        public Stream AddText(Stream sourceStream, string configuration, string xmlAttributeName)
        {
            if (string.IsNullOrEmpty(configuration))
                return sourceStream;

            List<Size> sizes;
            // Page sizes are read first, from a package opened over the stream
            // IoUtils.CreateMemoryStream returns, so each label is measured against its own page.
            using (var package = Package.Open(IoUtils.CreateMemoryStream(sourceStream), FileMode.Open, FileAccess.Read))
                sizes = GetPageSizes(package);

            // No labels or no glyphs give an empty list; the content name is then still recorded
            // with no pages, and every page is still rewritten.
            var glyphs = GenerateGlyphsFromTextLabels(configuration, sizes) ?? new List<Tuple<string, Uri, Stream, int>>();
            var contents = new List<FixedDocContent> { new FixedDocContent { Name = xmlAttributeName, Pages = glyphs.Select(g => g.Item4).Distinct().ToList() } };
            return ChangePages(sourceStream, contents, (pageIndex, page, fonts) =>
            {
                var pageGlyphs = glyphs.Where(g => g.Item4 == pageIndex || g.Item4 < 0).ToList();
                // Unlike AddTextLabelsAndBarcode, a page with no new glyphs keeps its earlier
                // canvas of this name.
                if (!pageGlyphs.Any())
                    return;
                RemoveNamedCanvas(page, xmlAttributeName);
                AddCanvas(page, GetLabelsInCanvas(pageGlyphs.Select(g => Tuple.Create(g.Item1, g.Item2, g.Item3)).ToList(), xmlAttributeName));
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
                // Stored elements are removed from the package and handed back in stored, so they
                // can be written again together with the new ones.
                XpsTools.DeleteGraphicLayerElements(package, _dispatcher, out var stored);
                var comparer = new XpsTools.GraphicLayerElementComparer();
                // New elements come first and Distinct keeps the first of equal ones, so new A'
                // with stored A and B gives the list A' and B.
                var elements = graphicLayerElements.Concat(stored).Distinct(comparer).ToList();

                var packagingStrategy = new GraphicLayerXpsPackagingStrategy(package);
                // Elements without content are still kept in the serialized list below; only their
                // content part is not written.
                foreach (var element in elements.Where(e => e.GraphicLayerElementContent != null))
                {
                    using (var target = packagingStrategy.GetPackageStream(element.ContentType, element.ContentId, true))
                    using (var content = element.GraphicLayerElementContent.GetStream())
                    {
                        if (target == null || content == null)
                            continue;
                        // Rewinding a seekable content stream copies all of it even if it was read
                        // before; a non-seekable one is copied from where it stands.
                        if (content.CanSeek)
                            content.Position = 0;
                        content.CopyTo(target);
                    }
                }

                // The whole merged list is saved in one part, so it must hold the stored elements
                // too or they would be lost.
                using (var stream = XpsTools.GetStreamInPackage(package, GRAPHIC_LAYER_RELS, GRAPHIC_LAYER_FILE, GRAPHIC_LAYER_CONTENT_TYPE, true))
                    new XmlSerializer(typeof(GraphicLayerElementSaveObj)).Serialize(stream, new GraphicLayerElementSaveObj { GraphicLayerElements = elements });
            }

            result.Position = 0;
            return result;
        }

        private List<Tuple<string, Uri, Stream, int>> GenerateGlyphs(string textLabelsConfiguration, Dictionary<string, object> attributesValues,
            Func<TextLabel, List<Tuple<int, Size>>> pagesOfLabel)
        {
            var labels = new TextLabelList(textLabelsConfiguration);
            // A configuration without labels gives null rather than an empty list, as does one
            // whose labels were all skipped.
            if (labels.Count == 0)
                return null;

            var result = new List<Tuple<string, Uri, Stream, int>>();
            foreach (var label in labels)
            {
                // A non-empty Value wins over Text; the chosen text is then formatted with the
                // attribute values when they are given.
                var text = string.IsNullOrEmpty(label.Value) ? label.Text : label.Value;
                if (attributesValues != null && !string.IsNullOrEmpty(text))
                    text = text.Format(attributesValues);
                // With HideIfEmptyValue, a label whose text is empty or whitespace after
                // formatting gives no glyphs on any page.
                if (label.HideIfEmptyValue && string.IsNullOrWhiteSpace(text))
                    continue;

                foreach (var page in pagesOfLabel(label))
                {
                    // The label's element is parsed anew for each page, so every page's glyphs
                    // come from a TextBlock of their own, measured against that page's width and
                    // height and turned by the label's angle.
                    var textBlock = XpsTools.ParseTextNoteToObject(label.TextLabelXElement.ToString()).TextBlock;
                    textBlock.Text = text ?? string.Empty;
                    var glyphs = GenerateGlyphsFromTextBlock(textBlock, page.Item2.Width, page.Item2.Height, label.Angle);
                    result.Add(new Tuple<string, Uri, Stream, int>(glyphs.Item1, glyphs.Item2, glyphs.Item3, page.Item1));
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
            // Page numbers from 1 become indexes: page 3 gives index 2 with the third size, and a
            // page listed twice is kept once.
            return pages.Distinct().Select(page => Tuple.Create(page - 1, pageSizes[page - 1])).ToList();
        }

        private T OnDispatcher<T>(Func<T> func)
        {
            if (_dispatcher == null)
                return func();
            var result = default(T);
            // The result is captured in the closure and read after Invoke returns, so Invoke must
            // run the function before returning for the value to be set.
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
                // An existing FixedDocInfo.xml is kept only when it deserializes with a content
                // list; otherwise a new list starts.
                if (XpsTools.IsDataFileExist(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml"))
                {
                    using (var stream = XpsTools.GetStreamInPackage(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml", false))
                    {
                        if (serializer.Deserialize(stream) is FixedDocInfo stored && stored.FixedDocContents != null)
                            fixedDocInfo = stored;
                    }
                }
                // Entries are appended, never merged, so the same name can appear once for each
                // call that added it.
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
                    // The callback edits the page root in place and fills fonts with the font
                    // parts its markup uses.
                    changePage(pageIndex, page, fonts);

                    // Markup added without a namespace takes the page's.
                    var pageNamespace = page.GetDefaultNamespace();
                    // Added markup parsed without a namespace would be saved with xmlns="" under a
                    // namespaced FixedPage; renaming it into the page namespace avoids that.
                    foreach (var element in page.DescendantsAndSelf().Where(e => e.Name.Namespace == XNamespace.None))
                        element.Name = pageNamespace + element.Name.LocalName;
                    // FileMode.Create replaces the old page content with the edited root.
                    using (var stream = pagePart.GetStream(FileMode.Create, FileAccess.Write))
                        page.Save(stream);

                    foreach (var font in fonts.Where(f => f.Item1 != null && f.Item2 != null))
                    {
                        var fontUri = PackUriHelper.CreatePartUri(font.Item1);
                        // A font part is added once per package and linked once per page as a
                        // required resource, so one font used on two pages gives one part and two
                        // relationships.
                        if (!package.PartExists(fontUri))
                            AddFontResourceToPackage(package, font.Item1, font.Item2);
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
            // Any element whose Name attribute matches is removed, whatever its type; ToList
            // collects them first so removal does not change the sequence being enumerated.
            page.Descendants().Where(e => (string)e.Attribute("Name") == name).ToList().ForEach(e => e.Remove());
        }

        private static void AddCanvas(XElement page, string markup)
        {
            // Markup for which TryParseXml returns null leaves the page unchanged; parsed markup
            // is added as the root's last child, after the existing content.
            var element = XpsTools.TryParseXml(markup);
            if (element != null)
                page.Add(element);
        }
    }
}
