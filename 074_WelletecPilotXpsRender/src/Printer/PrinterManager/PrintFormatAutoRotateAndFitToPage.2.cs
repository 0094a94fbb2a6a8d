/*
 * Fit-to-page layout that can turn the page by 90 degrees and then centres it. It runs the wrapped
 * chain through its base class and copies the fitted values. It may then swap the axes and
 * recompute the scale, and finally places the scaled page in the middle of the printable area.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Printing;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public class PrintFormatAutoRotateAndFitToPage : PrintFormatFitToPage
    {
        private readonly bool _needToFitToPage;

        public PrintFormatAutoRotateAndFitToPage(AbstractFormat abstractFormat, bool? needToFitToPage)
            : base(abstractFormat)
        {
            if (needToFitToPage != null)
                _needToFitToPage = (bool)needToFitToPage;
            else
                needToFitToPage = false;
        }

        public override AbstractFormat Apply(IPrintQueue printQueue, Size fixedPageSize, IPrintTicket printTicket)
        {
            var a = _component.Apply(printQueue, fixedPageSize, printTicket);
            a = base.Apply(printQueue, fixedPageSize, printTicket);
            Copy(a);

            // Выясняем, нужно ли повернуть документ на 90deg.
            if (_needToFitToPage && Math.Abs(Scale - 1) > 1e-9 && ImageWidth > ImageHeight)
            {
                RotateTransform rotateTransform = new RotateTransform();
                rotateTransform.Angle = 90;
                RotateTransform = rotateTransform;
                double temp = Width;
                Width = Height;
                Height = temp;
                temp = PrintPageSize.Width;
                PrintPageSize = new Size(PrintPageSize.Height, temp);
                Scale = Math.Min(ImageWidth / Width, ImageHeight / Height);

            }
            // Centring offsets: page 800x1100 at 0.727 on 600x800 gives x = (600 - 581.8)/2 ≈ 9.1
            // and y = 0. A NaN, as from a 0/0 scale, falls back to 0.
            double x = (PrintPageSize.Width - Width * Scale) / 2.0;
            double y = (PrintPageSize.Height - Height * Scale) / 2.0;
            if (double.IsNaN(x))
            {
                x = 0;
            }
            if (double.IsNaN(y))
            {
                y = 0;
            }
            UpperLeftPoint = new Point(x, y);

            return this;
        }
    }
}
