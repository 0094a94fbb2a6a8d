/*
 * XAML converter that turns a count of lines into a pixel height. Because ProvideValue returns the
 * converter itself, it can be declared inline in markup with its two properties set there.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools
{
    public class OrgUnitItemHeightConverter: MarkupExtension, IValueConverter
    {
        public int SupplementLinesCount { get; set; }
        public int IndentsHeight { get; set; } = 12;

        /// <summary>
        /// Every line, whether from the bound count or the supplement count, adds this many units.
        /// </summary>
        private static int LineHeight = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bound value that is not a boxed int throws InvalidCastException. For example, 3
            // lines with SupplementLinesCount 1 and the default IndentsHeight give 12 + (3 + 1) *
            // 16 = 76.
            int listCount = (int)value; 
            return IndentsHeight + (listCount + SupplementLinesCount) * LineHeight;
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
