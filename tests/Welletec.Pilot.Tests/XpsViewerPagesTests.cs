/*
 * Builds small in-memory XPS packages and checks the viewer and printer stream utilities against
 * them: image-only page detection, splitting a page into text, geometry and image layers, dropping
 * zero-thickness strokes, page filters, and enlarging unreadably small glyph text. MakeXps writes
 * one sequence, one fixed document and one page per body string, and the tests read page 0 back
 * through PageElements or a direct Package read. The same source stream is passed to several
 * utilities in turn, so each call is expected to leave it readable for the next.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Tools;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The viewer's scanned-page rule (XpsImageUtils): an image-only page is extracted instead of
    // rendered, an all-image document is probed for Group 4 TIFF.
    public class XpsViewerPagesTests
    {
        /// <summary>
        /// XPS fixed-format namespace, written on every root element the helper creates.
        /// </summary>
        private const string Ns = "http://schemas.microsoft.com/xps/2005/06";

        /// <summary>
        /// The package is closed before returning, so every part and the root relationship are
        /// flushed into the stream; no arguments yields a document with no pages.
        /// </summary>
        internal static MemoryStream MakeXps(params string[] pageBodies)
        {
            var stream = new MemoryStream();
            using (var package = Package.Open(stream, FileMode.Create))
            {
                // Creates one part and writes its XML; disposing the writer closes the part stream
                // before the next part is created.
                void Part(string uri, string type, string xml)
                {
                    using (var writer = new StreamWriter(package.CreatePart(new Uri(uri, UriKind.Relative), type).GetStream()))
                        writer.Write(xml);
                }

                Part("/seq.fdseq", "application/vnd.ms-package.xps-fixeddocumentsequence+xml",
                    $"<FixedDocumentSequence xmlns='{Ns}'><DocumentReference Source='/Doc/doc.fdoc'/></FixedDocumentSequence>");
                // Page references are collected while the pages are written, so the fixed document
                // that lists them is written last.
                var contents = "";
                for (var i = 0; i < pageBodies.Length; i++)
                {
                    // The relative Source resolves against /Doc/doc.fdoc to the part created on
                    // the next line.
                    contents += $"<PageContent Source='Pages/{i}.fpage'/>";
                    Part($"/Doc/Pages/{i}.fpage", "application/vnd.ms-package.xps-fixedpage+xml",
                        $"<FixedPage xmlns='{Ns}' Width='100' Height='100'>{pageBodies[i]}</FixedPage>");
                }
                // The fixedrepresentation relationship created next is the package's start part,
                // pointing at the sequence.
                Part("/Doc/doc.fdoc", "application/vnd.ms-package.xps-fixeddocument+xml", $"<FixedDocument xmlns='{Ns}'>{contents}</FixedDocument>");
                package.CreateRelationship(new Uri("/seq.fdseq", UriKind.Relative), TargetMode.Internal,
                    "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation");
            }
            return stream;
        }

        /// <summary>
        /// A closed path filled by an image brush, with no text.
        /// </summary>
        private const string Image = "<Path Data='M0,0 L100,0 100,100z'><Path.Fill><ImageBrush ImageSource='/r/1.png' Viewbox='0,0,1,1' Viewport='0,0,1,1'/></Path.Fill></Path>";
        /// <summary>
        /// A single one-character glyph run.
        /// </summary>
        private const string Text = "<Glyphs UnicodeString='a' FontUri='/r/f.ttf' OriginX='0' OriginY='10' FontRenderingEmSize='10'/>";

        [Fact]
        public void Image_pages_are_told_apart_from_pages_with_text_in_document_order()
        {
            // Pages are image only, image plus text, and empty; index 3 lies past the last page
            // and is expected to answer false rather than throw.
            using var xps = MakeXps(Image, Image + Text, "");
            Assert.True(XpsImageUtils.IsPageImageXps(xps, 0));
            Assert.False(XpsImageUtils.IsPageImageXps(xps, 1));
            Assert.False(XpsImageUtils.IsPageImageXps(xps, 2));
            Assert.False(XpsImageUtils.IsPageImageXps(xps, 3));
            Assert.False(XpsImageUtils.IsImageXps(xps));
            Assert.Equal(0, xps.Position);

            // Two image-only pages count as a scanned document; a document with no pages does not.
            using var scanned = MakeXps(Image, Image);
            Assert.True(XpsImageUtils.IsImageXps(scanned));
            using var empty = MakeXps();
            Assert.False(XpsImageUtils.IsImageXps(empty));
        }

        // The viewer's and printer's layers (XpsGraphicsRemover): text, all but the images, images.
        [Fact]
        public void Layers_keep_the_text_all_but_the_images_or_the_images()
        {
            // One image path, one glyph run and one stroked line with no fill.
            using var xps = MakeXps(Image + Text + "<Path Data='M0,0 L10,10' Stroke='#FF000000'/>");
            var hasImages = false;
            // GetText overwrites hasImages rather than only setting it: it stays true here and
            // turns false for the plain page below.
            using var text = XpsGraphicsRemover.GetText(xps, ref hasImages);
            Assert.True(hasImages);
            Assert.Equal("Glyphs", PageElements(text));
            // Geometry drops the image path together with its Path.Fill and ImageBrush children,
            // keeping glyphs and the stroked line; the image layer keeps only that subtree.
            Assert.Equal("Glyphs Path", PageElements(XpsGraphicsRemover.GetGeometry(xps)));
            Assert.Equal("Path Path.Fill ImageBrush", PageElements(XpsGraphicsRemover.GetImage(xps)));

            using var plain = MakeXps(Text);
            XpsGraphicsRemover.GetText(plain, ref hasImages);
            Assert.False(hasImages);
        }

        // The older print dialog's mend (XpsZeroLineDeleter): printers draw a zero-thickness stroke
        // that the screen does not show; such a line goes, a filled shape keeps its fill only.
        [Fact]
        public void Printing_leaves_out_zero_thickness_lines_and_keeps_the_fill_of_zero_stroked_shapes()
        {
            // A zero-thickness line, a filled triangle stroked at "0.0", and a 0.5 line; "0.0"
            // counting as zero shows the thickness is compared as a number.
            using var xps = MakeXps(Text + "<Path Data='M0,0 L10,10' Stroke='#FF000000' StrokeThickness='0'/>"
                + "<Path Data='M0,0 L10,0 10,10z' Fill='#FF00FF00' Stroke='#FF000000' StrokeThickness='0.0'/>"
                + "<Path Data='M0,0 L5,5' Stroke='#FF000000' StrokeThickness='0.5'/>");
            using var printed = new XpsZeroLineDeleter().FixZeroLine(xps);
            Assert.Equal("Glyphs Path Path", PageElements(printed));
            // PageElements moved the position while reading, so rewind before opening again.
            printed.Position = 0;
            using var package = Package.Open(printed, FileMode.Open, FileAccess.Read);
            using var page = package.GetPart(new Uri("/Doc/Pages/0.fpage", UriKind.Relative)).GetStream();
            var paths = XDocument.Load(page).Root.Elements().Where(e => e.Name.LocalName == "Path").ToList();
            Assert.Null(paths[0].Attribute("Stroke"));
            Assert.Equal("#FF00FF00", (string)paths[0].Attribute("Fill"));
            Assert.Equal("#FF000000", (string)paths[1].Attribute("Stroke"));
            // The source still has all three paths, so FixZeroLine writes its result to a separate
            // stream.
            Assert.Equal("Glyphs Path Path Path", PageElements(xps));
        }

        /// <summary>
        /// Local names of every element under page 0's root in document order, nested ones
        /// included, so Path.Fill and ImageBrush show up; the stream position is not reset
        /// afterwards.
        /// </summary>
        private static string PageElements(Stream xps)
        {
            using var package = Package.Open(xps, FileMode.Open, FileAccess.Read);
            using var page = package.GetPart(new Uri("/Doc/Pages/0.fpage", UriKind.Relative)).GetStream();
            return string.Join(" ", XDocument.Load(page).Root.Descendants().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void The_search_page_filters_take_page_numbers_as_typed_and_answer_page_indices()
        {
            // Typed pages are 1-based: "1-3, 7" accepts indices 0, 1, 2 and 6, and rejects 3 (page
            // 4); Title keeps the text as typed.
            var range = new UserPageRangeFilter("1-3, 7", 10);
            Assert.True(range.Accept(0));
            Assert.True(range.Accept(2));
            Assert.False(range.Accept(3));
            Assert.True(range.Accept(6));
            Assert.Equal("1-3, 7", range.Title);
            Assert.True(new CurrentPageFilter(4).Accept(4));
            Assert.False(new CurrentPageFilter(4).Accept(5));
            // Two filters for the same page index compare equal.
            Assert.Equal(new CurrentPageFilter(4), new CurrentPageFilter(4));
        }

        [Fact]
        public void The_full_document_mode_scales_text_too_small_to_read_up_to_one_unit_and_leaves_other_text()
        {
            // Effective size is 2 × 2 × 0.1 = 0.4, below one unit; the expected 5,0,0,5,5,6 scales
            // by 2.5 so 2 × 5 × 0.1 = 1, offsets unchanged.
            const string tiny = "<Canvas RenderTransform='0.1,0,0,0.1,0,0'><Glyphs UnicodeString='a' FontUri='/r/f.ttf' OriginX='0' OriginY='10' FontRenderingEmSize='2' RenderTransform='2,0,0,2,5,6'/></Canvas>";
            // Effective size 10 × 0.5 = 5 is readable, so this transform is expected unchanged.
            const string plain = "<Glyphs UnicodeString='b' FontUri='/r/f.ttf' OriginX='0' OriginY='10' FontRenderingEmSize='10' RenderTransform='0.5,0,0,0.5,1,1'/>";
            using var xps = MakeXps(tiny + plain);
            using var patched = XpsPatcher.PatchXpsFonts(xps, CancellationToken.None);
            using var package = Package.Open(patched, FileMode.Open, FileAccess.Read);
            using var reader = new StreamReader(package.GetPart(new Uri("/Doc/Pages/0.fpage", UriKind.Relative)).GetStream());
            var page = reader.ReadToEnd();
            Assert.Contains("RenderTransform=\"5,0,0,5,5,6\"", page);
            Assert.Contains("RenderTransform=\"0.5,0,0,0.5,1,1\"", page);
        }
    }
}
