/*
 * Tests for the document pipeline around XPS: PDF-to-XPS conversion refusing a missing file or an
 * uncaptured licence, XpsReader copying fixed pages while rewriting resource URIs, page counting
 * of a packaged XPS file, save-path naming, page-range parsing and the facsimile type binder.
 * xUnit builds a new instance for each test, so each test writes into its own temporary directory,
 * which Dispose deletes afterwards. MakePdf and Glyphs build the inputs, and the two-page XPS
 * package comes from XpsViewerPagesTests.MakeXps.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Welletec.Pilot.PDF2XPS;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Tools;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class XpsJobsTests : IDisposable
    {
        /// <summary>
        /// Element lookups must be qualified with this namespace, because the fixed pages declare
        /// it either as the default namespace or under a prefix, and unqualified names would match
        /// nothing.
        /// </summary>
        private static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";
        /// <summary>
        /// Created with a unique suffix after the given prefix, so tests never see each other's
        /// files.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("xps-jobs").FullName;

        /// <summary>
        /// The recursive delete also removes the PDF and XPS files the tests wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        // The plug-in's licence holder as the client holds it before the licence server gave a key:
        // no part captures one here, so the conversion stops at the licence check.
        private sealed class LicenseHolder : ILicenseHolder
        {
            public LicenseHolder(LicenseState state) { LicenseState = state; }
            public LicenseState LicenseState { get; }
            /// <summary>
            /// Only Captured counts, so both None and Released report no licence.
            /// </summary>
            public bool IsLicenseCaptured() => LicenseState == LicenseState.Captured;
            /// <summary>
            /// The accessors drop every handler, so no licence can arrive while a test runs and the
            /// state stays as constructed.
            /// </summary>
            public event EventHandler OnLicenseReceivedEventHandler { add { } remove { } }
        }

        /// <summary>
        /// Writes a one-page PDF holding a black 100 by 100 square at (50, 50) into the test
        /// directory and returns its full path.
        /// </summary>
        private string MakePdf(string name)
        {
            var document = new PdfDocument();
            var page = document.AddPage();
            // The using block ends the drawing on the page before the document is saved.
            using (var graphics = XGraphics.FromPdfPage(page))
                graphics.DrawRectangle(XBrushes.Black, 50, 50, 100, 100);
            var path = Path.Combine(_dir, name);
            document.Save(path);
            return path;
        }

        [Fact]
        public void Pdf_to_xps_refuses_a_missing_file_and_a_licence_not_captured()
        {
            var converter = new PdfToXpsConverter(new LicenseHolder(LicenseState.None));
            // The licence here is None, yet the missing file is what gets reported.
            Assert.Throws<FileNotFoundException>(() => converter.ConvertToXps(Path.Combine(_dir, "missing.pdf")));

            var pdf = MakePdf("one.pdf");
            // Both states are refused, and the exception carries the state the converter saw.
            foreach (var state in new[] { LicenseState.None, LicenseState.Released })
            {
                var refused = Assert.Throws<PdfToXpsLicenseException>(
                    () => new PdfToXpsConverter(new LicenseHolder(state)).ConvertToXps(pdf));
                Assert.Equal(state, refused.LicenseState);
            }
            // After a refusal, no XPS file is left next to the PDF.
            Assert.False(File.Exists(Path.ChangeExtension(pdf, ".xps")));
        }

        [Fact]
        public void XpsReader_copies_a_fixed_page_and_renames_its_resources()
        {
            const string page = "<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\" Width=\"793.33\" Height=\"1122.67\">"
                + "<Path Data=\"M 0,0 L 10,0 10,10 Z\"><Path.Fill><ImageBrush ImageSource=\"/Documents/1/Resources/Images/1.png\" /></Path.Fill></Path></FixedPage>";

            var output = new StringWriter();
            using (var reader = XmlReader.Create(new StringReader(page)))
            using (var writer = XmlWriter.Create(output))
                XpsReader.RenameResource(reader, writer,
                    new Dictionary<string, string> { ["/Documents/1/Resources/Images/1.png"] = "/Resources/merged_1.png" });

            var original = XDocument.Parse(page).Root;
            var copy = XDocument.Parse(output.ToString()).Root;
            // Width and the path geometry pass through unchanged; only the ImageSource is
            // rewritten.
            Assert.Equal(original.Attribute("Width").Value, copy.Attribute("Width").Value);
            Assert.Equal(original.Element(Xps + "Path").Attribute("Data").Value, copy.Element(Xps + "Path").Attribute("Data").Value);
            Assert.Equal("/Resources/merged_1.png", copy.Descendants(Xps + "ImageBrush").Single().Attribute("ImageSource").Value);
        }

        // A page whose elements carry a namespace prefix (xps:FixedPage) is copied as written.
        [Fact]
        public void XpsReader_copies_a_page_written_with_a_namespace_prefix()
        {
            const string page = "<xps:FixedPage xmlns:xps=\"http://schemas.microsoft.com/xps/2005/06\" Width=\"100\" Height=\"100\">"
                + "<xps:Glyphs UnicodeString=\"a\" FontUri=\"/r/f.ttf\" OriginX=\"0\" OriginY=\"10\" FontRenderingEmSize=\"10\" /></xps:FixedPage>";

            var output = new StringWriter();
            using (var reader = XmlReader.Create(new StringReader(page)))
            using (var writer = XmlWriter.Create(output))
                XpsReader.RenameResource(reader, writer, new Dictionary<string, string> { ["/r/f.ttf"] = "/Resources/merged_f.ttf" });

            // The prefix is kept in the copy, but a lookup by the namespace finds the element
            // whatever prefix it was written with.
            var glyphs = XDocument.Parse(output.ToString()).Root.Element(Xps + "Glyphs");
            Assert.Equal("a", glyphs.Attribute("UnicodeString").Value);
            Assert.Equal("/Resources/merged_f.ttf", glyphs.Attribute("FontUri").Value);
        }

        [Fact]
        public void XpsReader_matches_resources_by_file_name_so_two_with_one_name_fail()
        {
            // Only the last path segment is kept, so resources are matched by file name, not by
            // folder.
            Assert.Equal("img1.png", XpsReader.GetFileName("/Resources/img1.png"));
            var reader = XmlReader.Create(new StringReader("<FixedPage/>"));
            var writer = XmlWriter.Create(new StringWriter());
            // Both keys reduce to "img.png", and the call throws ArgumentException even though the
            // page holds no resources.
            Assert.Throws<ArgumentException>(() => XpsReader.RenameResource(reader, writer,
                new Dictionary<string, string> { ["/A/img.png"] = "/x.png", ["/B/img.png"] = "/y.png" }));
        }

        // An XPS document's pages as the merger reads them: PaperSizeHelper counts its fixed pages (the
        // composed document's record), each page copied through XpsReader (as ChangeConflictedResourceInPage
        // does) keeps its text; a missing or unreadable file is no document.
        [Fact]
        public void Xps_pages_are_counted_and_copied_with_their_text_and_a_missing_or_broken_file_fails()
        {
            var path = Path.Combine(_dir, "two.xps");
            // Two pages, each with one Glyphs element; the package stores them as
            // /Doc/Pages/0.fpage and /Doc/Pages/1.fpage.
            using (var xps = XpsViewerPagesTests.MakeXps(Glyphs("first"), Glyphs("second")))
                File.WriteAllBytes(path, xps.ToArray());

            Assert.Equal(2, PaperSizeHelper.GetPageCount(path));
            using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                // Select is deferred, so the pages are read only when Assert.Equal enumerates
                // them, which is still inside the using block while the package is open.
                var texts = new[] { 0, 1 }.Select(i =>
                {
                    var output = new StringWriter();
                    using (var reader = XmlReader.Create(package.GetPart(new Uri($"/Doc/Pages/{i}.fpage", UriKind.Relative)).GetStream()))
                    using (var writer = XmlWriter.Create(output))
                        XpsReader.RenameResource(reader, writer, new Dictionary<string, string> { ["/r/f.ttf"] = "/Resources/merged_f.ttf" });
                    var glyphs = XDocument.Parse(output.ToString()).Descendants(Xps + "Glyphs").Single();
                    Assert.Equal("/Resources/merged_f.ttf", glyphs.Attribute("FontUri").Value);
                    return glyphs.Attribute("UnicodeString").Value;
                });
                Assert.Equal(new[] { "first", "second" }, texts);
            }

            // A missing path gives FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => PaperSizeHelper.GetPageCount(Path.Combine(_dir, "missing.xps")));
            File.WriteAllText(Path.Combine(_dir, "broken.xps"), "not a package");
            // A file that is plain text rather than a package gives InvalidDataException.
            Assert.Throws<InvalidDataException>(() => PaperSizeHelper.GetPageCount(Path.Combine(_dir, "broken.xps")));
        }

        /// <summary>
        /// The text goes into a single-quoted attribute without escaping, so callers pass plain
        /// words with no quotes or markup characters.
        /// </summary>
        private static string Glyphs(string text) =>
            $"<Glyphs UnicodeString='{text}' FontUri='/r/f.ttf' OriginX='0' OriginY='10' FontRenderingEmSize='10'/>";

        // Where the client and the merger save a file: a free numbered name, unless overwriting.
        [Fact]
        public void Save_path_takes_a_free_numbered_name_unless_told_to_overwrite()
        {
            // These two files take the plain name and the "(1)" name, so the next free name is
            // "(2)".
            File.WriteAllText(Path.Combine(_dir, "plan_print.pdf"), "");
            File.WriteAllText(Path.Combine(_dir, "plan_print (1).pdf"), "");

            // Base "plan" plus postfix "_print" and ".pdf" gives plan_print.pdf; it exists, as
            // does "(1)", so the result is plan_print (2).pdf.
            Assert.Equal(Path.Combine(_dir, "plan_print (2).pdf"), IoUtils.PrepareFilePathToSave(".pdf", _dir, "plan", false, postfix: "_print"));
            // With overwrite set, the existing plain name is returned as it is.
            Assert.Equal(Path.Combine(_dir, "plan_print.pdf"), IoUtils.PrepareFilePathToSave(".pdf", _dir, "plan", true, postfix: "_print"));
            // The slash cannot appear in a file name and becomes an underscore: "a/b" gives
            // a_b.xps.
            Assert.Equal(Path.Combine(_dir, "a_b.xps"), IoUtils.GetSafeFileName("a/b", _dir, ".xps"));
        }

        // The page ranges the merger's numbering skips and the printer prints: "1-3, 7, 10-8".
        [Fact]
        public void Page_ranges_give_their_pages_in_the_order_written()
        {
            // With 10 pages, "10-8" runs downwards to 10, 9, 8, and the items stay in written
            // order, so the result is not sorted.
            Assert.Equal(new[] { 1, 2, 3, 7, 10, 9, 8 }, PagesPrintOrder.Parse("1-3, 7, 10-8", 10));
            // Both ends are included: 1 to 3 gives three pages.
            Assert.Equal(new[] { 1, 2, 3 }, PagesPrintOrder.IntArray(1, 3));
            // Spaces around the dash are accepted, and 4 is still within a 4-page document.
            Assert.True(PagesPrintOrder.Validate("2 - 4", 4));
        }

        [Fact]
        public void Page_ranges_out_of_the_document_or_malformed_give_no_pages()
        {
            // In turn: page 0 is below 1, 11 and "1-11" pass the last page, "1--3" has a doubled
            // dash, "a" is no number, "1,,2" has an empty item, and empty or null input holds no
            // range; each fails validation and parses to no pages without throwing.
            foreach (var ranges in new[] { "0", "11", "1-11", "1--3", "a", "1,,2", "", null })
            {
                Assert.False(PagesPrintOrder.Validate(ranges, 10));
                Assert.Empty(PagesPrintOrder.Parse(ranges, 10));
            }
        }

        // The binder a facsimile is read with binds the types a facsimile holds and refuses others.
        [Fact]
        public void Facsimile_binder_binds_only_the_types_a_facsimile_holds()
        {
            // Used as the serialization binder when a facsimile is read.
            var binder = new Welletec.Pilot.XpsRender.Facsimile.TypeConverter();
            Assert.Equal(typeof(Guid), binder.BindToType(typeof(Guid).Assembly.FullName, "System.Guid"));
            // Guid binds to its type, while Version, which is also a core type, is refused with
            // SerializationException.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => binder.BindToType(typeof(Version).Assembly.FullName, "System.Version"));
        }
    }
}
