using System.Globalization;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// Draws the composed page number on a page of a merged PDF, as the fixed-layout path writes
    /// its numeration glyphs (MergerHelper.CountNumerationPosition): the font size is in device
    /// units (1/96 inch) and the offsets in millimetres, both turned into points here; the offset
    /// is measured inward from the aligned edge, and from the centre to the right or down.
    /// </summary>
    public static class PdfNumerator
    {
        private const double PointsPerDeviceUnit = 72.0 / 96.0;
        private const double PointsPerMillimetre = 72.0 / 25.4;

        public static void DrawPageNumber(PdfPage page, int number, INumerationSettings settings)
        {
            var text = number.ToString(CultureInfo.InvariantCulture);
            var xOffset = settings.OffsetX * PointsPerMillimetre;
            var yOffset = settings.OffsetY * PointsPerMillimetre;

            using (var graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                var font = new XFont(settings.Font, settings.FontSize * PointsPerDeviceUnit);
                var size = graphics.MeasureString(text, font);
                var pageWidth = graphics.PageSize.Width;
                var pageHeight = graphics.PageSize.Height;

                double x;
                switch (settings.HorizontalAlignment)
                {
                    case HorizontalAlignment.Right:
                        x = pageWidth - size.Width - xOffset;
                        break;
                    case HorizontalAlignment.Center:
                        x = pageWidth / 2 - size.Width / 2 + xOffset;
                        break;
                    default:
                        x = xOffset;
                        break;
                }

                double y;
                switch (settings.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        y = pageHeight - size.Height - yOffset;
                        break;
                    case VerticalAlignment.Center:
                        y = pageHeight / 2 - size.Height / 2 + yOffset;
                        break;
                    default:
                        y = yOffset;
                        break;
                }

                graphics.DrawString(text, font, XBrushes.Black, new XRect(x, y, size.Width, size.Height), XStringFormats.TopLeft);
            }
        }
    }
}
