/*
 * Markup-extension converter that turns a full row width into a column's maximum width by
 * reserving ResidualAreaMinWidth for the rest of the row. It gives 0 whenever the width does not
 * exceed the reserve or is not a usable double.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public class ColumnMaxWidthConverter : MarkupExtension, IValueConverter
    {
        private double _residualAreaMinWidth = 40;//data grid margins and scrollbar

        public double ResidualAreaMinWidth
        {
            get => _residualAreaMinWidth;
            set => _residualAreaMinWidth = value;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fullRowWidth = value as double?;
            // Non-double input, NaN and infinity give 0, as does a width below the reserve, e.g.
            // 30 with the default 40. A width of 300 gives 260.
            if (fullRowWidth == null || double.IsNaN(fullRowWidth.Value) || double.IsInfinity(fullRowWidth.Value) ||
                ResidualAreaMinWidth > fullRowWidth)
            {
                return 0;
            }

            return fullRowWidth - ResidualAreaMinWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
