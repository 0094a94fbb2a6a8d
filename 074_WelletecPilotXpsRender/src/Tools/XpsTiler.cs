/*
 * Splits every page of an XPS package into a grid of tile-sized fixed pages, each showing one
 * scaled, centred window of the original page with cross marks near its corners. GetTilesXps
 * drives the work: for each source page it asks GetScaleWithOverlaping for the scale, grid size
 * and centring offset, then calls ProcessPage once per tile. ProcessPage rewrites the page XML,
 * stores it as a new part and copies the page's relationships part. Tile part names collect in a
 * shared list, which CreateFixedDocumentFdoc writes as the document's page sequence once every
 * tile exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Converters;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Stateless; every member is static, and all per-call data travels through parameters.
    /// </summary>
    public class XpsTiler
    {
        //Первый этап - определение количества тайлов в страинице
        //Второй этап - генерация тайлов

        public static Stream GetTilesXps(Stream sourceStream, Size tileSize, double settingsScale = 100, double overLap = 0)
        {
            // A zero or negative tile size means no tiling, and the caller's stream is returned as
            // it came in.
            if (tileSize.Width <= 0 || tileSize.Height <=0)
                return sourceStream;
            // The result package is built on this in-memory stream, while the source package is
            // read from the caller's stream; the memory stream is what gets returned.
            var sourceMemoryStream = IoUtils.CreateMemoryStream(sourceStream);
            using (var sourcePackage = Package.Open(sourceStream, FileMode.Open, FileAccess.Read))
            using (var resultPackage = Package.Open(sourceMemoryStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                List<PackagePart> sourcePages = sourcePackage.GetPages();
                List<string> fixedPagesUri = new List<string>();

                for (int i = 0; i < sourcePages.Count; i++)
                {
                    PackagePart sourcePagePart = sourcePages[i];
                    // The page size is looked up by page index in the stream that backs the result
                    // package.
                    Size sourcePageSize = XpsWriter.GetPageSize(sourceMemoryStream, i);
                    Point offset = new Point(0, 0);
                    int tileNumber = 0;
                    var offsetX = 0d;
                    var offsetY = 0d;
                    int horizontalTilesCount = 0; 
                    int verticalTilesCount = 0;
                    // The grid and centring offsets are recomputed for each page, so pages of
                    // different sizes get different grids; the tile counters start at zero because
                    // the method adds to them.
                    double scale = GetScaleWithOverlaping(overLap, tileSize, sourcePageSize, settingsScale, out offsetX, out offsetY, ref horizontalTilesCount, ref verticalTilesCount);
                    
                    // The page stream is opened once and shared by all tiles of this page, and
                    // ProcessPage rewinds it before each read.
                    using (Stream sourcePageStream = sourcePagePart.GetStream())
                        while (tileNumber < horizontalTilesCount * verticalTilesCount)
                        {
                            ProcessPage(tileSize, sourcePageStream, offset, sourcePagePart, tileNumber, resultPackage, fixedPagesUri, sourcePackage, scale, offsetX, offsetY, overLap);
                            // Tiles advance by tile size minus overlap in row-major order, with
                            // the same step and 0.5 tolerance as GetScaleWithOverlaping, so a row
                            // wraps after exactly horizontalTilesCount tiles. Example: page width
                            // 800, scale 1, tile 300, overlap 20: X goes 0, 280, 560, then 840
                            // leaves less than 0.5, so X resets and Y steps by tile height minus
                            // 20.
                            offset.X += tileSize.Width - overLap;
                            if (sourcePageSize.Width * scale - offset.X < 0.5)
                            {
                                offset.X = 0;
                                offset.Y += tileSize.Height - overLap;
                            }
                            tileNumber++;
                        }
                }
                // This runs after all pages are tiled because it needs the full list of tile part
                // names.
                CreateFixedDocumentFdoc(fixedPagesUri, sourcePackage, resultPackage);
            }
            // The stream is rewound so the caller reads the result from its start.
            sourceMemoryStream.Position = 0;
            sourceStream = sourceMemoryStream;
            return sourceStream;
        }


        /// <summary>
        /// Tile counts come from stepping by tile size minus overlap until the scaled page is
        /// covered to within 0.5 units, so the loops end only when a tile is larger than the
        /// overlap. pageWidth removes the overlaps that neighbouring tiles share, and the offset
        /// splits the leftover grid area evenly on both sides. Example: width 800, scale 1, tile
        /// 300, overlap 20 gives 3 columns, pageWidth 760, grid width 900 and offsetX 70.
        /// </summary>
        private static double GetScaleWithOverlaping(double overlap, Size tileSize, Size pageSize,double settingsScale,out double offsetX,out double offsetY, ref int horizontalTilesCount, ref int verticalTilesCount)
        {
            Point count = new Point(0, 0);
            // settingsScale is a percentage, so 100 keeps the page size and 50 halves it.
            var scale = settingsScale / 100;
            var pageWidth = 0d;
            var pageHeight = 0d;
            while (pageSize.Width * scale - count.X > 0.5)
            {
                count.X +=  tileSize.Width - overlap;
                horizontalTilesCount++;
            }
            pageWidth = pageSize.Width * scale - overlap * (horizontalTilesCount - 1);
            while (pageSize.Height * scale - count.Y > 0.5)
            {
                count.Y += tileSize.Height - overlap;
                verticalTilesCount++; 
            }
            pageHeight = pageSize.Height * scale - overlap * (verticalTilesCount - 1);
            var wholeWidth = horizontalTilesCount * tileSize.Width;
            var wholeHeight = verticalTilesCount * tileSize.Height;
            offsetX = (wholeWidth - pageWidth) / 2;
            offsetY = (wholeHeight - pageHeight) / 2;
            return scale;
        }

        /// <summary>
        /// Each tile's content is wrapped in a canvas that scales it and shifts the tile's window
        /// to the origin. That canvas sits inside a second canvas that adds the centring offset,
        /// and the page itself is resized to the tile.
        /// </summary>
        private static void ProcessPage(Size tileSize, Stream pageStream, Point canvasOffset, PackagePart sourcePagePart,
                                        int tileNumber, Package resultPackage, List<string> fixedPagesUri, Package sourcePackage, double scale, double offsetX, double offsetY, double overLap)
        {
            // The stream is rewound because it is parsed once per tile.
            pageStream.Position = 0;
            var fixedPage = XElement.Load(pageStream);
            var defaultNamespace = fixedPage.GetDefaultNamespace();
            //Добавляем namespace ко всем элементам страницы
            foreach (var element in fixedPage.DescendantsAndSelf())
            {
                element.Name = defaultNamespace + element.Name.LocalName;
            }
            fixedPage.SetAttributeValue("Width", tileSize.Width);
            fixedPage.SetAttributeValue("Height", tileSize.Height);

            var scaleCanvas = new XElement(defaultNamespace + "Canvas",
                                         new XAttribute("RenderTransform", GetRenderTransform(-canvasOffset.X, -canvasOffset.Y, scale))); //Смещенный масштабированный канвас

            var offsetCanvas = new XElement(defaultNamespace + "Canvas",
                                     new XAttribute("RenderTransform", GetRenderTransform(offsetX, offsetY, 1)));


            // Resources are lifted out before the content is wrapped and put back as the first
            // child afterwards. This keeps them a direct child of FixedPage, ahead of the
            // canvases, instead of ending up inside them.
            var fixedPageResources = fixedPage.Element(defaultNamespace + "FixedPage.Resources");
            fixedPageResources?.Remove();
            scaleCanvas.Add(fixedPage.Elements());
            fixedPage.ReplaceNodes(scaleCanvas);
            offsetCanvas.Add(scaleCanvas);
            fixedPage.ReplaceNodes(offsetCanvas);

            if (fixedPageResources != null)
                fixedPage.AddFirst(fixedPageResources);

            // Marks are added after the wrapping, so they use tile coordinates and ignore the
            // scale and offset. Passing half the overlap places each cross in the middle of the
            // band that neighbouring tiles share.
            AddMarks(tileSize, overLap/2, defaultNamespace, fixedPage);
            // Tile names append the tile number and extension to the whole source name; for
            // example, /Documents/1/Pages/1.fpage with tile 2 becomes
            // /Documents/1/Pages/1.fpage2.fpage. Numbers restart on each page, but the source name
            // keeps them distinct.
            var pageFileName = sourcePagePart.Uri.OriginalString + tileNumber + ".fpage";
            var pageOfsetUri = new Uri(pageFileName, UriKind.Relative);
            var sourceName = GetFileName(sourcePagePart.Uri.OriginalString);

            // An existing part with the same name is reused and truncated by FileMode.Create.
            using (var result = GetOrCreate(resultPackage, pageOfsetUri, sourcePagePart.ContentType).GetStream(FileMode.Create))
            {
                fixedPage.Save(result);
            }
            fixedPagesUri.Add(pageFileName);
            // The tile gets its own copy of the page's relationships, so references in the page
            // content still resolve from the tile part.
            WritePageRelation(tileNumber, resultPackage, sourcePackage, sourceName);

        }

        private static void AddMarks(Size tileSize, double overLap, XNamespace defaultNamespace, XElement fixedPage)
        {
            // markSize is the length of each arm, converted from 4 mm, and each line runs markSize
            // on either side of the centre.
            var markSize = MillimetreConverter.ToDpi(4); //Укладываем метку в мм

            AddCrossMark(markSize, defaultNamespace, fixedPage, new Point(overLap,overLap));
            AddCrossMark(markSize, defaultNamespace, fixedPage, new Point(tileSize.Width - overLap, overLap));
            AddCrossMark(markSize, defaultNamespace, fixedPage, new Point(overLap, tileSize.Height - overLap));
            AddCrossMark(markSize, defaultNamespace, fixedPage, new Point(tileSize.Width - overLap, tileSize.Height - overLap));
        }

        /// <summary>
        /// A cross is drawn as two separate black paths of width 1. Invariant culture writes
        /// decimals with a point, as path data requires.
        /// </summary>
        private static void AddCrossMark(double markSize, XNamespace defaultNamespace, XElement fixedPage, Point crossCenter)
        {
            var horizLine = new XElement(defaultNamespace + "Path",
                                         new XAttribute("Data",
                                                        string.Format(CultureInfo.InvariantCulture, "F1 M {0},{1} L {2},{3}",
                                                                      crossCenter.X - markSize, crossCenter.Y, crossCenter.X + markSize,
                                                                      crossCenter.Y)),
                                         new XAttribute("Stroke", "#ff000000"),
                                         new XAttribute("StrokeThickness", "1"));
            var vertLine = new XElement(defaultNamespace + "Path",
                              new XAttribute("Data",
                                             string.Format(CultureInfo.InvariantCulture, "F1 M {0},{1} L {2},{3}",
                                                           crossCenter.X, crossCenter.Y - markSize, crossCenter.X, crossCenter.Y + markSize)),
                              new XAttribute("Stroke", "#ff000000"),
                              new XAttribute("StrokeThickness", "1"));
            fixedPage.Add(horizLine);
            fixedPage.Add(vertLine);
        }

        private static void WritePageRelation(int tileNumber, Package resultPackage, Package sourcePackage, string fixedPageName)
        {
            // This finds the first relationships part whose file name begins with the page file
            // name, such as 1.fpage.rels for 1.fpage. With no match, the tile gets no
            // relationships.
            var pageRelation = sourcePackage.GetParts().FirstOrDefault(part => part.ContentType.Equals("application/vnd.openxmlformats-package.relationships+xml")
                                                                               && GetFileName(part.Uri.OriginalString).StartsWith(fixedPageName));
            if (pageRelation == null)
                return;

            // The tile's file name is substituted into the relationships URI, so for tile 0
            // …/_rels/1.fpage.rels becomes …/_rels/1.fpage0.fpage.rels, matching the name
            // ProcessPage gave the tile.
            var pageRelationUri = new Uri(pageRelation.Uri.OriginalString.Replace(fixedPageName, fixedPageName + tileNumber + ".fpage"), UriKind.Relative);
            var pagerelation = resultPackage.CreatePart(pageRelationUri, "application/vnd.openxmlformats-package.relationships+xml", CompressionOption.Normal);
            using (Stream source = pageRelation.GetStream())
            {
                if (pagerelation == null)
                    return;

                Stream destination = pagerelation.GetStream();
                source.CopyTo(destination);
            }
        }

        /// <summary>
        /// Returns the text after the last slash, or the whole string when there is no slash,
        /// because LastIndexOf gives -1 and the start becomes 0.
        /// </summary>
        private static string GetFileName(string uri)
        {
            var lastIndexOfSlash = uri.LastIndexOf("/", StringComparison.Ordinal) + 1;
            return uri.Substring(lastIndexOfSlash, uri.Length - lastIndexOfSlash);
        }

        /// <summary>
        /// A repeated name returns the existing part instead of calling CreatePart a second time
        /// for the same URI.
        /// </summary>
        private static PackagePart GetOrCreate(Package package, Uri uri, string contentType)
        {
            if (!package.PartExists(uri))
                return package.CreatePart(uri, contentType);
            return package.GetPart(uri);

        }

        /// <summary>
        /// Builds an XPS matrix string "M11, M12, M21, M22, OffsetX, OffsetY" with uniform scale
        /// and no rotation; for example, scale 0.5 and offset (-280, 0) give "0.5, 0, 0, 0.5, -280,
        /// 0". Invariant culture keeps the decimal point.
        /// </summary>
        private static string GetRenderTransform(double offsetX, double offsetY, double scale)
        {
            return string.Format(CultureInfo.InvariantCulture, "{2}, 0, 0, {2}, {0}, {1}", offsetX, offsetY, scale);
        }

        private static void CreateFixedDocumentFdoc(List<string> pageContents, Package sourcePackage, Package destPackage)
        {
            // The source fixed document's URI is reused. If the result package already has a part
            // there, it is rewritten in place, and the content type given is used only when the
            // part has to be created.
            var fdocUri = sourcePackage.GetParts()
                .FirstOrDefault(part => part.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml"))?.Uri;



            using (var sd = GetOrCreate(
                destPackage,
                fdocUri,
                "application/vnd.openxmlformats-package.relationships+xml").GetStream(
                FileMode.Create))
            using (var xmlWriter =
                XmlWriter.Create(
                    sd,
                    new XmlWriterSettings
                    {
                        ConformanceLevel = ConformanceLevel.Auto,
                        OmitXmlDeclaration = false,
                        Indent = true,
                    }))
            {

                xmlWriter.WriteStartDocument();
                // MergerHelper.WritePageContent is called once per tile in the order the tiles
                // were produced: pages in source order, and tiles row by row within each page.
                xmlWriter.WriteStartElement(
                               "FixedDocument",
                               "http://schemas.microsoft.com/xps/2005/06");

                foreach (var uri in pageContents)
                {
                    MergerHelper.WritePageContent(xmlWriter, uri);
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();

                xmlWriter.Flush();
            }

        }


    }
}
