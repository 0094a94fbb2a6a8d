/*
 * Binding converter that gives a toolbar's maximum width as the available width minus a minimum
 * reserved for a list view, 200 by default. ProvideValue returns the instance itself so XAML can
 * use it as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Controls
{
    internal class ToolBarMaxWidthConverter : MarkupExtension, IValueConverter
    {
        private double _minListView = 200;

        public double MinListViewWidth
        {
            get { return _minListView; }
            set { _minListView = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var maxWidth = value as double?;
            // A width that is missing, NaN, infinite or smaller than the reserve gives 0; e.g. 500
            // gives 300 with the default reserve.
            if (maxWidth == null || double.IsNaN(maxWidth.Value) || double.IsInfinity(maxWidth.Value) || MinListViewWidth >maxWidth)
            {
                return 0.0;

            }
            return maxWidth - MinListViewWidth;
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
