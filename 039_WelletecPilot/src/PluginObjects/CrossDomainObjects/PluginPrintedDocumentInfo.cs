/*
 * Bundles a document's id and content stream with the printer settings to apply when it is
 * printed.
 */
using System;
using System.IO;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginPrintedDocumentInfo : MarshalByRefObject, IPrintedDocumentInfo
    {
        public IPrinterUserSettings PrinterSettings { get; set; }
        public Stream DocumentStream { get; set; }
        public Guid DocumentId { get; set; }
    }
}
