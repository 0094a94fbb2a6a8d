/*
 * Builds a one-line summary of print settings from an IPrintable, with "; " after each part. The
 * parts are page size, enabled options, copies above one and a partial page range. It works as an
 * IValueConverter, as a static helper, and as a XAML markup extension that supplies itself.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Converters
{
    public class PrintSettingsConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string Convert(object value)
        {
            // Null input, or any object that is not an IPrintable, gives an empty summary.
            if (value == null)
            {
                return string.Empty;
            }

            var settings = value as IPrintable;

            if (settings == null)
            {
                return string.Empty;
            }

            try
            {
                var strBuilder = new StringBuilder();

                if (settings.CurrentPrintQueue?.UserPrintTicket != null)
                {
                    strBuilder.AppendFormat("{0}; ", GetPrinterPageSize(settings.CurrentPrintQueue.UserPrintTicket.PageMediaSize));
                }
                
                // Each nullable option is listed only when it is true; null and false are both
                // left out.
                if (settings.NeedFitToPaper != null)
                {
                    if ((bool)settings.NeedFitToPaper)
                    {
                        strBuilder.AppendFormat("{0}; ", Resources.Fit);
                    }
                }

                if (settings.NeedAutoRotateAndCenter != null)
                {
                    if ((bool)settings.NeedAutoRotateAndCenter)
                    {
                        strBuilder.AppendFormat("{0}; ", Resources.Rotate);
                    }
                }

                if (settings.NeedAutoSelectPaperSource != null)
                {
                    if ((bool)settings.NeedAutoSelectPaperSource)
                    {
                        strBuilder.AppendFormat("{0}; ", Resources.AutoPaperSource);
                    }
                }

                if (settings.NeedPrintAsImage != null)
                {
                    if ((bool)settings.NeedPrintAsImage)
                    {
                        strBuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} ({1} {2}); ", Resources.AsImage, Resources.Quality, settings.SelectedQuality);
                    }
                }

                if (settings.CopyCount > 1)
                {
                    strBuilder.AppendFormat("{0} {1}; ", Resources.Copies, settings.CopyCount);
                }

                // The range is omitted when it equals the full span, for example "1-5" with
                // PageCount 5, or when PageCount is 0. Otherwise, for example "2-3" appears as the
                // Pages label followed by 2-3.
                if (settings.UserPageRange != "1-" + settings.PageCount && settings.PageCount != 0)
                {
                    strBuilder.AppendFormat("{0} {1}; ", Resources.Pages, settings.UserPageRange);
                }

                return strBuilder.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning the instance lets XAML use this class inline as a converter without declaring
        /// it as a resource.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// A named media size is returned as its enum value. An unknown size with both dimensions
        /// becomes a millimetre string built from the Width and Height values. An unknown size
        /// lacking either dimension falls back to the Unknown name.
        /// </summary>
        private static object GetPrinterPageSize(System.Printing.PageMediaSize pageMediaSize)
        {
            return pageMediaSize.PageMediaSizeName.Equals(System.Printing.PageMediaSizeName.Unknown)
                ? pageMediaSize.Width.HasValue && pageMediaSize.Height.HasValue
                    ? string.Format(Resources.PageSizeStringFormat, MillimetreConverter.FromDpiToMm(pageMediaSize.Width.Value),
                        MillimetreConverter.FromDpiToMm(pageMediaSize.Height.Value))
                    : (object)pageMediaSize.PageMediaSizeName
                : pageMediaSize.PageMediaSizeName;
        }
    }
}
