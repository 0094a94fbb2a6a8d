/*
 * Builds the page-format chain. The auto-select flag always goes to PrintFormatBase. An
 * auto-rotate request wraps the base in the rotating decorator, which takes the fit flag itself; a
 * fit-only request wraps it in PrintFormatFitToPage; otherwise the base is returned unwrapped.
 */
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.XpsRender.Printer.PrintHelper
{
    public static class DecoratorCreator
    {
        public static AbstractFormat Create(IPageFormatterHelper pageFormatterHelper, IPrintQueueHelper printQueueHelper, bool isAutoRotateAndCenterNeeded, bool isFitToPageNeeded, bool isAutoSelectNeeded)
        {
            AbstractFormat printFormat = new PrintFormatBase(pageFormatterHelper, printQueueHelper, isAutoSelectNeeded);

            if (isAutoRotateAndCenterNeeded)
                return new PrintFormatAutoRotateAndFitToPage(printFormat, isFitToPageNeeded);

            if (isFitToPageNeeded)
                return new PrintFormatFitToPage(printFormat);
            
            return printFormat;
        }
    }
}
