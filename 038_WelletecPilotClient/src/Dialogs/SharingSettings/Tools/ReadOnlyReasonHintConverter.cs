/*
 * WPF one-way converter from a ReadOnlyReason to its tooltip text. ProvideValue returns the
 * instance, so XAML can use it inline without declaring a resource.
 */
using System;
using System.Windows.Markup;
using System.Globalization;
using Welletec.Pilot.Client.Properties;
using System.Windows.Data;
using Welletec.Pilot.Client.SharingSettings;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.Tools
{
    class ReadOnlyReasonHintConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed ReadOnlyReason, because the unboxing cast accepts nothing
            // else.
            var reason = (ReadOnlyReason)value;
            return ConvertReason(reason);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Static so code outside bindings can get the same text. Any reason not listed gives null,
        /// which means no tooltip.
        /// </summary>
        public static string ConvertReason(ReadOnlyReason reason)
        {
            switch (reason)
            {
                case ReadOnlyReason.NoShareAccess:
                    return Resources.NoShareAccessTooltip;
                case ReadOnlyReason.RejectedObjectsSelected:
                    return Resources.RejectedByServerRecordToolTip;
                case ReadOnlyReason.MovedToRecycleBinObjectsSelected:
                    return Resources.ObjectInRecycleBinRecordToolTip;
                default:
                    return null;
            }
        }
    }
}
