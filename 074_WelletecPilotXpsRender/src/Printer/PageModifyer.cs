/*
 * Turns the pages of a fixed-page list into (page, print ticket) pairs ready to print or preview,
 * giving each page its own scale, rotation, offset and print ticket. The private iterator walks
 * the page print order and, for each page, clones the main ticket. When the user asked for
 * automatic paper source and a queue is present, it picks a media size, derives the printable area
 * from the queue's capabilities and lets a PrintDocFormatter compute scale, rotation and
 * upper-left point. GetPage then applies those to the page. Printing gets the lazy sequence;
 * preview gets a materialized list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.Printer.PrinterManager;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PageModifyer
    {
        private readonly PrintQueue _printQueue;

        public PageModifyer(PrintQueue printQueue)
        {
            _printQueue = printQueue;
        }

        /// <summary>
        /// Returns a lazy iterator, so no page is formatted until the caller enumerates it, and a
        /// printing failure surfaces during that enumeration.
        /// </summary>
        public IEnumerable<KeyValuePair<FixedPage, PrintTicket>> GetModifyCollection(IFixedPageList fixedPageList, PrinterUserSettings printerUserSettings)
        {
            return GetTicketListWithXpsModify(printerUserSettings, fixedPageList, _printQueue);
        }

        /// <summary>
        /// ToList forces every page to be formatted now; in preview mode a missing printable area
        /// ends the list early instead of throwing.
        /// </summary>
        public List<KeyValuePair<FixedPage, PrintTicket>> GetPreviewModifyCollection(PrinterUserSettings printerUserSettings, IFixedPageList fixedPageList)
        {
            return GetTicketListWithXpsModify(printerUserSettings, fixedPageList, _printQueue, true).ToList();
        }

        private IEnumerable<KeyValuePair<FixedPage, PrintTicket>> GetTicketListWithXpsModify(PrinterUserSettings printerUserSettings, IFixedPageList fixedPageList, PrintQueue printQueue, bool isPreview = false)
        {
            // Page numbers in the print order are 1-based; each is turned into a 0-based index
            // below.
            bool? needAutoSelectPaperSource = printerUserSettings.NeedAutoSelectPaperSource;
            var pagesPrintOrder = printerUserSettings.PagesPrintOrder;
            var printTicketMain = ZeroPrintTicketFix.GetPrintTicket(printerUserSettings.XmlPrintTicket);
            if (pagesPrintOrder == null)
                pagesPrintOrder = PagesPrintOrder.IntArray(1, fixedPageList.PageCount);


            // AutoSelect is set on the shared ticket only when the setting is true, a queue exists
            // and the queue lists AutoSelect among its input bins.
            if (needAutoSelectPaperSource.HasValue && printQueue != null && needAutoSelectPaperSource.Value && printQueue.GetPrintCapabilities().InputBinCapability.Contains(InputBin.AutoSelect))
            {
                printTicketMain.InputBin = InputBin.AutoSelect;
            }
            foreach (var number in pagesPrintOrder)
            {
                // An empty page list yields nothing, whatever the print order holds.
                if (fixedPageList.PageCount != 0)
                {
                    var pageIdx = number - 1;
                    var paperFittedPageList = fixedPageList as IPaperFittedPageList;
                    // For a paper-fitted list the page is not fetched yet, because its rendering
                    // depends on the scale the formatter computes further down.
                    var fixedPage = paperFittedPageList == null ? fixedPageList.GetPage(pageIdx) : null;
                    // Each page works on a clone, so a media size chosen for one page does not
                    // leak into the main ticket or into later pages.
                    IPrintTicket iprintTicket = new DPrintTicket(printTicketMain.Clone());
                    var printDocFormatter = new PrintDocFormatter(printerUserSettings, isPreview);
                    var printQueueDirectory = new DPrintQueue(printQueue);
                    // A paper-fitted list reports its size without rendering; a plain page uses
                    // its laid-out ActualWidth and ActualHeight.
                    var size = fixedPage == null ? paperFittedPageList.GetPageSize(pageIdx) : new Size(fixedPage.ActualWidth, fixedPage.ActualHeight);
                    IPrintArea printArea = null;
                    if (printQueue != null)
                    {
                        if (printerUserSettings.NeedAutoSelectPaperSource == true)
                        {
                            var paper = new PageFormatterHelper().SelectPageMediaSize(printQueueDirectory, size);
                            iprintTicket.PageMediaSize = paper;
                            var printArea1 = printQueue.GetPrintCapabilities(iprintTicket.PrintTicket).PageImageableArea;
                            // Without an imageable area or a paper width and height, no printable
                            // rectangle can be built: preview stops yielding any further pages,
                            // while printing fails and names the 1-based page number.
                            if (printArea1 is null || !paper.Width.HasValue || !paper.Height.HasValue)
                            {
                                if (isPreview)
                                {
                                    yield break;
                                }
                                throw new PrintingException(string.Format(Resources.PrintAreaNotFound, number));
                            }
                                
                            var pointPageArea = new Point(printArea1.OriginWidth, printArea1.OriginHeight);
                            // The printable size assumes equal margins on both sides, e.g. paper
                            // 816 wide with origin 24 gives a printable width of 816 - 48 = 768.
                            printArea = new PrintArea(new Size(paper.Width.Value - 2 * pointPageArea.X, paper.Height.Value - 2 * pointPageArea.Y), pointPageArea);
                            iprintTicket.SetPrintTicket(new PrintQueueHelper().ReplacePaperSize(iprintTicket, paper));
                        }
                        else
                        {
                            // Without auto paper selection, the area comes from the queue's
                            // imageable area for this page's ticket; with no queue, printArea
                            // stays null.
                            printArea = new PrintArea(printQueue.GetPrintCapabilities(iprintTicket.PrintTicket).PageImageableArea);
                        }
                    }
                    printDocFormatter.Apply(size, iprintTicket.PageMediaSize, printArea);
                    if (fixedPage == null)
                    {
                        // Only now is the paper-fitted page rendered, at the scale just computed
                        // by Apply.
                        fixedPage = paperFittedPageList.GetPage(pageIdx, printDocFormatter.Scale);
                    }
                    var page = GetPage(printDocFormatter, fixedPage);

                    yield return new KeyValuePair<FixedPage, PrintTicket>(page, iprintTicket.PrintTicket);
                }
            }
        }

        /// <summary>
        /// Applies the formatter's rotation as a render transform and its scale as a layout
        /// transform. It then lays the page out at the scaled size, e.g. Width 800 at scale 0.5
        /// arranges to 400, placed at the formatter's upper-left point, which is also stored as the
        /// FixedPage Left and Top.
        /// </summary>
        private FixedPage GetPage(PrintDocFormatter formatter, FixedPage fixedPage)
        {
            if (formatter.RotateTransform != null)
            {
                fixedPage.RenderTransform = formatter.RotateTransform;
            }
            fixedPage.LayoutTransform = new ScaleTransform(formatter.Scale, formatter.Scale) { CenterX = fixedPage.ActualWidth / 2, CenterY = fixedPage.ActualHeight / 2 };
            fixedPage.UpdateLayout();
            var arrange = new Size(fixedPage.Width * formatter.Scale, fixedPage.Height * formatter.Scale);
            fixedPage.Measure(arrange);
            fixedPage.Arrange(new Rect(formatter.UpperLeftPoint, arrange));
            fixedPage.UpdateLayout();
            FixedPage.SetLeft(fixedPage, formatter.UpperLeftPoint.X);
            FixedPage.SetTop(fixedPage, formatter.UpperLeftPoint.Y);
            return fixedPage;
        }
    }
}
