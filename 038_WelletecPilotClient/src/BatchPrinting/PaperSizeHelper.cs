/*
 * Maps the pages of an XPS package to named paper sizes for batch printing. The static constructor
 * fills one shared table of standard sizes from millimetre strings converted by
 * MillimetreConverter.ToDpi. GetPaperSizes opens the package and reads each fixed page's Width and
 * Height. It passes them to GetClosestPaperSize, which searches that table, and pairs the result
 * with the page's position in the fixed document's PageContent list. GetPageCount only counts
 * fixed page parts.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.Client.BatchPrinting
{
    using LocalizationResources = Welletec.Pilot.XpsRender.LocalizationResources;

    class PaperSizeHelper
    {
        /// <summary>
        /// Every method here uses this list, and GetFormateList hands out this same instance, so
        /// entries a caller adds or removes change what GetClosestPaperSize can match.
        /// </summary>
        internal static readonly IList<PaperSize> StandartSizes;

        static PaperSizeHelper()
        {
            // Order matters: GetClosestPaperSize keeps the earliest entry when two deviations are
            // equal, so the C, B and elongated A formats added first win over the plain A sizes
            // added last.
            StandartSizes = new List<PaperSize>();

            StandartSizes.Add(new PaperSize("C1", MillimetreConverter.ToDpi("648"), MillimetreConverter.ToDpi("917")));
            StandartSizes.Add(new PaperSize("C2", MillimetreConverter.ToDpi("458"), MillimetreConverter.ToDpi("648")));
            StandartSizes.Add(new PaperSize("C3", MillimetreConverter.ToDpi("324"), MillimetreConverter.ToDpi("458")));
            StandartSizes.Add(new PaperSize("C4", MillimetreConverter.ToDpi("229"), MillimetreConverter.ToDpi("324")));

            StandartSizes.Add(new PaperSize("B1", MillimetreConverter.ToDpi("707"), MillimetreConverter.ToDpi("1000")));
            StandartSizes.Add(new PaperSize("B2", MillimetreConverter.ToDpi("500"), MillimetreConverter.ToDpi("707")));
            StandartSizes.Add(new PaperSize("B3", MillimetreConverter.ToDpi("353"), MillimetreConverter.ToDpi("500")));
            StandartSizes.Add(new PaperSize("B4", MillimetreConverter.ToDpi("250"), MillimetreConverter.ToDpi("353")));

            // Each elongated format keeps the short side of one A size and lengthens the other,
            // e.g. A4x3 is 297 by 631.
            StandartSizes.Add(new PaperSize("A2x4", MillimetreConverter.ToDpi("594"), MillimetreConverter.ToDpi("1682")));
            StandartSizes.Add(new PaperSize("A2x3", MillimetreConverter.ToDpi("594"), MillimetreConverter.ToDpi("1261")));

            StandartSizes.Add(new PaperSize("A3x5", MillimetreConverter.ToDpi("420"), MillimetreConverter.ToDpi("1487")));
            StandartSizes.Add(new PaperSize("A3x4", MillimetreConverter.ToDpi("420"), MillimetreConverter.ToDpi("1189")));
            StandartSizes.Add(new PaperSize("A3x3", MillimetreConverter.ToDpi("420"), MillimetreConverter.ToDpi("892")));

            StandartSizes.Add(new PaperSize("A4x5", MillimetreConverter.ToDpi("297"), MillimetreConverter.ToDpi("1051")));
            StandartSizes.Add(new PaperSize("A4x4", MillimetreConverter.ToDpi("297"), MillimetreConverter.ToDpi("841")));
            StandartSizes.Add(new PaperSize("A4x3", MillimetreConverter.ToDpi("297"), MillimetreConverter.ToDpi("631")));


            StandartSizes.Add(new PaperSize("A0", MillimetreConverter.ToDpi("841"), MillimetreConverter.ToDpi("1189")));
            StandartSizes.Add(new PaperSize("A1", MillimetreConverter.ToDpi("594"), MillimetreConverter.ToDpi("841")));
            StandartSizes.Add(new PaperSize("A2", MillimetreConverter.ToDpi("420"), MillimetreConverter.ToDpi("594")));
            StandartSizes.Add(new PaperSize("A3", MillimetreConverter.ToDpi("297"), MillimetreConverter.ToDpi("420")));
            StandartSizes.Add(new PaperSize("A4", MillimetreConverter.ToDpi("210"), MillimetreConverter.ToDpi("297")));
            StandartSizes.Add(new PaperSize("A5", MillimetreConverter.ToDpi("148"), MillimetreConverter.ToDpi("210")));

        }

        public static IList<PaperSize> GetFormateList()
        {
            return StandartSizes;
        }

        /// <summary>
        /// Counts every part with the XPS fixed page content type, whichever fixed document refers
        /// to it.
        /// </summary>
        public static int GetPageCount(Stream docStream)
        {
            using (var package = Package.Open(docStream))
            {
                var pageCount = package.GetParts().Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                    .Count();

                return pageCount;
            }
        }

        public static IList<PaperSizeEx> GetPaperSizes(Stream docStream)
        {
            // Only the Stream.Null instance returns null; any other stream, even an empty one,
            // goes on to Package.Open.
            if (docStream == Stream.Null)
            {
                return null;
            }
            var result = new List<PaperSizeEx>();
            using (var package = Package.Open(docStream))
            {
                // Despite its name, this holds the fixed page parts themselves, walked below in
                // the order GetParts returns them.
                var pageCount = package.GetParts().Where(sourcePart => sourcePart.ContentType == "application/vnd.ms-package.xps-fixedpage+xml");

                List<XElement> pageContentElements;
                // Only the first fixed document part is read, and its PageContent elements supply
                // the numbering used below.
                using (var fixedDoc = package.GetParts()
                        .FirstOrDefault(p => p.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml")).GetStream())
                {
                    var doc = XElement.Load(fixedDoc);

                    pageContentElements = doc.Descendants(doc.GetDefaultNamespace() + "PageContent").ToList();
                }
                foreach (var page in pageCount)
                {
                    using (var pageStream = page.GetStream())
                    {
                        var pageElement = XElement.Load(pageStream);

                        var widthAttribute = pageElement.Attribute("Width");
                        // A fractional size is truncated toward zero, and a missing attribute
                        // gives 0, which is still passed to GetClosestPaperSize.
                        var width = widthAttribute != null
                            ? (int)double.Parse(widthAttribute.Value,
                                NumberFormatInfo.InvariantInfo)
                            : 0;

                        var heightAttribute = pageElement.Attribute("Height");
                        var height = heightAttribute != null
                            ? (int)double.Parse(heightAttribute.Value,
                                NumberFormatInfo.InvariantInfo)
                            : 0;

                        var paperSize = GetClosestPaperSize(width, height);


                        // The page number is the 1-based index of the first PageContent whose
                        // Source contains the part's file name; with no match, FindIndex returns
                        // -1, so the number is 0.
                        var pageNumber = pageContentElements.FindIndex(element => element.Attribute("Source").Value.Contains(page.Uri.ToString().Split('/').Last())) + 1;
                        result.Add(new PaperSizeEx(pageNumber, paperSize));
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Starts from a custom size labelled with the page's millimetre dimensions, then swaps in
        /// a standard size that matches exactly or fits within the accuracy window.
        /// </summary>
        public static PaperSize GetClosestPaperSize(int pageWidth, int pageHeight)
        {
            var resultSize = new PaperSize(string.Format(LocalizationResources.PageSizeStringFormat, MillimetreConverter.FromDpiToMm(pageWidth), MillimetreConverter.FromDpiToMm(pageHeight)), pageWidth, pageHeight);
            var nullDeviation = StandartSizes.FirstOrDefault(s => s.Width == pageWidth && s.Height == pageHeight);
            if (nullDeviation != null)
            {
                resultSize = nullDeviation;
            }

            // -1 means no standard size has fitted yet.
            var pageDeviation = -1.0;
            // For an 800 by 1100 page the window is (800 + 1100) / 2 / 100 = 9.5, so only
            // deviations from 0 up to but not including 9.5 count.
            var accuracy = (pageWidth + pageHeight) / 2.0 / 100.0; // Сотая доля размера страницы как точность сопоставления

            foreach (var standartSize in StandartSizes)
            {
                // Any negative result from PageFormatterHelper.GetDeltaFitted is skipped by the
                // test below.
                var deviation = PageFormatterHelper.GetDeltaFitted(new Size(pageWidth, pageHeight), new Size(standartSize.Width, standartSize.Height), 1);
                if (deviation >= 0 && deviation < accuracy)
                {
                    // Strict less-than keeps the earlier entry on a tie, and the exact match found
                    // above survives only if no entry passes these tests.
                    if ((deviation < pageDeviation) || pageDeviation < 0)
                    {
                        pageDeviation = deviation;
                        resultSize = standartSize;
                    }
                }
            }

            return resultSize;
        }
    }
}
