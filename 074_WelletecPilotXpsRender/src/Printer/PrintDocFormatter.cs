using System;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Printer.PrinterManager;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// Lays one page out on its sheet as the job's settings ask: the printable area is the
    /// printer's imageable area (the whole paper when there is none) less the shared indents;
    /// fitting scales the page into it, auto rotate turns a page whose shape differs from the
    /// area's and centres it there. The preview sheet is laid out as the printed one.
    /// </summary>
    public class PrintDocFormatter
    {
        private readonly PrinterUserSettings _printerUserSettings;

        public PrintDocFormatter(PrinterUserSettings printerUserSettings, bool isPreview)
        {
            _printerUserSettings = printerUserSettings;
            Scale = 1;
        }

        public double Scale { get; private set; }

        public RotateTransform RotateTransform { get; private set; }

        public Point UpperLeftPoint { get; private set; }

        public void Apply(Size pageSize, PageMediaSize paper, IPrintArea printArea)
        {
            var origin = printArea == null ? new Point() : new Point(printArea.OriginWidth, printArea.OriginHeight);
            var areaWidth = printArea?.ExtentWidth ?? paper?.Width ?? pageSize.Width;
            var areaHeight = printArea?.ExtentHeight ?? paper?.Height ?? pageSize.Height;
            areaWidth -= PrinterUserSettings.IndentX * 2;
            areaHeight -= PrinterUserSettings.IndentY * 2;
            origin.Offset(PrinterUserSettings.IndentX, PrinterUserSettings.IndentY);

            var width = pageSize.Width;
            var height = pageSize.Height;
            var rotate = _printerUserSettings.NeedAutoRotateAndCenter && (width > height) != (areaWidth > areaHeight) && width != height;

            Scale = 1;
            if (_printerUserSettings.NeedFitToPaper)
            {
                Scale = rotate
                    ? Math.Min(areaWidth / height, areaHeight / width)
                    : Math.Min(areaWidth / width, areaHeight / height);
            }

            RotateTransform = null;
            if (rotate)
            {
                RotateTransform = new RotateTransform(270)
                {
                    CenterX = width * Scale / 2,
                    CenterY = width * Scale / 2
                };
            }

            if (_printerUserSettings.NeedAutoRotateAndCenter)
            {
                var shownWidth = (rotate ? height : width) * Scale;
                var shownHeight = (rotate ? width : height) * Scale;
                origin.Offset((areaWidth - shownWidth) / 2, (areaHeight - shownHeight) / 2);
            }

            UpperLeftPoint = origin;
        }
    }
}
