/*
 * Computes a width for a WPF multi-binding from four bound values: the control's actual width, its
 * right padding, the summed column widths and a compact-tabs flag. As a MarkupExtension it can be
 * used directly in XAML and returns itself as the converter. Conversion works in one direction
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class ColumnMaxWidthConverter : MarkupExtension, IMultiValueConverter
    {
        public double CompactTabControlWidth { get; set; } = 40;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0]: ItemsControl.ActualWidth
            // values[1]: ItemsControl.Padding.Right
            // values[2]: Sum of existing Column.Width values
            // values[3]: WindowContextMenu.ShowCompactTabs

            double? mainWidth = values[0] as double?;
            double? mainPadding = values[1] as double?;
            double? columnsWidth = values[2] as double?;
            bool? isCompactButtonVisible = values[3] as bool?;


            // Only an explicit false returns the fixed compact width; both null and true go on to
            // the calculation.
            if (isCompactButtonVisible == false)
            {
                return CompactTabControlWidth;
            }

            // Check for invalid statements
            if (!IsValidWidth(mainWidth) || !IsValidWidth(mainPadding) || !IsValidWidth(columnsWidth))
            {
                return 0.0;
            }

            // For example, width 500, padding 10, columns 300 and compact 40 give 150. If the sum
            // is larger than the width, 0 is returned instead of a negative value.
            if (mainPadding + columnsWidth + CompactTabControlWidth > mainWidth)
            {
                return 0.0;
            }

            // Calculate available width for the last column
            return mainWidth - mainPadding - columnsWidth - CompactTabControlWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private bool IsValidWidth(double? width)
        {
            return width is double actualWidth
                   && !double.IsNaN(actualWidth)
                   && !double.IsInfinity(actualWidth);
        }
    }
}
