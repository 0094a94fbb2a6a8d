/*
 * Rotates one page of an XPS document by a quarter turn and writes it back into the document's
 * original stream. RotateAndSave reads from an in-memory copy of that stream, walks the
 * fixed-document parts in the order GetParts returns them to map a zero-based page index to a page
 * part, and then calls RotateFixedPage, which writes into a package opened on the original stream.
 * The page XML gets its Width and Height swapped, and its content is wrapped in a Canvas whose
 * RenderTransform comes from GetRotationMatrix. The CenterX, CenterY and Rotations tables are
 * indexed together by a quarter-turn index from 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender.Properties;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class XpsRotator
    {
        /// <summary>
        /// Index 1 turns about (h/2, h/2). For w=800 and h=600 this maps a point to (600-y, x), so
        /// the content fills the swapped 600×800 page. Index 3 turns about (w/2, w/2), giving (y,
        /// 800-x).
        /// </summary>
        public static readonly Func<double, double, double>[] CenterX =
        {
            (w, h) => 0,
            (w, h) => h / 2.0,
            (w, h) => w / 2.0,
            (w, h) => w / 2.0
        };

        public static readonly Func<double, double, double>[] CenterY =
        {
            (w, h) => 0,
            (w, h) => h / 2.0,
            (w, h) => h / 2.0,
            (w, h) => w / 2.0
        };

        public static readonly double[] Rotations =
        {
            0.0, 90.0, 180.0, 270.0
        };

        /// <summary>
        /// Повернуть указанную страницу файла и сохранить этот файл
        /// </summary>
        public static void RotateAndSave(DocumentContext context, Int32 pageNumberToRotate,  bool isClockwise)
        {
            // Writes go to the original stream, while the reads further down use a memory copy of
            // it, so parts can be overwritten while the source is still being read.
            var resultStream = context.ModifyStream(DocumentUsageArea.Original);

            // нам нужно найти все page части в докуменет и повернуть ту, которая соответсвует нужному номеру страницы                           
            using (var zipPackage = Package.Open(IoUtils.CreateMemoryStream(resultStream)))
            {
                var pagesList = zipPackage.GetParts().Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml").ToList();
                if (pageNumberToRotate > pagesList.Count())
                    throw new Exception(string.Format(Resources.PageIsNotFound, pageNumberToRotate + 1));

                using (Package resultPackage = Package.Open(resultStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    var sourceParts = zipPackage.GetParts().Where(parts => parts.ContentType == "application/vnd.ms-package.xps-fixeddocument+xml").ToList();

                    for (int i = 0; i < sourceParts.Count; i++)
                    {
                        var sourcePart = sourceParts[i];
                        if (sourcePart == null)
                            continue;

                        using (var stream = sourcePart.GetStream())
                        {
                            var xmlDoc = XDocument.Load(stream).Root;
                            var ns = xmlDoc.GetDefaultNamespace();
                            var pages = xmlDoc.Descendants(ns + "PageContent").ToList();
                            // The index is made relative to the next document. With documents of 3
                            // and 5 pages and index 4, the first gives 4-3=1, and pages[1] of the
                            // second is chosen.
                            if (pageNumberToRotate >= pages.Count)
                            {
                                pageNumberToRotate -= pages.Count;
                                continue;
                            }

                            var pageToRotateXml = pages.ElementAtOrDefault(pageNumberToRotate);
                            if (pageToRotateXml == null)
                                throw new Exception(string.Format(Resources.PageIsNotFound, pageNumberToRotate + 1));

                            var pageToRotateName = pageToRotateXml.Attribute("Source").Value;
                            // The source is resolved against this fixed document's URI, since two
                            // documents may both hold a page named "Pages/1.fpage".
                            var pageToRotateUri = PackUriHelper.ResolvePartUri(sourcePart.Uri, new Uri(pageToRotateName, UriKind.Relative));
                            var pageToRotatePart = pagesList.FirstOrDefault(p => PackUriHelper.ComparePartUri(p.Uri, pageToRotateUri) == 0);

                            if (pageToRotatePart == null)
                                throw new Exception(string.Format(Resources.PageIsNotFound, pageNumberToRotate + 1));

                            // Clockwise uses index 1, which is +90°; in the y-down page
                            // coordinates a positive angle turns clockwise. Otherwise index 3,
                            // which is 270°.
                            RotateFixedPage(pageToRotatePart, resultPackage, ((isClockwise) ? 1 : 3), pageToRotatePart.Uri);
                            break;
                        }
                    }
                }
            }

            resultStream.Position = 0;
            resultStream.Register();
        }

        /// <summary>
        /// Повернуть и сохранить страницу документа в памяти.
        /// </summary>
        /// <param name="sourcePagePart">Part страницы до поворота.</param>
        /// <param name="resultPackage">Результирующий пакет, который содержит все данные страницы.</param>
        /// <param name="angle">Угол поворота страницы.</param>
        /// <param name="newUri">Uri для новой страницы.</param> 
        public static void RotateFixedPage(PackagePart sourcePagePart, Package resultPackage, int angle, Uri newUri)
        {
            // читаем FixedPage часть документа
            MemoryStream stream;
            // The page is copied into memory so the part stream can be closed before the XML is
            // parsed.
            using (var pageStream = sourcePagePart.GetStream())
                stream = IoUtils.CreateMemoryStream(pageStream);
            using (stream)
            {
                var fixedPageXml = XElement.Load(stream);
                var ns = fixedPageXml.GetDefaultNamespace();

                var oldWidth = fixedPageXml.Attribute("Width");
                // A missing dimension counts as 0, and that 0 feeds into the rotation center.
                var width = (oldWidth != null) ? Double.Parse(oldWidth.Value, CultureInfo.InvariantCulture) : 0;
                var oldHeight = fixedPageXml.Attribute("Height");
                var height = (oldHeight != null) ? Double.Parse(oldHeight.Value, CultureInfo.InvariantCulture) : 0;

                // меняем местами высоту и ширину страницы
                if (angle == 1 || angle == 3)
                {
                    if (oldWidth != null)
                        oldWidth.Value = height.ToString(CultureInfo.InvariantCulture);
                    if (oldHeight != null)
                        oldHeight.Value = width.ToString(CultureInfo.InvariantCulture);
                }

                // The matrix uses the dimensions as they were before the swap.
                var canvasWrapper = new XElement(ns + "Canvas", new XAttribute("RenderTransform", GetRotationMatrix(width, height, angle)));

                // FixedPage.Resources is taken out before the content is wrapped and put back as
                // the first child, so it stays directly under FixedPage and not inside the Canvas.
                var oldResources = fixedPageXml.Element(ns + "FixedPage.Resources");
                if (oldResources != null)
                    oldResources.Remove();

                // LINQ to XML clones elements that already have a parent, and ReplaceNodes then
                // removes the originals, along with any text or comment nodes.
                canvasWrapper.Add(fixedPageXml.Elements());
                fixedPageXml.ReplaceNodes(canvasWrapper);
                if (oldResources != null)
                    fixedPageXml.AddFirst(oldResources);

                // FileMode.Create truncates the part's stream, so the page is fully replaced.
                using (var stream2 = resultPackage.GetPart(newUri).GetStream(FileMode.Create))
                    fixedPageXml.Save(stream2);
            }
        }

        private static string GetRotationMatrix(double pageWidth, double pageHeight, int angleIndex)
        {
            var centerX = CenterX[angleIndex].Invoke(pageWidth, pageHeight);
            var centerY = CenterY[angleIndex].Invoke(pageWidth, pageHeight);

            var matrix = new Matrix();
            matrix.RotateAt(Rotations[angleIndex], centerX, centerY);
            // Trigonometry leaves values such as 6e-17 in place of 0, so the rotation terms are
            // rounded to exact 0 or ±1.
            matrix.M11 = Math.Round(matrix.M11);
            matrix.M12 = Math.Round(matrix.M12);
            matrix.M21 = Math.Round(matrix.M21);
            matrix.M22 = Math.Round(matrix.M22);
            // Only offsets within 0.1 of zero are rounded, so real offsets such as 600 keep their
            // fractional part.
            if (Math.Abs(matrix.OffsetY) < 0.1)
                matrix.OffsetY = Math.Round(matrix.OffsetY);
            if (Math.Abs(matrix.OffsetX) < 0.1)
                matrix.OffsetX = Math.Round(matrix.OffsetX);

            // The values follow the RenderTransform order M11, M12, M21, M22, OffsetX, OffsetY.
            // Index 1 on an 800×600 page gives "0, 1, -1, 0, 600, 0".
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}",
                matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY);
        }
    }
}
