/*
 * Builds an XPS package with one fixed page per image. CreateXpsDocumentFromImages opens the
 * package and passes it to AddImagesToXpsDocument, which uses PreProcessImages to put XPS-friendly
 * copies of the images in a temp directory. WriteToFixedDocument then embeds each copy as a page
 * resource, writes raw FixedPage markup that paints it through an ImageBrush, and attaches a print
 * ticket. Pages are A4 at 96 units per inch, turned to landscape for wide images, or sized from
 * the image's own pixels and dpi. Afterwards a FixedDocInfo XML part is added to the same package,
 * and on any failure the output file is deleted and the exception rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Image = System.Drawing.Image;
using Welletec.Pilot.Common;
using System.Xml.Serialization;

namespace Welletec.Pilot.XpsRender.Tools
{
    class XpsExporter
    {
        /// <summary>
        /// Used both as the FixedDocContent name in the FixedDocInfo part and as the Canvas Name on
        /// every generated page, which ties that metadata to the pages.
        /// </summary>
        public const string EMBEDED_IMG_NAME = "converted_image";
        /// <summary>
        /// Metadata value stored next to EMBEDED_IMG_NAME in the FixedDocInfo part.
        /// </summary>
        public const string ALL_PAGES = "all_pages";
        #region Private Constants 

        // standard paper size 96 dpi
        private const double PAGE_WIDTH = 793.76;
        /// <summary>
        /// Portrait values; for landscape pages WriteToFixedDocument swaps the two constants.
        /// </summary>
        private const double PAGE_HEIGHT = 1122.56;

        /// <summary>
        /// At 0 percent every margin calculation in WriteToFixedDocument gives 0, so pages sized by
        /// image resolution get no border and the image starts at 0,0.
        /// </summary>
        private const double MARGIN_PERCENT = 0.0f;//0%

        #endregion

        #region Public Functions

        /// <summary>
        /// Create an XPS file from a collectionof images
        /// </summary>
        /// <param name="imagesPath">Images filenames</param>
        /// <param name="xpsPath">XPS Filename to create</param>
        /// <param name="useImageResolution">Size pages by the image resolution instead of A4</param>
        public void CreateXpsDocumentFromImages(IEnumerable<string> imagesPath, string xpsPath, bool useImageResolution = false)
        {
            // The package is opened outside the delete-on-failure block, so failing to create it
            // does not try to delete a file that may be someone else's or may not exist.
            Package package;

            try
            {
                package = Package.Open(xpsPath, FileMode.Create, FileAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                // Wraps the original error, with its message appended and the original kept as the
                // inner exception.
                throw new Exception("Не удалось создать выходной xps-файл (либо открыть для чтения существующий). " + ex.Message, ex);
            }
            try
            {
                // The package is used again after the XpsDocument block, to add the FixedDocInfo
                // part, so it is disposed only by this outer using.
                using (package)
                {
                    using (XpsDocument xpsDocument = new XpsDocument(package))
                        AddImagesToXpsDocument(imagesPath, xpsDocument, useImageResolution);

                    // One FixedDocContent entry describes the whole document: the image name
                    // applied to all pages.
                    FixedDocInfo fixedDocInfo = new FixedDocInfo();
                    fixedDocInfo.FixedDocContents = new List<FixedDocContent>();
                    fixedDocInfo.FixedDocContents.Add(new FixedDocContent() { Name = EMBEDED_IMG_NAME, Metadata = ALL_PAGES });

                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(FixedDocInfo));

                    // Adds the serialized FixedDocInfo to the same package as a part with its own
                    // content type, next to the XPS content written above.
                    using (Stream stream = XpsTools.GetStreamInPackage(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml", "application/x-welletec.fixeddocinfo+xml", true))
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            xmlSerializer.Serialize(writer, fixedDocInfo);
                            // Flushes before the writer and stream are disposed so the whole XML
                            // reaches the package part.
                            writer.Flush();
                        }
                    }
                }
            }
            catch (Exception)
            {
                //ошибка.
                try
                {
                    //удаление файла
                    File.Delete(xpsPath);
                }
                catch (Exception)
                {
                }

                // A bare throw keeps the original stack trace; the delete attempt swallows its own
                // errors so they cannot hide the first exception.
                throw;
            }
        }

        /// <summary>
        /// Add images to the XpsDocument given
        /// </summary>
        /// <param name="imagesPath">Images filenames</param>
        /// <param name="xpsDocument">The XPS document</param>
        public void AddImagesToXpsDocument(IEnumerable<string> imagesPath, XpsDocument xpsDocument, bool useImageResolution = false)
        {
            // A single sequence holds a single fixed document, and every image becomes one page of
            // it.
            IXpsFixedDocumentSequenceWriter docSequenceWriter = xpsDocument.AddFixedDocumentSequence();
            IXpsFixedDocumentWriter docWriter = docSequenceWriter.AddFixedDocument();

            // image pre-processing 
            string tempDirName = ImageHelper.CreateTempDir("__XpsExporter__");
            // The temp directory holds the converted copies and is deleted recursively in finally,
            // whether or not writing succeeded.
            try
            {
                // The full list is built before any page is written, so a conversion failure stops
                // the export before any page is added.
                IEnumerable<string> imagesFilenames = PreProcessImages(imagesPath, tempDirName);
                WriteToFixedDocument(imagesFilenames, docWriter, useImageResolution);
                // Page writers are committed inside WriteToFixedDocument; then the document, then
                // the sequence are committed before the XpsDocument is closed.
                docWriter.Commit();
                docSequenceWriter.Commit();
                xpsDocument.Close();
            }
            finally
            {
                Directory.Delete(tempDirName, true);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Write each image in one Page
        /// </summary>
        /// <param name="imagesFilenames">Images filenames</param>
        /// <param name="docWriter">The IXpsFixedDocumentWriter interface allows you to construct a XPS document</param>
        /// <param name="useImageResolution">Size pages by the image resolution instead of A4</param>
        private void WriteToFixedDocument(IEnumerable<string> imagesFilenames, IXpsFixedDocumentWriter docWriter, bool useImageResolution = false)
        {
            // Each file produces exactly one page, in the order PreProcessImages returned them.
            foreach (string imagefilename in imagesFilenames)
            {
                IXpsFixedPageWriter pageWriter = docWriter.AddFixedPage();
                // The image resource must be added to the page writer first, because the page
                // markup refers to its Uri.
                ImageInfo imageInfo = AddImageResourceOnPage(pageWriter, imagefilename);

                double pageWidth = PAGE_WIDTH;
                double pageHeight = PAGE_HEIGHT;
                double availableWidth = PAGE_WIDTH;
                double availableHeight = PAGE_HEIGHT;
                //fill and commit the page
                double marginSizeInPixel = 0;
                // Resolution sizing converts pixels to 96-per-inch units. For example, 1200x600 px
                // at 300x150 dpi gives 1200/300*96 = 384 by 600/150*96 = 384, so the page is
                // 384x384 with no margin.
                if (useImageResolution)
                {
                    availableWidth = imageInfo.Width / imageInfo.HorizontalResolution * 96.0f;
                    availableHeight = imageInfo.Height / imageInfo.VerticalResolution * 96.0f;
                    marginSizeInPixel = availableWidth * MARGIN_PERCENT / 100;
                    marginSizeInPixel = Math.Max(availableHeight * MARGIN_PERCENT / 100, marginSizeInPixel);

                    //post-margin
                    pageWidth = availableWidth + 2 * marginSizeInPixel;
                    pageHeight = availableHeight + 2 * marginSizeInPixel;
                }
                else if (imageInfo.Width > imageInfo.Height)
                {
                    // Only strictly wider images switch to landscape A4; square images stay
                    // portrait.
                    pageWidth = PAGE_HEIGHT;
                    pageHeight = PAGE_WIDTH;
                    availableWidth = PAGE_HEIGHT;
                    availableHeight = PAGE_WIDTH;
                }

                // Height divided by width, for example 0.5 for a 1000x500 image.
                double imageProportion = imageInfo.Height / (double)imageInfo.Width;

                double viewportWidth;
                double viewportHeight;
                double pointLeft = marginSizeInPixel;
                double pointTop = marginSizeInPixel;

                // If the page is relatively taller than the image, the image fills the available
                // width and its height is scaled; otherwise it fills the height. Example:
                // landscape A4 has a ratio of about 793.76/1122.56 ≈ 0.707, and a 1000x500 image
                // has a proportion of 0.5, so the viewport is 1122.56 wide and 561.28 tall, placed
                // at the top-left margin and not centered.
                if (pageHeight / pageWidth > imageProportion)
                {
                    viewportWidth = availableWidth;
                    viewportHeight = viewportWidth * imageProportion;
                }
                else
                {
                    viewportHeight = availableHeight;
                    viewportWidth = viewportHeight / imageProportion;
                }

                // The Viewbox is the image's full size in 96-per-inch units ({0},{1}), mapped onto
                // the Viewport rectangle at ({7},{8}) with size {5}x{6}. The Path covers the whole
                // page ({3}x{4}) and is filled with that brush. Doubled braces escape the
                // StaticResource markup for string.Format.
                string format =
                    "<FixedPage xmlns=\"{9}\" xmlns:x=\"{10}\" xml:lang=\"en-us\" Width=\"{3}\" Height=\"{4}\">\r\n" +
                    "  <FixedPage.Resources>\r\n" +
                    "    <ResourceDictionary>\r\n" +
                    "      <ImageBrush x:Key=\"b0\"" +
                    " ViewportUnits=\"Absolute\"" +
                    " TileMode=\"None\"" +
                    " ViewboxUnits=\"Absolute\"" +
                    " Viewbox=\"0,0,{0},{1}\"" +
                    " Viewport=\"{7},{8},{5},{6}\"" +
                    " ImageSource=\"{2}\"/>\r\n" +
                    "    </ResourceDictionary>\r\n" +
                    "  </FixedPage.Resources>\r\n" +
                    "  <Canvas Name=\"{11}\" RenderTransform=\"1, 0, 0, 1, 0, 0\">\r\n" +
                    "    <Path Fill=\"{{StaticResource b0}}\" RenderTransform=\"1, 0, 0, 1, 0, 0\" Data=\"F0 M 0, 0 L {3}, 0 {3}, {4} 0, {4}Z\"/>\r\n" +
                    "  </Canvas>\r\n" +
                    "</FixedPage>";

                // The en-US culture forces '.' as the decimal separator in the markup numbers,
                // whatever the current thread culture is.
                string pageSourceForm = string.Format(new CultureInfo("en-US"), format,
                imageInfo.Width * 96.0 / imageInfo.HorizontalResolution,  //0
                imageInfo.Height * 96.0 / imageInfo.VerticalResolution,   //1
                imageInfo.Uri,                                          //2, contain the name of image from "\Resources\"
                pageWidth,                                              //3
                pageHeight,                                             //4
                viewportWidth,                                          //5
                viewportHeight,                                         //6
                pointLeft,                                              //7
                pointTop,                                               //8
                "http://schemas.microsoft.com/xps/2005/06",             //9
                "http://schemas.microsoft.com/xps/2005/06/resourcedictionary-key",  //10
                XpsExporter.EMBEDED_IMG_NAME                            //11
                );
                // WriteRaw puts the markup into the page part exactly as built, with no validation
                // by the writer.
                pageWriter.XmlWriter.WriteRaw(pageSourceForm);

                // The print ticket repeats the page size, so the media size matches the FixedPage
                // Width and Height.
                pageWriter.PrintTicket = CreatePagePrintTicket(pageWidth, pageHeight);
                // After the commit this page is finished and the next iteration adds a new page
                // writer.
                pageWriter.Commit();
            }
        }

        /// <summary>
        /// Create print ticket for the IXpsFixedPageWriter
        /// </summary>
        /// <param name="width">page width</param>
        /// <param name="height">page height</param>
        /// <returns>Return the PrintTicket given</returns>
        protected static PrintTicket CreatePagePrintTicket(double width, double height)
        {
            // Orientation comes from the size alone: equal width and height count as portrait.
            return new PrintTicket
            {
                PageMediaSize = new PageMediaSize(width, height),
                PageOrientation = width <= height ? PageOrientation.Portrait : PageOrientation.Landscape
            };
        }

        /// <summary>
        /// Create an image resource for the IXpsFixedPageWriter
        /// </summary>
        /// <param name="pageWriter">IXpsFixedPageWriter</param>
        /// <param name="imageFilename">image to add</param>
        /// <returns>Information about image : Width, Height, Horizontal Resolution (dpi), Vertical resolution (dpi) 
        /// and the XpsImageType for XPS (Jpeg or Png)</returns>
        protected static ImageInfo AddImageResourceOnPage(IXpsFixedPageWriter pageWriter, string imageFilename)
        {
            // GetImageInfo supplies every field except Uri, which is known only after the resource
            // is committed below.
            ImageInfo imageInfo = ImageHelper.GetImageInfo(imageFilename);
            using (XpsImage image = pageWriter.AddImage(imageInfo.XpsImageType))
            {
                using (Stream stream = image.GetStream())
                using (FileStream srcStream = File.OpenRead(imageFilename))
                {
                    CopyStream(srcStream, stream);
                    // The image is committed after its bytes are copied, and its package Uri is
                    // then recorded for use as the ImageSource in the page markup.
                    image.Commit();
                    imageInfo.Uri = image.Uri.ToString();
                    return imageInfo;
                }
            }
        }

        /// <summary>
        /// Copy a stream to another
        /// </summary>
        /// <param name="srcStream">Source stream</param>
        /// <param name="dstSteam">Destination stream</param>
        private static void CopyStream(Stream srcStream, Stream dstSteam)
        {
            // Copies exactly srcStream.Length bytes in chunks of at most 1 MB. For example, a 2.5
            // MB source is copied as 1 MB, 1 MB, then 0.5 MB. The source must support Length.
            const int bufferSize = 0x100000;    // 1 Mbyte
            byte[] buffer = new byte[bufferSize];
            long bytesToRead = srcStream.Length;
            while (bytesToRead > 0)
            {
                long count = bytesToRead > bufferSize ? bufferSize : bytesToRead;
                srcStream.Read(buffer, 0, (int)count);
                dstSteam.Write(buffer, 0, (int)count);
                bytesToRead -= count;
            }
        }

        /// <summary>
        /// If necessary transforms source images for their conversion to XPS
        /// </summary>
        /// <param name="imagesPath">Source images filenames</param>
        /// <param name="tempDirName">Temp directory that contains transformed files</param>
        /// <returns>Return the sequence of image filenames</returns>
        private IEnumerable<string> PreProcessImages(IEnumerable<string> imagesPath, string tempDirName)
        {
            // The helper returns a sequence for each source path, so one input can add several
            // files or none; the order of the inputs is kept.
            List<string> filenames = new List<string>();
            foreach (string path in imagesPath)
            {
                filenames.AddRange(ImageHelper.ConvertImageToFormatGoodForXps(path, tempDirName));
            }
            return filenames;
        }

        #endregion
    }
}
