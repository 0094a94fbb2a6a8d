/*
 * Maps a System.Drawing paper size to its list of format settings and to its single enabled print
 * rule.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;

namespace Welletec.Pilot.Client.BatchPrinting
{
    public interface IPrinterMaster
    {
        List<FormatSettingsParams> GetFormatSettingsForPaperName(PaperSize paperSize);
        FormatSettingsParams GetEnabledPrintRuleForPaperName(PaperSize paperSize);
    }
}
