using System;
using System.Printing;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.RenderToImage;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// Sends a printable document to a queue: an SDK print handler may take the job over;
    /// otherwise the pages are rendered, laid out on the queue's paper and written as one job.
    /// </summary>
    public class PrintSender : IPrintSender
    {
        private readonly ISdkPrintHandler _sdkPrintHandler;
        private readonly IContextThreadDispatcher _dispatcher;

        public PrintSender(IXpsPrintable xpsPrintable, ISdkPrintHandler sdkPrintHandler, IContextThreadDispatcher dispatcher)
        {
            XpsPrintable = xpsPrintable;
            _sdkPrintHandler = sdkPrintHandler;
            _dispatcher = dispatcher;
        }

        public IXpsPrintable XpsPrintable { get; }

        public Task PrintAsync(IPrintable printable, int[] pagesPrintOrder)
        {
            return PrintAsync(printable, pagesPrintOrder, printable.CurrentPrintQueue);
        }

        /// <summary>
        /// Returns the job's name, or null when an SDK handler printed the document.
        /// </summary>
        public async Task<string> PrintAsync(IPrintable printable, int[] pagesPrintOrder, PrintQueue printQueue)
        {
            var ticket = printQueue.UserPrintTicket;
            ticket.CopyCount = printable.CopyCount;
            printQueue.UserPrintTicket = ticket;

            var printerUserSettings = new PrinterUserSettings(printQueue, printable, pagesPrintOrder,
                ImageQuality.GetScale(printable.SelectedQuality), XpsPrintable.PrintTitle);
            var stream = await XpsPrintable.GetInjectedStreamAsync(printable);
            if (_sdkPrintHandler != null && _sdkPrintHandler.Handled(new PrintedDocumentInfo(printerUserSettings, stream, Guid.Empty)))
                return null;

            var tilesManager = await XpsPrintable.CreatePrintTilesManagerAsync(stream);
            // The pages are FixedPage visuals: they are made and written on the dispatcher's
            // thread.
            Func<string> print = () =>
            {
                using (var renderer = new PerPageRenderer(tilesManager, printerUserSettings.Scale))
                {
                    var pages = new PageModifyer(printQueue).GetModifyCollection(renderer, printerUserSettings);
                    return new PrintExecutor(pages, printerUserSettings, printQueue).Print();
                }
            };
            if (_dispatcher == null)
                return print();

            string jobName = null;
            _dispatcher.Invoke(() => jobName = print());
            return jobName;
        }
    }
}
