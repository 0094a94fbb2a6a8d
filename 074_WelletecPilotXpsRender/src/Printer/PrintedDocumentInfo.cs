/*
 * Serializable bundle of printer settings, document stream and document id, handed over as
 * IPrintedDocumentInfo.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.Printer
{
    [Serializable]
    public class PrintedDocumentInfo : IPrintedDocumentInfo
    {
        public IPrinterUserSettings PrinterSettings { get; set; }
        public Stream DocumentStream { get; set; }
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Accepts the concrete PrinterUserSettings, while the property exposes only the
        /// IPrinterUserSettings interface.
        /// </summary>
        public PrintedDocumentInfo(PrinterUserSettings printerUserSettings, Stream docStream, Guid id)
        {
            this.PrinterSettings = printerUserSettings;
            DocumentStream = docStream;
            DocumentId = id;
        }
    }
}
