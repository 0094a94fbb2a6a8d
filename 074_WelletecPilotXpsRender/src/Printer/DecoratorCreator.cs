/*
 * Builds the page layout chain: a base format that reads the ticket and sizes, wrapped by at most
 * one decorator. Auto-rotate takes precedence over plain fit-to-page, and a null flag counts as
 * false.
 */
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.XpsRender.Printer
{
    public static class DecoratorCreator
    {
        public static AbstractFormat Create(
            IPageFormatterHelper pageFormatterHelper, IPrintQueueHelper printQueueHelper,
            bool? isAutoRotateAndCenterNeeded, bool? isFitToPageNeeded, bool? isAutoSelectNeeded, bool isPreview)
        {
            // IsPreview is set on both the inner and the outer object because Copy does not carry
            // it across.
            AbstractFormat pool = new PrintFormatBase(pageFormatterHelper, printQueueHelper, isAutoSelectNeeded) { IsPreview = isPreview };
            if (isAutoRotateAndCenterNeeded != null && (bool)isAutoRotateAndCenterNeeded)
                return new PrintFormatAutoRotateAndFitToPage(pool, isFitToPageNeeded) { IsPreview = isPreview };
            if (isFitToPageNeeded != null && (bool)isFitToPageNeeded)
                return new PrintFormatFitToPage(pool) { IsPreview = isPreview };
            return pool;
        }
    }
}
