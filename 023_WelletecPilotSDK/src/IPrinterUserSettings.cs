using System.IO;

namespace Welletec.Pilot.SDK
{
    public interface IPrinterUserSettings
    {
        string PrinterQueueName { get; }
        string PrinterServerName { get; }
        string PrintJobName { get; }
        Stream XmlPrintTicket { get; }
        bool? NeedFitToPaper { get; }
        bool? NeedAutoRotateAndCenter { get; }
        bool? NeedAutoSelectPaperSource { get; }
        bool? NeedPrintAsImage { get; }
        bool? NeedToPrintAnnotations { get; }
        int[] PagesPrintOrder { get; }
        int Scale { get; }
    }
}
