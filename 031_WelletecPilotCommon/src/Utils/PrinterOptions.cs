namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// Printing options of the process: whether virtual printers are offered beside the real ones
    /// (set from the command line or by the drive's "show all printers" command).
    /// </summary>
    public static class PrinterOptions
    {
        public static bool IsShowVirtualPrinters { get; set; }
    }
}
