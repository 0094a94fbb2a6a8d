/*
 * Holds the printer choices for a print job: queue, server, job name, an XML print ticket stream,
 * page order and scale.
 */
using System;
using System.IO;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginPrinterUserSettings :
        MarshalByRefObject,
        IPrinterUserSettings
    {
        public string PrinterQueueName { get; set; }
        public string PrinterServerName { get; set; }
        public string PrintJobName { get; set; }
        public Stream XmlPrintTicket { get; set; }
        /// <summary>
        /// These options are nullable, so null can stand for "not set" as distinct from an explicit
        /// false.
        /// </summary>
        public bool? NeedFitToPaper { get; set; }
        public bool? NeedAutoRotateAndCenter { get; set; }
        public bool? NeedAutoSelectPaperSource { get; set; }
        public bool? NeedPrintAsImage { get; set; }
        public bool? NeedToPrintAnnotations { get; set; }
        public int[] PagesPrintOrder { get; set; }
        public int Scale { get; set; }
    }
}
