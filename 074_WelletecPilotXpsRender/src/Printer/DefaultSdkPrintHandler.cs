/*
 * Print handler whose Handled returns false for every document, so it claims none.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.Printer
{
    public class DefaultSdkPrintHandler : ISdkPrintHandler
    {
        public bool Handled(IPrintedDocumentInfo printedDocInfo)
        {
            return false;
        }
    }
}
