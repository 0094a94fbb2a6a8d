/*
 * Builds a PDF/A-1b file in which each page shows an image read from a PNG, JPEG or TIFF file.
 * Callers use Create, then AddPage one or more times, then Close; Close deletes any existing file
 * and calls Write. Write reserves ids for the catalog, page tree, output intent, metadata and info
 * first, so that each page can point to its parent before the parent is written. It then writes
 * the sRGB output intent, the image, content and page objects for each image page, the page tree,
 * XMP, the info dictionary, the catalog and the trailer. GetLayout decides the page size from
 * image resolution or fits the image onto A4.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Welletec.Pilot.Common.Pdf
{
    public class PdfAConstructor
    {
        /// <summary>
        /// A4 in points: 210 × 297 mm at 72 points per inch.
        /// </summary>
        private const double A4_WIDTH = 595.276;
        private const double A4_HEIGHT = 841.89;

        private string _fileName;
        /// <summary>
        /// Null means Create has not been called or the last Close succeeded.
        /// </summary>
        private List<string> _imagesPath;

        public PdfAConstructor()
        {
            UseImageResolution = true;
            Producer = "Welletec.Pilot PdfAConstructor";
        }

        /// <summary>
        /// When true, the page size equals the image size in points. When false, the image is
        /// scaled to fit and centred on an A4 page.
        /// </summary>
        public bool UseImageResolution { get; set; }

        public string Title { get; set; }

        public string Producer { get; set; }

        public string Creator { get; set; }

        /// <summary>
        /// Создание пустого pdf документа.
        /// </summary>
        /// <param name="fileName">Путь к документу.</param>
        public void Create(string fileName)
        {
            // Calling Create again discards any paths added earlier that were never written.
            _fileName = fileName;
            _imagesPath = new List<string>();
        }

        /// <summary>
        /// Добавление изображения.
        /// </summary>
        /// <param name="image">Путь к изображению.</param>
        public void AddPage(string image)
        {
            if (_imagesPath == null)
                throw new InvalidOperationException("Сначала нужно вызвать Create");

            _imagesPath.Add(image);
        }

        /// <summary>
        /// Сохранение pdf и освобождение всех ресурсов. 
        /// </summary>
        public void Close()
        {
            // With no file name or no images, Close writes nothing and leaves the state unchanged.
            if (_fileName == null || _imagesPath == null || _imagesPath.Count == 0)
                return;

            // The existing file is removed first because FileMode.CreateNew fails if the file
            // already exists.
            DeleteFile(_fileName);

            try
            {
                using (var output = new FileStream(_fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None, 64 * 1024))
                {
                    Write(output);
                }
            }
            catch (Exception)
            {
                // A half-written file is removed. Any error during that removal is ignored so that
                // the original exception is rethrown.
                try
                {
                    DeleteFile(_fileName);
                }
                catch (Exception)
                {
                }

                throw;
            }

            // Clearing the list marks the constructor as closed, so the next AddPage requires
            // Create. After a failed write the list is kept and Close can be retried.
            _imagesPath = null;
        }

        /// <summary>
        /// Создание pdf документа из изображения. 
        /// </summary>
        /// <param name="pdfFilePath">Путь pdf документа.</param> 
        /// <param name="imagePath">Путь к изображению.</param>
        public void CreatePdfFromImage(string pdfFilePath, string imagePath)
        {
            Create(pdfFilePath);
            AddPage(imagePath);
            Close();
        }

        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                // The attributes are reset first because File.Delete fails on a read-only file.
                File.SetAttributes(fileName, FileAttributes.Normal); 
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Записывает pdf в заданный поток. 
        /// </summary>
        /// <param name="output">Поток вывода.</param>
        public void Write(Stream output)
        {
            if (_imagesPath == null || _imagesPath.Count == 0)
                throw new InvalidOperationException("Не добавлено ни одного изображения");

            // One timestamp feeds both the info dictionary and the XMP packet, so their creation
            // and modification dates are the same.
            var created = DateTimeOffset.Now;

            using (var writer = new PdfWriter(output, true))
            {
                writer.WriteHeader("1.4");

                // These ids are reserved before any page is written. Page objects reference
                // pagesId, and the catalog references the other ids.
                var catalogId = writer.AllocateId();
                var pagesId = writer.AllocateId();
                var outputIntentProfileId = writer.AllocateId();
                var outputIntentId = writer.AllocateId();
                var metadataId = writer.AllocateId();
                var infoId = writer.AllocateId();

                // /N 3 declares a three-component (RGB) ICC profile for the output intent.
                writer.WriteStreamObject(
                    outputIntentProfileId,
                    "/N 3",
                    SrgbIccProfile.CreateProfile(),
                    true);

                // The /GTS_PDFA1 output intent points at the embedded sRGB profile.
                writer.WriteObject(
                    outputIntentId,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "<< /Type /OutputIntent /S /GTS_PDFA1 /OutputConditionIdentifier ({0}) /Info ({0}) /RegistryName (http://www.color.org) /DestOutputProfile {1} 0 R >>",
                        "sRGB IEC61966-2.1",
                        outputIntentProfileId));

                var pageIds = new List<int>();
                foreach (var imagePath in _imagesPath)
                {
                    // The reader stays open while its pages are written because each part's
                    // WriteData reads from the reader's file stream.
                    using (var reader = PdfImageReader.Open(imagePath))
                    {
                        foreach (var page in reader.Pages)
                            pageIds.Add(WritePage(writer, page, pagesId));
                    }
                }

                // The page ids are joined as indirect references separated by spaces, for example
                // "8 0 R 12 0 R".
                var kids = new StringBuilder();
                foreach (var pageId in pageIds)
                {
                    if (kids.Length > 0)
                        kids.Append(' ');

                    kids.AppendFormat(CultureInfo.InvariantCulture, "{0} 0 R", pageId);
                }

                writer.WriteObject(
                    pagesId,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "<< /Type /Pages /Kids [{0}] /Count {1} >>",
                        kids,
                        pageIds.Count));

                var metadata = CreateXmp(created);
                // The XMP is encoded as UTF-8 without a BOM. The U+FEFF inside the packet header
                // is encoded as ordinary UTF-8 text.
                writer.WriteStreamObject(
                    metadataId,
                    "/Type /Metadata /Subtype /XML",
                    new UTF8Encoding(false).GetBytes(metadata),
                    false);

                writer.WriteObject(infoId, CreateInfoDictionary(created));
                writer.WriteObject(
                    catalogId,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "<< /Type /Catalog /Pages {0} 0 R /OutputIntents [{1} 0 R] /Metadata {2} 0 R >>",
                        pagesId,
                        outputIntentId,
                        metadataId));

                // A new random GUID supplies the file identifier bytes.
                writer.WriteXrefAndTrailer(catalogId, infoId, Guid.NewGuid().ToByteArray());
            }
        }

        /// <summary>
        /// Each part of a page becomes its own image XObject. The parts are stacked as full-width
        /// horizontal strips from top to bottom in list order, and offsetY counts the pixel rows
        /// already placed. For example, with page PixelHeight 1000, parts of 600 and 400 rows,
        /// height 720 and y 0, the first part is 432 high at partY 288 and the second is 288 high
        /// at partY 0.
        /// </summary>
        private int WritePage(PdfWriter writer, PdfPage page, int pagesId)
        {
            double pageWidth, pageHeight, x, y, width, height;
            GetLayout(page, out pageWidth, out pageHeight, out x, out y, out width, out height);

            var resources = new StringBuilder();
            var content = new StringBuilder();
            var offsetY = 0;

            for (var i = 0; i < page.Parts.Count; i++)
            {
                var image = page.Parts[i];
                var imageId = writer.AllocateId();
                var imageDictionary = string.Format(
                    CultureInfo.InvariantCulture,
                    "/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace {2} /BitsPerComponent {3}",
                    image.PixelWidth,
                    image.PixelHeight,
                    image.ColorSpace,
                    image.BitsPerComponent);

                if (image.Filter != null)
                    imageDictionary += " /Filter " + image.Filter;

                if (image.DecodeParms != null)
                    imageDictionary += " /DecodeParms << " + image.DecodeParms + " >>";

                if (image.Decode != null)
                    imageDictionary += " /Decode " + image.Decode;

                // The final argument is true only for parts without a /Filter.
                writer.WriteStreamObject(imageId, imageDictionary, image.WriteData, image.Filter == null);

                var partHeight = height * image.PixelHeight / page.PixelHeight;
                var partY = y + height - height * (offsetY + image.PixelHeight) / page.PixelHeight;
                resources.AppendFormat(CultureInfo.InvariantCulture, "/Im{0} {1} 0 R ", i, imageId);
                // The cm matrix scales the unit-square image to width × partHeight and moves it to
                // (x, partY). q/Q keep each transform from affecting the next part.
                content.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "q\n{0:0.####} 0 0 {1:0.####} {2:0.####} {3:0.####} cm\n/Im{4} Do\nQ\n",
                    width,
                    partHeight,
                    x,
                    partY,
                    i);

                offsetY += image.PixelHeight;
            }

            var contentId = writer.AllocateId();
            writer.WriteStreamObject(contentId, string.Empty, Encoding.ASCII.GetBytes(content.ToString()), true);

            var pageId = writer.AllocateId();
            writer.WriteObject(
                pageId,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent {0} 0 R /MediaBox [0 0 {1:0.####} {2:0.####}] /Resources << /XObject << {3}>> /ProcSet [/PDF /ImageB /ImageC /ImageI] >> /Contents {4} 0 R >>",
                    pagesId,
                    pageWidth,
                    pageHeight,
                    resources,
                    contentId));

            return pageId;
        }

        /// <summary>
        /// Points equal pixels × 72 / dpi, so 2480 px at 300 dpi gives 595.2 pt. In A4 mode the
        /// page turns landscape when the image is wider than it is tall, and the smaller scale
        /// factor fits both sides. For example, an 800 × 600 pt image gives ratio 595.276/600 ≈
        /// 0.992, a drawn size of about 793.7 × 595.3, x ≈ 24.1 and y = 0.
        /// </summary>
        private void GetLayout(PdfPage page, out double pageWidth, out double pageHeight, out double x, out double y, out double width, out double height)
        {
            var imageWidth = page.PixelWidth * 72.0 / page.DpiX;
            var imageHeight = page.PixelHeight * 72.0 / page.DpiY;
            if (UseImageResolution)
            {
                pageWidth = imageWidth;
                pageHeight = imageHeight;
                x = 0;
                y = 0;
                width = imageWidth;
                height = imageHeight;
            }
            else
            {
                pageWidth = A4_WIDTH;
                pageHeight = A4_HEIGHT;
                if (imageWidth > imageHeight)
                {
                    pageWidth = A4_HEIGHT;
                    pageHeight = A4_WIDTH;
                }

                var ratio = Math.Min(pageWidth / imageWidth, pageHeight / imageHeight);
                width = imageWidth * ratio;
                height = imageHeight * ratio;
                x = (pageWidth - width) / 2;
                y = (pageHeight - height) / 2;
            }
        }

        /// <summary>
        /// Empty or null Title, Creator and Producer are left out; CreationDate and ModDate are
        /// always written.
        /// </summary>
        private string CreateInfoDictionary(DateTimeOffset created)
        {
            var result = new StringBuilder("<< ");
            if (!string.IsNullOrEmpty(Title))
                result.Append("/Title ").Append(PdfWriter.ToTextString(Title)).Append(' ');
            if (!string.IsNullOrEmpty(Creator))
                result.Append("/Creator ").Append(PdfWriter.ToTextString(Creator)).Append(' ');
            if (!string.IsNullOrEmpty(Producer))
                result.Append("/Producer ").Append(PdfWriter.ToTextString(Producer)).Append(' ');

            var date = ToPdfDate(created);
            result.Append("/CreationDate ").Append(PdfWriter.ToTextString(date)).Append(' ');
            result.Append("/ModDate ").Append(PdfWriter.ToTextString(date)).Append(" >>");
            return result.ToString();
        }

        /// <summary>
        /// The packet declares PDF/A-1 conformance B. CreatorTool, Producer and dc:title appear
        /// only when the matching property is non-empty, which mirrors CreateInfoDictionary.
        /// </summary>
        private string CreateXmp(DateTimeOffset created)
        {
            var date = ToXmpDate(created);
            var result = new StringBuilder();
            result.Append("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n");
            result.Append("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\">\n");
            result.Append(" <rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">\n");
            result.Append("  <rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\">\n");
            result.Append("   <pdfaid:part>1</pdfaid:part>\n");
            result.Append("   <pdfaid:conformance>B</pdfaid:conformance>\n");
            result.Append("  </rdf:Description>\n");
            result.Append("  <rdf:Description rdf:about=\"\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">\n");
            result.AppendFormat("   <xmp:CreateDate>{0}</xmp:CreateDate>\n", date);
            result.AppendFormat("   <xmp:ModifyDate>{0}</xmp:ModifyDate>\n", date);
            if (!string.IsNullOrEmpty(Creator))
                result.AppendFormat("   <xmp:CreatorTool>{0}</xmp:CreatorTool>\n", Escape(Creator));
            result.Append("  </rdf:Description>\n");
            result.Append("  <rdf:Description rdf:about=\"\" xmlns:pdf=\"http://ns.adobe.com/pdf/1.3/\">\n");
            if (!string.IsNullOrEmpty(Producer))
                result.AppendFormat("   <pdf:Producer>{0}</pdf:Producer>\n", Escape(Producer));
            result.Append("  </rdf:Description>\n");
            if (!string.IsNullOrEmpty(Title))
            {
                result.Append("  <rdf:Description rdf:about=\"\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">\n");
                result.Append("   <dc:title><rdf:Alt>\n");
                result.AppendFormat("    <rdf:li xml:lang=\"x-default\">{0}</rdf:li>\n", Escape(Title));
                result.Append("   </rdf:Alt></dc:title>\n");
                result.Append("  </rdf:Description>\n");
            }

            result.Append(" </rdf:RDF>\n");
            result.Append("</x:xmpmeta>\n");
            result.Append("<?xpacket end=\"r\"?>");
            return result.ToString();
        }

        /// <summary>
        /// Offset parts are written as absolute values with the sign taken from the whole offset,
        /// so −05:30 becomes "-05'30'".
        /// </summary>
        private static string ToPdfDate(DateTimeOffset value)
        {
            var offset = value.Offset;
            return string.Format(
                CultureInfo.InvariantCulture,
                "D:{0:yyyyMMddHHmmss}{1}{2:00}'{3:00}'",
                value,
                offset < TimeSpan.Zero ? "-" : "+",
                Math.Abs(offset.Hours),
                Math.Abs(offset.Minutes));
        }

        private static string ToXmpDate(DateTimeOffset value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only &amp;, &lt; and &gt; are escaped, which is enough because the values are placed as
        /// element text.
        /// </summary>
        private static string Escape(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
