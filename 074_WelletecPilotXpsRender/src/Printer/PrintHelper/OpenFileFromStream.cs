/*
 * Prints an XPS document held in a memory stream to a named queue. Print opens a stream built from
 * the document as a package, or a text-only version made by XpsGraphicsRemover when printing as an
 * image. It registers that package in PackageStore under a random URI and collects fixed pages,
 * either from the package or from RendererToImage's render of the original stream. PageModifyer
 * pairs each page with a ticket, and PrintExecutor prints the pairs. The package is removed from
 * PackageStore in a finally block, then the package and stream are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.Printer.PrinterManager;
using Welletec.Pilot.XpsRender.Tools;
using PrintTicket = System.Printing.PrintTicket;
using FixedPage = System.Windows.Documents.FixedPage;

namespace Welletec.Pilot.XpsRender.Printer.PrintHelper
{
    public class OpenFileFromStream
    {
        /// <summary>
        /// Forwards to the owned renderer, so subscribers receive its render progress.
        /// </summary>
        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged
        {
            add { _renderer.SaveAsImageProgressChanged += value; }
            remove { _renderer.SaveAsImageProgressChanged -= value; }
        }

        private readonly RendererToImage _renderer;

        public OpenFileFromStream()
        {
            _renderer = new RendererToImage();
        }

        public void Print(MemoryStream documentStream, PrinterUserSettings printerUserSettings)
        {
            // In image mode the package is opened over the text-only stream, while the pages
            // themselves are rendered from the original documentStream below.
            using (Stream stream = printerUserSettings.NeedPrintAsImage ? GetTextOnlyStream(documentStream) : documentStream.CreateMemoryStream())
            {
                var pageModifyer = new PageModifyer();
                // The queue is looked up again on this thread by the server and queue names
                // carried in the settings, and the settings' ticket is applied to the current job.
                var printServer = new PrintServer(printerUserSettings.PrinterServerName);
                var printQueue = printServer.GetPrintQueue(printerUserSettings.PrinterQueueName);
                printQueue.CurrentJobSettings.Description = "Pilot";
                printQueue.CurrentJobSettings.CurrentPrintTicket = printerUserSettings.PrinterTicket;
                using (var package = Package.Open(stream, FileMode.Open, FileAccess.ReadWrite))
                {
                    var packageUri = IoUtils.GetRandomPackageUri();
                    // Registration lets XpsDocument resolve packageUri. The finally block
                    // unregisters it even when page collection or printing throws.
                    PackageStore.AddPackage(packageUri, package);

                    try
                    {
                        List<KeyValuePair<FixedPage, PrintTicket>> ticketsAndPages;
                        if (printerUserSettings.NeedPrintAsImage)
                        {
                            var fixedPageCollection = _renderer.Render(documentStream, printerUserSettings.Scale);
                            ticketsAndPages = pageModifyer.GetTicketListWithXpsModify(printerUserSettings, fixedPageCollection, printQueue);
                        }
                        else
                        {
                            ticketsAndPages = pageModifyer.GetTicketListWithXpsModify(printerUserSettings, GetVisualCollection(package, packageUri), printQueue);
                        }
                        var printExecutor = new PrintExecutor();
                        printExecutor.Print(ticketsAndPages, printerUserSettings, printQueue);
                    }
                    finally
                    {
                        PackageStore.RemovePackage(packageUri);
                    }
                }
            }
        }

        /// <summary>
        /// Pages are taken from the first document sequence's paginator while the XpsDocument is
        /// open. An entry is null if a page visual is not a FixedPage, and the list is empty when
        /// the package has no sequence.
        /// </summary>
        public IList<FixedPage> GetVisualCollection(Package package, Uri packageUri)
        {
            var fixedPages = new List<FixedPage>();
            using (XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Normal, packageUri.AbsoluteUri))
            {
                var fds = xpsDoc.GetFixedDocumentSequence();
                if (fds != null)
                {
                    var paginator = fds.DocumentPaginator;
                    for (int i = 0; i < paginator.PageCount; i++)
                    {
                        DocumentPage page = paginator.GetPage(i);
                        fixedPages.Add(page.Visual as FixedPage);
                    }
                }
            }
            return fixedPages;
        }
        /// <summary>
        /// Used only for image printing, as the package stream that pairs with the rendered pages.
        /// </summary>
        private Stream GetTextOnlyStream(MemoryStream stream)
        {
            var xpsGraphicsRemover = new XpsGraphicsRemover();

            return xpsGraphicsRemover.CreateTextOnlyXps(stream).CreateMemoryStream();
        }
    }
}
