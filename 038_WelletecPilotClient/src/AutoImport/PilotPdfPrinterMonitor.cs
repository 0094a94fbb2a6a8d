/*
 * Monitors the PDF printer whose name is passed in. The temporary file it watches is
 * PRINTER_TMP_FILE_NAME inside the printed folder.
 */
namespace Welletec.Pilot.Client.AutoImport
{
    internal class PilotPdfPrinterMonitor : PilotPrinterMonitor
    {
        public const string PILOT_PRINTER_NAME = "Pilot PDF";
        public const string PRINTER_TMP_FILE_NAME = "tmp.pdf";

        public PilotPdfPrinterMonitor(IExclusiveAccessController exclusiveAccessController, string printedFolderPath, string pilotPdfPrinterName)
            : base(pilotPdfPrinterName, PRINTER_TMP_FILE_NAME, exclusiveAccessController, printedFolderPath)
        {
        }
    }
}
