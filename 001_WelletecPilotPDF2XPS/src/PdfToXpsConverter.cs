/*
 * Turns a PDF into an XPS package written next to it. ConvertToXps checks the input and the
 * licence, then opens the PDF and a new package and hands both to WriteXps. WriteXps reads every
 * page size first and rewinds the stream. It then writes the sequence part, which points at one
 * fixed document, and renders the pages one by one. For each page it stores a PNG part, a fixed
 * page part that paints that image over the whole page, and a PageContent entry in the document.
 * If anything fails, ConvertToXps deletes the partly written package.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using PDFtoImage;
using SkiaSharp;

namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// Converts a PDF file into an XPS file beside it (same name, .xps): each PDF page is rendered
    /// (PDFium through PDFtoImage) into a PNG image that fills one fixed page of the page's size.
    /// The conversion needs the plug-in's licence key: without it PdfToXpsLicenseException carries
    /// the licence state.
    /// </summary>
    public class PdfToXpsConverter : IPdfToXpsConverter
    {
        /// <summary>
        /// Render resolution of each page bitmap. It sets image detail only, because the ImageBrush
        /// below stretches the bitmap to the page size whatever its pixel count; an A4 page of
        /// 595×842 points gives about 1240×1754 pixels.
        /// </summary>
        private const int RenderDpi = 150;
        /// <summary>
        /// PDF sizes are in points (1/72 inch) and XPS sizes in 1/96 inch units, so 595 points
        /// become 595 × 96 / 72 = 793.33 units.
        /// </summary>
        private const double PointsToXpsUnits = 96.0 / 72.0;

        private const string XpsNamespace = "http://schemas.microsoft.com/xps/2005/06";
        private const string FixedRepresentationRelationship = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";
        private const string RequiredResourceRelationship = "http://schemas.microsoft.com/xps/2005/06/required-resource";
        private const string FixedDocumentSequenceContentType = "application/vnd.ms-package.xps-fixeddocumentsequence+xml";
        private const string FixedDocumentContentType = "application/vnd.ms-package.xps-fixeddocument+xml";
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";
        private const string PngContentType = "image/png";

        private readonly ILicenseHolder _licenseHolder;

        public PdfToXpsConverter(ILicenseHolder licenseHolder)
        {
            _licenseHolder = licenseHolder;
        }

        public string ConvertToXps(string inputPath)
        {
            if (!File.Exists(inputPath))
                throw new FileNotFoundException("The PDF file to convert was not found.", inputPath);

            // The licence is checked on every call and after the file check, so a missing file is
            // reported before a missing licence, and a key captured after construction still
            // counts.
            if (!_licenseHolder.IsLicenseCaptured())
                throw new PdfToXpsLicenseException(_licenseHolder.LicenseState);

            // An existing file of that name is overwritten (FileMode.Create); a.pdf becomes a.xps
            // in the same folder.
            var outputPath = Path.ChangeExtension(inputPath, ".xps");
            // The using blocks sit inside the try, so the package is closed before the catch runs;
            // the half-written file can then be deleted and the original exception rethrown
            // unchanged.
            try
            {
                using (var pdf = File.OpenRead(inputPath))
                using (var package = Package.Open(outputPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    WriteXps(pdf, package);
                }
            }
            catch
            {
                File.Delete(outputPath);
                throw;
            }
            return outputPath;
        }

        private static void WriteXps(Stream pdf, Package package)
        {
            // The second argument keeps the stream open so it can be read again; the sizes come
            // out in page order and are indexed below by the zero-based page count.
            var sizes = Conversion.GetPageSizes(pdf, true);
            // Rewinds after the size pass; otherwise rendering would start reading at the end of
            // the stream.
            pdf.Position = 0;

            var sequenceUri = new Uri("/FixedDocumentSequence.fdseq", UriKind.Relative);
            var documentUri = new Uri("/Documents/1/FixedDocument.fdoc", UriKind.Relative);

            // The package-level fixed-representation relationship marks the sequence part as the
            // package root, which is how XPS readers find the content.
            var sequencePart = package.CreatePart(sequenceUri, FixedDocumentSequenceContentType, CompressionOption.Normal);
            package.CreateRelationship(sequenceUri, TargetMode.Internal, FixedRepresentationRelationship);
            WriteXml(sequencePart, w =>
            {
                w.WriteStartElement("FixedDocumentSequence", XpsNamespace);
                w.WriteStartElement("DocumentReference", XpsNamespace);
                w.WriteAttributeString("Source", documentUri.OriginalString);
                w.WriteEndElement();
                w.WriteEndElement();
            });

            var documentPart = package.CreatePart(documentUri, FixedDocumentContentType, CompressionOption.Normal);

            var pageNumber = 0;
            // The document writer stays open across the page loop, so each PageContent is appended
            // as its page is made, while the page and image parts are created as separate parts in
            // the meantime.
            using (var document = documentPart.GetStream(FileMode.Create))
            using (var documentWriter = XmlWriter.Create(document))
            {
                documentWriter.WriteStartElement("FixedDocument", XpsNamespace);
                // Each bitmap is disposed as soon as its page has been written, so page images are
                // not kept for the whole document.
                foreach (var bitmap in Conversion.ToImages(pdf, true, null, new RenderOptions(Dpi: RenderDpi)))
                {
                    using (bitmap)
                    {
                        // Read before the increment: page 1 uses sizes[0], and the URIs use the
                        // one-based number, e.g. /Documents/1/Pages/1.fpage and
                        // /Documents/1/Resources/Images/1.png.
                        var size = sizes[pageNumber];
                        pageNumber++;
                        var width = Format(size.Width * PointsToXpsUnits);
                        var height = Format(size.Height * PointsToXpsUnits);
                        var pageUri = new Uri($"/Documents/1/Pages/{pageNumber}.fpage", UriKind.Relative);
                        var imageUri = new Uri($"/Documents/1/Resources/Images/{pageNumber}.png", UriKind.Relative);

                        // Stored uncompressed, since PNG data is already compressed.
                        var imagePart = package.CreatePart(imageUri, PngContentType, CompressionOption.NotCompressed);
                        using (var image = imagePart.GetStream(FileMode.Create))
                            bitmap.Encode(image, SKEncodedImageFormat.Png, 100);

                        var pagePart = package.CreatePart(pageUri, FixedPageContentType, CompressionOption.Normal);
                        // Declares the image as a required resource of its page, so the page's use
                        // of that part is recorded in the package.
                        pagePart.CreateRelationship(imageUri, TargetMode.Internal, RequiredResourceRelationship);
                        WriteXml(pagePart, w =>
                        {
                            w.WriteStartElement("FixedPage", XpsNamespace);
                            w.WriteAttributeString("Width", width);
                            w.WriteAttributeString("Height", height);
                            // XPS pages carry xml:lang; und marks the language as undetermined, as
                            // the page holds only an image.
                            w.WriteAttributeString("xml", "lang", null, "und");
                            w.WriteStartElement("Path", XpsNamespace);
                            // A rectangle covering the whole page, e.g. M 0,0 L 793.33,0
                            // 793.33,1122.67 0,1122.67 Z for A4, which the image brush fills.
                            w.WriteAttributeString("Data", $"M 0,0 L {width},0 {width},{height} 0,{height} Z");
                            w.WriteStartElement("Path.Fill", XpsNamespace);
                            w.WriteStartElement("ImageBrush", XpsNamespace);
                            w.WriteAttributeString("ImageSource", imageUri.OriginalString);
                            // Viewbox takes the whole bitmap in pixels and Viewport maps it onto
                            // the page in XPS units, so the render DPI never changes the page
                            // size.
                            w.WriteAttributeString("Viewbox", $"0,0,{bitmap.Width},{bitmap.Height}");
                            w.WriteAttributeString("ViewboxUnits", "Absolute");
                            w.WriteAttributeString("Viewport", $"0,0,{width},{height}");
                            w.WriteAttributeString("ViewportUnits", "Absolute");
                            w.WriteEndElement();
                            w.WriteEndElement();
                            w.WriteEndElement();
                            w.WriteEndElement();
                        });

                        // PageContent entries follow rendering order, which is the page order of
                        // the document, and their Width and Height repeat the page's own.
                        documentWriter.WriteStartElement("PageContent", XpsNamespace);
                        documentWriter.WriteAttributeString("Source", pageUri.OriginalString);
                        documentWriter.WriteAttributeString("Width", width);
                        documentWriter.WriteAttributeString("Height", height);
                        documentWriter.WriteEndElement();
                    }
                }
                documentWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// The part stream and its writer are disposed here, which flushes the XML into the part
        /// before the caller moves on.
        /// </summary>
        private static void WriteXml(PackagePart part, Action<XmlWriter> write)
        {
            using (var stream = part.GetStream(FileMode.Create))
            using (var writer = XmlWriter.Create(stream))
            {
                write(writer);
            }
        }

        private static string Format(double value)
        {
            // Rounds to two decimals and uses the invariant culture, so the decimal separator is
            // always a point whatever the machine's locale; 793.3333 gives "793.33".
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }
    }
}
