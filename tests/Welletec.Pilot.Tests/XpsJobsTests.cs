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
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class XpsJobsTests : IDisposable
    {
        private static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";
        private readonly string _dir = Directory.CreateTempSubdirectory("xps-jobs").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        // The client's licence holder for the plug-in's key (its state as the licence server gave it).
        private sealed class LicenseHolder : ILicenseHolder
        {
            public LicenseHolder(LicenseState state) { LicenseState = state; }
            public LicenseState LicenseState { get; }
            public bool IsLicenseCaptured() => LicenseState == LicenseState.Captured;
            public event EventHandler OnLicenseReceivedEventHandler { add { } remove { } }
        }

        private string MakePdf(string name, params double[] rectangleWidths)
        {
            var document = new PdfDocument();
            foreach (var width in rectangleWidths)
            {
                var page = document.AddPage();
                using (var graphics = XGraphics.FromPdfPage(page))
                    graphics.DrawRectangle(XBrushes.Black, 50, 50, width, 100);
            }
            var path = Path.Combine(_dir, name);
            document.Save(path);
            return path;
        }

        [Fact]
        public void Pdf_to_xps_gives_one_fixed_page_with_its_image_for_each_pdf_page()
        {
            var pdf = MakePdf("two.pdf", 100, 300);

            var xps = new PdfToXpsConverter(new LicenseHolder(LicenseState.Captured)).ConvertToXps(pdf);

            Assert.Equal(Path.Combine(_dir, "two.xps"), xps);
            using var package = Package.Open(xps, FileMode.Open, FileAccess.Read);
            var sequence = package.GetRelationships().Single(r => r.RelationshipType.EndsWith("/fixedrepresentation"));
            var documentUri = XDocument.Load(package.GetPart(sequence.TargetUri).GetStream())
                .Descendants(Xps + "DocumentReference").Single().Attribute("Source").Value;
            var pages = XDocument.Load(package.GetPart(new Uri(documentUri, UriKind.Relative)).GetStream())
                .Descendants(Xps + "PageContent").Select(p => p.Attribute("Source").Value).ToList();
            Assert.Equal(2, pages.Count);
            foreach (var pageUri in pages)
            {
                var page = package.GetPart(new Uri(pageUri, UriKind.Relative));
                var fixedPage = XDocument.Load(page.GetStream()).Root;
                Assert.Equal("793.33", fixedPage.Attribute("Width").Value); // A4 width, 595 pt
                var image = fixedPage.Descendants(Xps + "ImageBrush").Single().Attribute("ImageSource").Value;
                Assert.Contains(page.GetRelationships(), r => r.TargetUri.OriginalString == image);
                Assert.True(package.GetPart(new Uri(image, UriKind.Relative)).GetStream().Length > 0);
            }
        }

        [Fact]
        public void Pdf_to_xps_refuses_a_missing_file_and_a_licence_not_captured()
        {
            var converter = new PdfToXpsConverter(new LicenseHolder(LicenseState.Captured));
            Assert.Throws<FileNotFoundException>(() => converter.ConvertToXps(Path.Combine(_dir, "missing.pdf")));

            var pdf = MakePdf("one.pdf", 100);
            var refused = Assert.Throws<PdfToXpsLicenseException>(
                () => new PdfToXpsConverter(new LicenseHolder(LicenseState.Released)).ConvertToXps(pdf));
            Assert.Equal(LicenseState.Released, refused.LicenseState);
            Assert.False(File.Exists(Path.ChangeExtension(pdf, ".xps")));
        }

        [Fact]
        public void XpsReader_copies_a_fixed_page_and_renames_its_resources()
        {
            var xps = new PdfToXpsConverter(new LicenseHolder(LicenseState.Captured)).ConvertToXps(MakePdf("page.pdf", 100));
            using var package = Package.Open(xps, FileMode.Open, FileAccess.Read);
            var page = package.GetPart(new Uri("/Documents/1/Pages/1.fpage", UriKind.Relative));

            var output = new StringWriter();
            using (var reader = XmlReader.Create(page.GetStream()))
            using (var writer = XmlWriter.Create(output))
                XpsReader.RenameResource(reader, writer,
                    new Dictionary<string, string> { ["/Documents/1/Resources/Images/1.png"] = "/Resources/merged_1.png" });

            var original = XDocument.Load(page.GetStream()).Root;
            var copy = XDocument.Parse(output.ToString()).Root;
            Assert.Equal(original.Attribute("Width").Value, copy.Attribute("Width").Value);
            Assert.Equal(original.Element(Xps + "Path").Attribute("Data").Value, copy.Element(Xps + "Path").Attribute("Data").Value);
            Assert.Equal("/Resources/merged_1.png", copy.Descendants(Xps + "ImageBrush").Single().Attribute("ImageSource").Value);
        }

        [Fact]
        public void XpsReader_matches_resources_by_file_name_so_two_with_one_name_fail()
        {
            Assert.Equal("img1.png", XpsReader.GetFileName("/Resources/img1.png"));
            var reader = XmlReader.Create(new StringReader("<FixedPage/>"));
            var writer = XmlWriter.Create(new StringWriter());
            Assert.Throws<ArgumentException>(() => XpsReader.RenameResource(reader, writer,
                new Dictionary<string, string> { ["/A/img.png"] = "/x.png", ["/B/img.png"] = "/y.png" }));
        }
    }
}
