/*
 * Converts back by taking Configuration from a NumeratorInfo, and any other value or null yields
 * null; forward conversion is left to the base class.
 */
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    public class NumeratorValueConverter : BaseValueConverter
    {
        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as NumeratorInfo)?.Configuration;
        }
    }
}
