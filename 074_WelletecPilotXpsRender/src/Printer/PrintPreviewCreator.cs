/*
 * Builds a print preview for an XPS printable source: it may first show the plain document, then
 * renders the injected print stream page by page at the selected quality's scale. Each rendered
 * page is paired with a print ticket from the target queue and wrapped in a new page sized by that
 * ticket. The _wasShowDoc flag lets the plain document show at most once per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows.Documents;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;


namespace Welletec.Pilot.XpsRender.Printer
{
    public class PrintPreviewCreator : IPrintPreviewCreator, IDisposable
    {
        private readonly IXpsPrintable _xpsPrintable;
        private bool _wasShowDoc;

        public PrintPreviewCreator(IXpsPrintable xpsPrintable)
        {
            _xpsPrintable = xpsPrintable;
        }

        public async Task ShowPrintingDocAsync(IPreviewModel documentPreviewModel, IPrintable printable, int[] pagesPrintOrder, bool isSimplePrinting = false)
        {
            DocumentContext context = _xpsPrintable.GetDocumentContext();
            // The plain document is shown only for simple printing with a preview model and no
            // queue selected, and only the first time.
            if (!_wasShowDoc & isSimplePrinting && documentPreviewModel != null && printable.CurrentPrintQueue == null)
            {
                documentPreviewModel.Show(context);
                _wasShowDoc = true;
            }

            Stream injectedStreamAsync = await _xpsPrintable.GetInjectedStreamAsync(printable);
            // The preview pages are built inside this block, and ToList in GetPreviewPages
            // materialises them before the renderer is disposed.
            using (PerPageRenderer renderer = new PerPageRenderer(await _xpsPrintable.CreatePrintTilesManagerAsync(injectedStreamAsync), ImageQuality.GetScale(printable.SelectedQuality)))
            {
                PrinterUserSettings printerSettings = new PrinterUserSettings(printable.CurrentPrintQueue, printable, pagesPrintOrder, ImageQuality.GetScale(printable.SelectedQuality), _xpsPrintable.PrintTitle);
                documentPreviewModel?.ShowPrintPreview(GetPreviewPages(renderer, printerSettings), context);
            }
        }

        private List<FixedPage> GetPreviewPages(IFixedPageList fixedPageList, PrinterUserSettings printerUserSettings)
        {
            // The queue is looked up again from the server and queue names stored in the settings.
            var pageModifyer = new PageModifyer(new PrintServer(printerUserSettings.PrinterServerName).GetPrintQueue(printerUserSettings.PrinterQueueName));
            return pageModifyer.GetPreviewModifyCollection(printerUserSettings, fixedPageList).Select(pair => CreatePage(pair.Key, pair.Value)).ToList();
        }

        private FixedPage CreatePage(FixedPage page, PrintTicket ticket)
        {
            // A missing media dimension becomes 0.
            double valueOrDefault1 = ticket.PageMediaSize.Width ?? 0.0;
            double valueOrDefault2 = ticket.PageMediaSize.Height ?? 0.0;
            FixedPage newFixedPage = new FixedPage();
            // For example, portrait 816 by 1056 stays as is, while landscape swaps it to 1056 by
            // 816.
            if (ticket.PageOrientation == PageOrientation.Portrait || ticket.PageOrientation == PageOrientation.ReversePortrait)
            {
                newFixedPage.Width = valueOrDefault1;
                newFixedPage.Height = valueOrDefault2;
            }
            else
            {
                newFixedPage.Width = valueOrDefault2;
                newFixedPage.Height = valueOrDefault1;
            }
            newFixedPage.Children.Add(page);
            newFixedPage.UpdateLayout();

            return newFixedPage;
        }
        
        public void Dispose()
        {
            // The creator owns the printable passed to its constructor and disposes it here.
            _xpsPrintable?.Dispose();
        }
    }
}
