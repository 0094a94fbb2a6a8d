/*
 * Converts date attribute values to local time by building a new dictionary from the source, so
 * the source is never modified, and passing every non-date value through unchanged.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore.Extensions
{
    public static class NObjectExtensions
    {
        public static IReadOnlyDictionary<string, DValue> FixToLocalDateTimeAttributes(this IReadOnlyDictionary<string, DValue> sourceAttributes)
        {
            var fixedAttributes = new Dictionary<string, DValue>();

            foreach (var sourceAttribute in sourceAttributes)
            {
                var sourceValue = sourceAttribute.Value.DateValue;
                // Only entries whose DateValue is set are converted; other entries are copied as
                // they are.
                if (sourceValue != null)
                {
                    fixedAttributes.Add(sourceAttribute.Key, (DValue)sourceValue.Value.ToLocalDateTime());
                }
                else
                {
                    fixedAttributes.Add(sourceAttribute.Key, sourceAttribute.Value);
                }
            }

            return fixedAttributes;
        }

        /// <summary>
        /// DateTime.MaxValue is returned as is, so the local offset never shifts it away from
        /// MaxValue.
        /// </summary>
        public static DateTime ToLocalDateTime(this DateTime dateTime) =>
            dateTime == DateTime.MaxValue
                ? dateTime
                : dateTime.ToLocalTime();
    }
}
