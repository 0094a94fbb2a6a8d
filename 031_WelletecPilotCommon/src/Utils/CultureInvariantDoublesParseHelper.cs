using System.Globalization;

namespace Welletec.Pilot.Common.Utils
{
    public static class CultureInvariantDoublesParseHelper
    {
        public static bool TryParseDouble(string value, out double result)
        {
            // Tries the current culture without group separators first, then US English, then
            // invariant, then the current culture with group separators; the first that parses wins.
            if (!double.TryParse(value, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out result) &&
                !double.TryParse(value, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out result) &&
                !double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result) &&
                !double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
                return false;

            // NaN is reported as a successful parse with result zero.
            if (double.IsNaN(result))
                result = 0;
            return true;
        }
    }
}
