/*
 * Parses an attribute's configuration string once and caches the result. Typed views of it are
 * exposed for org-unit and date-time attributes, and a default date is derived from the date-time
 * settings.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Common
{
    public static class AttributeConfigurationExtensions
    {
        /// <summary>
        /// ConditionalWeakTable keys by reference, so equal strings held as separate instances are
        /// parsed separately, and an entry drops out once its key string is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<string, AttributeConfiguration> ParsedConfigurations = new ConditionalWeakTable<string, AttributeConfiguration>();

        public static AttributeConfiguration ParsedConfiguration(this INAttribute attribute)
        {
            // The lock keeps two threads from both missing the lookup and then calling Add with
            // the same key, which would throw.
            lock (ParsedConfigurations)
            {
                if (string.IsNullOrEmpty(attribute.Configuration))
                    return AttributeConfiguration.Empty;

                if (ParsedConfigurations.TryGetValue(attribute.Configuration, out AttributeConfiguration existedConfig))
                    return existedConfig;

                var newConfig = new AttributeConfiguration(attribute.Configuration);
                ParsedConfigurations.Add(attribute.Configuration, newConfig);
                return newConfig;
            }
        }

        public static bool TryGetOrgUnitConfiguration(this INAttribute attribute, out OrgUnitAttributeConfiguration value)
        {
            if (attribute.Type != MAttrType.OrgUnit)
            {
                value = null;
                return false;
            }

            var config = attribute.ParsedConfiguration();
            value = config.OrgUnitAttributeConfiguration;
            return value != null;
        }
        public static bool TryGetDateTimeConfiguration(this INAttribute attribute, out DateTimeAttributeConfiguration value)
        {
            if (attribute.Type != MAttrType.DateTime)
            {
                value = null;
                return false;
            }

            var config = attribute.ParsedConfiguration();
            value = config.DateTimeAttributeConfiguration;
            return value != null;
        }

        public static bool TryGetDefaultDateTimeAttributeValue(this INAttribute attribute, out DateTime resultDate)
        {
            if (attribute.TryGetDateTimeConfiguration(out var value) &&
                !string.IsNullOrEmpty(value.DefaultValue) &&
                !string.IsNullOrEmpty(value.DefaultValueFormat) &&
                DateTime.TryParseExact(value.DefaultValue, value.DefaultValueFormat, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var date))
            {
                // NoCurrentDateDefault leaves the date at 0001-01-01 when the format has only a
                // time. For format HH:mm, value 09:30 and DefaultDaysCount 2, this gives the day
                // after tomorrow at 09:30; a value with a full date is returned as is.
                resultDate = date.Date == DateTime.MinValue
                    ? DateTime.Now.Date.Add(date.TimeOfDay)
                        .AddDays(value.DefaultDaysCount)
                    : date;
                return true;
            }

            // default date generation
            if (attribute.TryGetDateTimeConfiguration(out var configuration) && configuration.DefaultDaysCount > 0)
            {
                resultDate = DateTime.Now.AddDays(configuration.DefaultDaysCount);
                return true;
            }

            resultDate = DateTime.MinValue;
            return false;
        }
    }
}
