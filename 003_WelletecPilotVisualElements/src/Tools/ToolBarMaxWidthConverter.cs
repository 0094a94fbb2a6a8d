/*
 * Gives a toolbar's maximum width as the bound width minus MinListViewWidth, keeping that much
 * room for the list view; as a markup extension it returns itself.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class ToolBarMaxWidthConverter : MarkupExtension, IValueConverter
    {
        private double _minListView = 40;

        public double MinListViewWidth
        {
            get { return _minListView; }
            set { _minListView = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var width = value as double?;

            // A null, non-double, NaN or infinite width, or one narrower than the reserve, gives
            // 0.0; with the default 40, width 200 gives 160 and width 30 gives 0.
            if (width == null || double.IsNaN(width.Value) || double.IsInfinity(width.Value) || MinListViewWidth > width)
            {
                return 0.0;
            }

            return width - MinListViewWidth;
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
