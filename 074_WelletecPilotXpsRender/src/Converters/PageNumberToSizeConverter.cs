/*
 * Converts a one-based page number, with a DocumentViewerEx passed as the converter parameter,
 * into an anonymous object for page info display. The object holds that page's width and height,
 * the page number, whether there are several pages, the file size, a document type label and an
 * optional PDF/A hint.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Converters
{
    [ValueConversion(typeof(int), typeof(System.Windows.Size))]
    public class PageNumberToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter == null)
                {
                    // With no parameter the result is the number 0, not null, unlike the other
                    // early exits.
                    return 0;
                }

                var pageNumber = (int)value;
                if (!(parameter is DocumentViewerEx viewer) || viewer.Document == null)
                {
                    return null;
                }

                // Page numbers are one-based, and 0 is treated as the first page. A page outside
                // the range, or a value that is not an int, ends up in the catch and yields null.
                var page = viewer.Document.DocumentPaginator.GetPage(pageNumber == 0 ? 0 : pageNumber - 1);
                var width = page.Size.Width;
                var height = page.Size.Height;
                var hasSeveralPages = viewer.Document.DocumentPaginator.PageCount > 1;
                var currentFileSize = viewer.CurrentFileSize;
                // Uses the PDF/A conformance text when present, otherwise the document kind in
                // upper case, and null if neither is set.
                var type = (viewer.PdfAConformance ?? viewer.DocumentKind?.ToString().ToUpperInvariant());
                var hint = viewer.PdfAConformance == null
                    ? null
                    : string.Format(Resources.PdfAConformanceHint, viewer.PdfAConformance);
                return new
                {
                    p1 = width,
                    p2 = height,
                    p3 = pageNumber,
                    p4 = hasSeveralPages,
                    p5 = currentFileSize,
                    p6 = type,
                    p7 = hint
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
