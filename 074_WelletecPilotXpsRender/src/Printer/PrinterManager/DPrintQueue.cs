/*
 * Wraps a System.Printing PrintQueue behind IPrintQueue. Media sizes come from the queue itself,
 * or from the native PrintCapabilitiesHelper when PaperFormatHelper rejects them. A ticket's
 * imageable area is copied into a Paper, and input bins are read from the queue's capabilities
 * XML.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Xml;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class DPrintQueue : IPrintQueue
    {
        private readonly PrintQueue _printQueue;

        public DPrintQueue(PrintQueue printQueue)
        {
            _printQueue = printQueue;
        }

        public IEnumerable<PageMediaSize> GetPrintCapabilities()
        {
            var sizes = _printQueue.GetPrintCapabilities().PageMediaSizeCapability;
            // The native helper is asked only when PaperFormatHelper.IsValid rejects the queue's
            // list. If the helper yields nothing, the rejected list is still returned rather than
            // an empty one.
            if (PaperFormatHelper.IsValid(sizes))
                return sizes;

            var unitsList = PrintCapabilitiesHelper.GetPrintCapabilities(_printQueue);
            return unitsList.Any() ? unitsList : sizes;
        }

        public static Dictionary<string, string> GetInputBins(PrintQueue printQueue)
        {
            var dtCapabilities = new Dictionary<string, string>();
            XmlDocument printCapabilitiesDocumentStream = null;
            using (var printCapabilitiesStream = printQueue.GetPrintCapabilitiesAsXml())
            {
                printCapabilitiesDocumentStream = new XmlDocument();
                printCapabilitiesDocumentStream.Load(printCapabilitiesStream);
            }

            // Create an XmlNamespaceManager for resolving namespaces.
            var nsmgr = new XmlNamespaceManager(printCapabilitiesDocumentStream.NameTable);
            // The root element's own prefix and namespace are registered so that prefix can be
            // resolved in the XPath below.
            nsmgr.AddNamespace(printCapabilitiesDocumentStream.DocumentElement.Prefix, printCapabilitiesDocumentStream.DocumentElement.NamespaceURI);

            // Get all input bin.
            var inputBinsNodeList = printCapabilitiesDocumentStream.SelectNodes("//psf:Feature[@name='psk:JobInputBin']/psf:Option/psf:Property", nsmgr);

            foreach (XmlNode node in inputBinsNodeList)
            {
                // The key is the text of the property's last child and the value is the first
                // attribute of its Option. Dictionary.Add throws if two bins share the same text.
                dtCapabilities.Add(node.LastChild.InnerText, node.ParentNode.Attributes[0].Value);
            }

            return dtCapabilities;
        }

        public IPaper GetPrintCapabilities(IPrintTicket printTicket)
        {
            return new Paper(_printQueue.GetPrintCapabilities(printTicket.PrintTicket).PageImageableArea);
        }

        public PrintTicket UserPrintTicket
        {
            get
            {
                return _printQueue.UserPrintTicket;
            }
        }
    }
}
