/*
 * Turns signature display parameters into a three-state value for bindings. It returns false when
 * the value is missing, is not SignatureDisplayParams, or is unsigned. It returns null when the
 * value is signed but the check result is not Valid, and true when it is signed and Valid.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.XpsRender.Signatures
{
    [ValueConversion(typeof(SignatureDisplayParams), typeof(bool?))]
    public class SignatureToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;

            if (!(value is SignatureDisplayParams))
                return false;

            var displayParams = (SignatureDisplayParams)value;
            if (!displayParams.IsSigned) return false;

            if (displayParams.IsValid != SignatureCheckResult.Valid) return null;

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
