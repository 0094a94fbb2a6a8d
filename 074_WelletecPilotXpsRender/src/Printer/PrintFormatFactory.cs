/*
 * Chooses the print format. Auto-rotate-and-center or fit-to-page selects
 * PrintFormatAutoRotateAndFitToPage; otherwise a plain PrintFormatBase is built. Null flags count
 * as false through the "== true" checks, and IsPreview is copied onto either result.
 */
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.XpsRender.Printer
{
    public static class PrintFormatFactory
    {
        public static PrintFormatBase Create(IPageFormatterHelper pageFormatterHelper,
                                                    bool? isAutoSelectNeeded, bool? isAutoRotateAndCenterNeeded, bool? isFitToPageNeeded, bool isPreview)
        {
            if (isAutoRotateAndCenterNeeded == true || isFitToPageNeeded == true)
                return new PrintFormatAutoRotateAndFitToPage(pageFormatterHelper, isAutoSelectNeeded == true,
                                                             isAutoRotateAndCenterNeeded == true,
                                                             isFitToPageNeeded == true) { IsPreview = isPreview };
            return new PrintFormatBase(pageFormatterHelper, isAutoSelectNeeded == true) { IsPreview = isPreview };
        }
    }
}
