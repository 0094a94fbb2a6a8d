using System;
using System.IO;

namespace Welletec.Pilot.SDK
{
    public interface IPrintedDocumentInfo
    {
        IPrinterUserSettings PrinterSettings { get; }
        Stream DocumentStream { get; }
        Guid DocumentId { get; }
    }
}
