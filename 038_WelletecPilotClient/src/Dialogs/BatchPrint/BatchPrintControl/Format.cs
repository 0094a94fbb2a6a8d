/*
 * Wraps a printing PaperSize so that lists of standard formats show its paper name through
 * ToString.
 */
using System.Drawing.Printing;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public class Format
    {
        internal PaperSize PaperSize { get; }
        internal Format(PaperSize paperSize)
        {
            PaperSize = paperSize;
        }
        public override string ToString()
        {
            return PaperSize.PaperName;
        }
    }
}
