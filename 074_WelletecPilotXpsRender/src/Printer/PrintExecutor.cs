/*
 * Sends a sequence of (page, print ticket) pairs to a print queue as one XPS job. Print names the
 * job, installs the user's ticket as both the user ticket and the current job ticket, and creates
 * an XpsDocumentWriter. WriteVisualCollection then writes every pair through a visuals collator
 * inside a single batch, and cancels that batch if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class PrintExecutor : IPrintExecutor
    {
        private readonly IEnumerable<KeyValuePair<FixedPage, PrintTicket>> _visualCollection;
        private readonly PrinterUserSettings _printerUserSettings;
        private readonly PrintQueue _printQueue;
        private readonly string _jobName;

        public PrintExecutor(IEnumerable<KeyValuePair<FixedPage, PrintTicket>> visualCollection,
         PrinterUserSettings printerUserSettings, PrintQueue printQueue)
        {
            _visualCollection = visualCollection;
            _printerUserSettings = printerUserSettings;
            _printQueue = printQueue;
            _jobName = printerUserSettings.PrintJobName;
        }

        public string Print()
        {
            // The job name is the given name, or a new GUID if none, followed by a space and the
            // current local time.
            var reviseDateTimeStr = " " + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            var jobName = string.IsNullOrEmpty(_jobName) ? Guid.NewGuid() + reviseDateTimeStr : _jobName + reviseDateTimeStr;
            _printQueue.CurrentJobSettings.Description = jobName;
            // The ticket stream is rewound so that parsing starts at its beginning even if it was
            // read before.
            _printerUserSettings.XmlPrintTicket.Position = 0;
            _printQueue.CurrentJobSettings.CurrentPrintTicket = _printQueue.UserPrintTicket = ZeroPrintTicketFix.GetPrintTicket(_printerUserSettings.XmlPrintTicket);

            var writer = PrintQueue.CreateXpsDocumentWriter(_printQueue);

            WriteVisualCollection(writer);

            return jobName;
        }

        private void WriteVisualCollection(XpsDocumentWriter writer)
        {
            var visualsCollator = writer.CreateVisualsCollator();
            if (visualsCollator == null)
                throw new Exception("Error create VisualCollator");
            // The batch starts lazily on the first page, so an empty collection neither begins nor
            // ends a batch.
            var batchControlExists = false;
            try
            {
                foreach (var visualPagePair in _visualCollection)
                {
                    if (!batchControlExists)
                    {
                        visualsCollator.BeginBatchWrite();
                        batchControlExists = true;
                    }
                    // A page goes in under its own ticket, wrapped in a temporary container;
                    // clearing the container afterwards detaches the page, since a WPF visual can
                    // have only one parent.
                    var vis = new ContainerVisual();
                    vis.Children.Add(visualPagePair.Key);
                    visualsCollator.Write(vis, visualPagePair.Value);
                    vis.Children.Clear();
                    // The batch counts as started once BeginBatchWrite has run; Cancel and
                    // EndBatchWrite are called only then.
                    batchControlExists = true;
                }
            }
            catch
            {
                if (batchControlExists)
                {
                    // Cancel runs only once BeginBatchWrite has run; the original exception is
                    // then rethrown unchanged.
                    visualsCollator.Cancel();
                }

                throw;
            }

            if (batchControlExists)
            {
                visualsCollator.EndBatchWrite();
            }
        }
    }
}
