/*
 * Computes a maximum height from two bound values, a tab height and whether the toolbar is shown,
 * by subtracting MinHeight, or AltMinHeight when the toolbar flag is false; as a markup extension
 * it returns itself so XAML can create it inline.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class MaxHeightConverter : MarkupExtension, IMultiValueConverter
    {
        private double _minHeight = 40; 
        private double _altMinHeight = 0;

        public double MinHeight
        {
            get { return _minHeight; }
            set { _minHeight = value; }
        }

        public double AltMinHeight
        {
            get { return _altMinHeight; }
            set { _altMinHeight = value; }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required; a value of another type becomes null through the
            // as casts.
            var tabHeight = values[0] as double?;
            var showToolbar = values[1] as bool?;

            // A missing, NaN or infinite height, or one below MinHeight, means no limit; this
            // check uses MinHeight even when AltMinHeight is the one subtracted.
            if (tabHeight == null || double.IsNaN(tabHeight.Value) || double.IsInfinity(tabHeight.Value) || MinHeight > tabHeight)
            {
                return double.PositiveInfinity;
            }

            var subMinHeight = MinHeight;

            // A null toolbar flag is treated like a shown toolbar and keeps MinHeight.
            if (showToolbar != null && !showToolbar.Value)
            {
                subMinHeight = AltMinHeight;
            }

            var height = tabHeight - subMinHeight;

            // With the defaults, tab height 300 gives 260 with the toolbar shown and 300 with it
            // hidden; tab height exactly 40 with the toolbar shown gives 0, so the whole 40 is
            // returned.
            if (height > 0)
            {
                return height;
            }
            return tabHeight;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
