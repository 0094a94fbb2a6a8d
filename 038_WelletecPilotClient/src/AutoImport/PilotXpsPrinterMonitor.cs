/*
 * Monitors the XPS printer under the fixed PILOT_PRINTER_NAME and watches PRINTER_TMP_FILE_NAME
 * inside the printed folder.
 */
namespace Welletec.Pilot.Client.AutoImport
{
    internal class PilotXpsPrinterMonitor : PilotPrinterMonitor
    {
        public const string PILOT_PRINTER_NAME = "Pilot XPS";
        public const string PRINTER_TMP_FILE_NAME = "tmp.xps";

        public PilotXpsPrinterMonitor(IExclusiveAccessController exclusiveAccessController, string printedFolderPath)
            : base(PILOT_PRINTER_NAME, PRINTER_TMP_FILE_NAME, exclusiveAccessController, printedFolderPath)
        {
        }
    }
}
