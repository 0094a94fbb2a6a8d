/*
 * Builds a one-line summary of print settings for WPF bindings, with one "text; " segment for each
 * active option. The class is also a markup extension that returns itself, so XAML can use it
 * inline. The binding Convert hands off to the static Convert, which reads an IPrintable. A null
 * value, a non-IPrintable value or a thrown exception gives an empty string, and converting back
 * is not supported.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;

namespace Welletec.Pilot.Client.BatchPrinting
{
    public class PrintSettingsConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string Convert(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                var settings = value as IPrintable;
                if (settings == null)
                {
                    return string.Empty;
                }
                var b = new StringBuilder();
                // The page size segment needs both a queue and its user ticket, and is skipped
                // when either is null.
                if (settings.CurrentPrintQueue != null && settings.CurrentPrintQueue.UserPrintTicket != null)
                {
                    b.AppendFormat(
                        "{0}; ",
                        GetPrinterPageSize(settings.CurrentPrintQueue.UserPrintTicket.PageMediaSize));
                }
                // These flags are nullable, so only an explicit true adds a segment, while null
                // and false are skipped alike.
                if (settings.NeedFitToPaper != null && settings.NeedFitToPaper.Value)
                {
                    b.AppendFormat("{0}; ", XpsRender.LocalizationResources.Fit);
                }
                if (settings.NeedAutoRotateAndCenter != null && settings.NeedAutoRotateAndCenter.Value)
                {
                    b.AppendFormat("{0}; ", XpsRender.LocalizationResources.Rotate);
                }
                if (settings.NeedAutoSelectPaperSource != null && settings.NeedAutoSelectPaperSource.Value)
                {
                    b.AppendFormat("{0}; ", XpsRender.LocalizationResources.AutoPaperSource);
                }
                if (settings.NeedPrintAsImage != null && settings.NeedPrintAsImage.Value)
                {
                    b.AppendFormat(
                        CultureInfo.CurrentCulture,
                        "{0} ({1} {2}); ",
                        XpsRender.LocalizationResources.AsImage,
                        XpsRender.LocalizationResources.Quality,
                        settings.SelectedQuality);
                }
                // A single copy is the default, so the copy segment appears only for two or more
                // copies.
                if (settings.CopyCount > 1)
                {
                    b.AppendFormat("{0} {1}; ", XpsRender.LocalizationResources.Copies, settings.CopyCount);
                }
                // A range equal to the full "1-N" is left out: with PageCount 12, "1-12" is
                // skipped while "2-5" adds a Pages segment. A PageCount of 0 also skips it.
                if (settings.UserPageRange != "1-" + settings.PageCount && settings.PageCount != 0)
                {
                    b.AppendFormat("{0} {1}; ", XpsRender.LocalizationResources.Pages, settings.UserPageRange);
                }
                return b.ToString();
            }
            catch
            {
                // A failure drops the whole summary rather than returning a partial one.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns either a formatted size string or the PageMediaSizeName enum itself, which
        /// AppendFormat writes by its name.
        /// </summary>
        private static object GetPrinterPageSize(PageMediaSize pageMediaSize)
        {
            if (pageMediaSize.PageMediaSizeName.Equals(PageMediaSizeName.Unknown))
            {
                // An Unknown size with both dimensions is shown as its width and height passed
                // through FromDpiToMm, and with a missing dimension it falls through to the
                // Unknown name.
                if (pageMediaSize.Width != null && pageMediaSize.Height != null)
                {
                    return string.Format(
                        XpsRender.LocalizationResources.PageSizeStringFormat,
                        XpsRender.Converters.MillimetreConverter.FromDpiToMm((double)pageMediaSize.Width.Value),
                        XpsRender.Converters.MillimetreConverter.FromDpiToMm((double)pageMediaSize.Height.Value));
                }
            }
            return pageMediaSize.PageMediaSizeName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning this makes the XAML markup use the extension itself as the converter.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
