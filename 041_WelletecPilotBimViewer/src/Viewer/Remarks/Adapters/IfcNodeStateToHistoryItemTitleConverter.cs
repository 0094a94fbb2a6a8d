/*
 * WPF value converter that is also a XAML markup extension and turns an IfcNodeState into a
 * localized history item heading. Added and Removed get their own headings, every other state
 * falls back to the modified heading, and input that is not an IfcNodeState yields null.
 * Converting back is not supported.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Properties;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    internal class IfcNodeStateToHistoryItemTitleConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets the markup extension be used directly as the converter
            // instance in a binding.
            return this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IfcNodeState state))
            {
                return null;
            }
            switch (state)
            {
                case IfcNodeState.Added:
                    return Resources.BImObjectAddedHeader;
                case IfcNodeState.Removed:
                    return Resources.BImObjectDeletedHeader;
                default:
                    return Resources.BImObjectModifiedHeader;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
