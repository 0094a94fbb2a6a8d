/*
 * Captures a print job's options when the object is built: the queue's name, its server's name and
 * its user print ticket, with an XML stream of that ticket, are read once, and the fitting flags,
 * page order and scale are fixed from then on. A settings object made from an IPrintable turns
 * each nullable flag into a plain bool, and the explicit interface members hand those values back
 * as nullable ones, so readers through IPrinterUserSettings never get null for them. Only
 * PrintJobName, NeedToPrintAnnotations and the static indents can change later.
 */
using System;
using System.IO;
using System.Printing;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// The settings of one print job: the queue and its ticket, the pages in print order and the
    /// page fitting options. The offsets IndentX/IndentY are shared by every job.
    /// </summary>
    [Serializable]
    public class PrinterUserSettings : IPrinterUserSettings
    {
        /// <summary>
        /// Static, so a value set here applies to every settings object in the process, including
        /// ones already built.
        /// </summary>
        public static double IndentX { get; set; }

        public static double IndentY { get; set; }

        public PrinterUserSettings(PrintQueue printQueue, PrintPageRange pageRange, int[] pagesPrintOrder, bool needFitToPaper,
            bool needAutoRotateAndCenter, bool needAutoSelectPaperSource, bool needPrintAsImage, int scale)
        {
            // With a null queue, SetQueue returns at once and leaves the queue name, server name,
            // ticket and XML ticket null, while the other options are still stored.
            SetQueue(printQueue);
            PageRange = pageRange;
            PagesPrintOrder = pagesPrintOrder;
            NeedFitToPaper = needFitToPaper;
            NeedAutoRotateAndCenter = needAutoRotateAndCenter;
            NeedAutoSelectPaperSource = needAutoSelectPaperSource;
            NeedPrintAsImage = needPrintAsImage;
            Scale = scale;
        }

        /// <summary>
        /// A flag that is null on the printable counts as false here, because comparing with true
        /// maps null to false; the page range on this path is always UserPages.
        /// </summary>
        public PrinterUserSettings(PrintQueue printQueue, IPrintable printable, int[] pagesPrintOrder, int scale, string printJobName)
            : this(printQueue, PrintPageRange.UserPages, pagesPrintOrder, printable.NeedFitToPaper == true,
                printable.NeedAutoRotateAndCenter == true, printable.NeedAutoSelectPaperSource == true, printable.NeedPrintAsImage == true, scale)
        {
            NeedToPrintAnnotations = printable.NeedToPrintAnnotations;
            PrintJobName = printJobName;
        }

        private void SetQueue(PrintQueue printQueue)
        {
            if (printQueue == null)
                return;
            PrinterQueueName = printQueue.Name;
            PrinterServerName = printQueue.HostingPrintServer?.Name;
            PrinterTicket = printQueue.UserPrintTicket;
            // The XML stream is taken once, here, so it reflects the ticket as it stood when the
            // settings were built.
            XmlPrintTicket = PrinterTicket?.GetXmlStream();
        }

        public PrintPageRange PageRange { get; }

        public string PrinterQueueName { get; private set; }

        public string PrinterServerName { get; private set; }

        public string PrintJobName { get; set; }

        public PrintTicket PrinterTicket { get; private set; }

        public Stream XmlPrintTicket { get; private set; }

        public bool NeedFitToPaper { get; }

        public bool NeedAutoRotateAndCenter { get; }

        public bool NeedAutoSelectPaperSource { get; }

        public bool NeedPrintAsImage { get; }

        public bool? NeedToPrintAnnotations { get; set; }

        public int[] PagesPrintOrder { get; }

        public int Scale { get; }

        bool? IPrinterUserSettings.NeedFitToPaper => NeedFitToPaper;

        bool? IPrinterUserSettings.NeedAutoRotateAndCenter => NeedAutoRotateAndCenter;

        bool? IPrinterUserSettings.NeedAutoSelectPaperSource => NeedAutoSelectPaperSource;

        bool? IPrinterUserSettings.NeedPrintAsImage => NeedPrintAsImage;
    }
}
