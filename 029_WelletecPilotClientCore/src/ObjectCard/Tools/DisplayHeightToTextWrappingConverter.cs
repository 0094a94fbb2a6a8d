/*
 * Maps an int display height to text wrapping: values above 1 give Wrap, so 2 wraps, while 1 or 0
 * give NoWrap.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class DisplayHeightToTextWrappingConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value > 1 ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }
    }
}
