/*
 * Computes an item's usable width as its declared width minus left and right margins, never below
 * the minimum width: 300 with margins 10 and 10 and minimum 120 gives 280, while 100 gives 80,
 * raised to 120.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Converters
{
    internal class WidthMarginDeductionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double itemDeclaredWidth = (double) values[0];
            
            var itemMargin = (Thickness) values[1];

            double itemMinWidth = (double) values[2];

            double width = itemDeclaredWidth - itemMargin.Left - itemMargin.Right;
            return Math.Max(width, itemMinWidth);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
