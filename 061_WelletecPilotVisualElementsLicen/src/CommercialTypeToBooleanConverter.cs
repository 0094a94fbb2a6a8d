/*
 * Compares a bound CommercialType with the converter parameter for each option; writing true back
 * returns that parameter as the new value.
 */
using Welletec.Pilot.LicenseCoreShared;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElementsLicense
{
  public  class CommercialTypeToBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (CommercialType) value == (CommercialType) parameter;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // False yields Binding.DoNothing, so clearing one option leaves the source unchanged.
      return value.Equals(true) ? parameter : Binding.DoNothing;
    }
  }
}
