/*
 * Applies each attribute's configured format string to its value and returns a new dictionary.
 * Keys without a matching attribute or without a format keep their value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public class AttributeFormatter
    {
        public static IReadOnlyDictionary<string, DValue> Format(INType objectType, IReadOnlyDictionary<string, DValue> values)
        {
            var result = new Dictionary<string, DValue>();
            foreach (var value in values)
            {
                // Names match by exact, case-sensitive comparison.
                var attribute = objectType.Attributes.FirstOrDefault(a => a.Name.Equals(value.Key));
                result[value.Key] = attribute != null ? FormatAttribute(value.Value, attribute) : value.Value;
            }

            return result;
        }

        public static DValue FormatAttribute(DValue value, INAttribute attribute)
        {
            try
            {
                var config = attribute.ParsedConfiguration();
                var format = config.Format;
                if (string.IsNullOrEmpty(format))
                {
                    return value;
                }

                // The first filled slot wins, in the order double, date, int, string, decimal.
                // Only decimal uses the configured culture; the others use the current culture.
                // The result is the formatted string, converted to DValue.
                if (value.DoubleValue.HasValue)
                {
                    return string.Format(format, value.DoubleValue.Value);
                }

                if (value.DateValue.HasValue)
                {
                    return string.Format(format, value.DateValue.Value);
                }

                if (value.IntValue.HasValue)
                {
                    return string.Format(format, value.IntValue.Value);
                }

                if (value.StrValue != null)
                {
                    return string.Format(format, value.StrValue);
                }

                if (value.DecimalValue.HasValue)
                {
                    var cultureName = config.Culture;
                    var culture = !string.IsNullOrEmpty(cultureName) ? new CultureInfo(cultureName) : CultureInfo.CurrentUICulture;
                    return string.Format(culture, format, value.DecimalValue);
                }

                return value;
            }
            catch (FormatException)
            {
                // Any format mismatch is rethrown with the attribute name and raw value, without
                // the original exception as inner exception.
                throw new FormatException(string.Format("Incorrect attribute {0} format {1}", attribute.Name, value.Value));
            }
        }
    }
}
