/*
 * Sends page and ticket pairs to a print queue as one XPS batch through a visuals collator. Each
 * page is written with its own ticket.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Xps;
using Welletec.Pilot.XpsRender.Printer.Common;

namespace Welletec.Pilot.XpsRender.Printer.PrintHelper
{
    using System;

    public class PrintExecutor
    {
        public void Print(List<KeyValuePair<FixedPage, PrintTicket>> visualCollection,  PrinterUserSettings printerUserSettings, PrintQueue printQueue)
        {


            var writer = PrintQueue.CreateXpsDocumentWriter(printQueue);
            SerializerWriterCollator collator = writer.CreateVisualsCollator();



            if (collator == null)
            {
                throw new Exception("Error create VisualCollator");
            }
            // The batch is opened only when there are pages; the matching guard below closes it,
            // so an empty list writes nothing.
            if (visualCollection.Any())
            {
                collator.BeginBatchWrite();
            }
            foreach (var visualWithTicket in visualCollection)
            {
                // Each FixedPage is wrapped in a new container so it is written as a child visual
                // together with that page's ticket.
                var containerVisual = new ContainerVisual();
                containerVisual.Children.Add(visualWithTicket.Key);
                collator.Write(containerVisual, visualWithTicket.Value);
            }
            if (visualCollection.Any())
            {
                collator.EndBatchWrite();
            }
            
        }
    }
}
