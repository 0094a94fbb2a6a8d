/*
 * Shared state and decorator plumbing for print layout objects. Apply writes sizes, scale, offset
 * and rotation into public fields. A decorator keeps the wrapped object in _component, calls its
 * Apply, then uses Copy to take over those results before adjusting them. DefaulPrinterFormat
 * stands alone and returns a fresh instance with every field at its default.
 */
using System.Windows;
using System.Windows.Media;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public abstract class AbstractFormat
    {
        protected IPrintTicket _printTicket;
        protected AbstractFormat _component;
        public bool IsPreview;
        public double ImageWidth;
        public double ImageHeight;
        public Size PrintPageSize;

        public double Width;
        public double Height;

        public double Scale;

        public Point UpperLeftPoint;
        public RotateTransform RotateTransform;

        public abstract AbstractFormat Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket);

        /// <summary>
        /// This needs _printTicket, which only Apply or Copy sets; called before either, it
        /// dereferences null.
        /// </summary>
        public PrintTicket GetPrintTicketClone()
        {
            return _printTicket.PrintTicket.Clone();
        }

        protected AbstractFormat(AbstractFormat abstractFormat)
        {
            _component = abstractFormat;
        }

        protected AbstractFormat()
        {
        }

        /// <summary>
        /// Copies the layout fields and the ticket but not IsPreview or _component, so the receiver
        /// keeps its own link in the chain.
        /// </summary>
        protected void Copy(AbstractFormat format)
        {
            Width = format.Width;
            Height = format.Height;
            ImageWidth = format.ImageWidth;
            ImageHeight = format.ImageHeight;
            Scale = format.Scale;
            UpperLeftPoint = format.UpperLeftPoint;
            PrintPageSize = format.PrintPageSize;
            _printTicket = format._printTicket;
            RotateTransform = format.RotateTransform;
        }
    }

    public class DefaulPrinterFormat : AbstractFormat
    {
        public override AbstractFormat Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket)
        {
            return new DefaulPrinterFormat();
        }
    }
}
