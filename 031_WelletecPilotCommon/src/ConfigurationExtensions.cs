/*
 * Parses an attribute's configuration string and caches the result per attribute object. It
 * exposes typed views of that result for org-unit and date-time attributes, and derives a default
 * date from the date-time settings. All lookups share one weak table locked on itself, so the
 * parse runs at most once per attribute instance. An entry disappears once its attribute is
 * garbage-collected.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Common
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Keys are matched by reference, not by equality, and the table does not keep an attribute
        /// alive.
        /// </summary>
        private static readonly ConditionalWeakTable<INAttribute, AttributeConfiguration> ParsedConfigurations = new ConditionalWeakTable<INAttribute, AttributeConfiguration>();

        public static AttributeConfiguration ParsedConfiguration(this INAttribute attribute)
        {
            // The lock makes check-then-add atomic; without it two threads could both miss, and
            // the second Add would throw on the duplicate key.
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(attribute, out var configuration))
                    return configuration;

                configuration = new AttributeConfiguration(attribute.Configuration);
                ParsedConfigurations.Add(attribute, configuration);

                return configuration;
            }
        }

        public static bool TryGetOrgUnitConfiguration(this INAttribute attribute, out OrgUnitAttributeConfiguration value)
        {
            lock (ParsedConfigurations)
            {
                // Attributes of any other type return false without being parsed or cached.
                if (attribute.Type != MAttrType.attrOrgUnit)
                {
                    value = null;
                    return false;
                }

                if (ParsedConfigurations.TryGetValue(attribute, out var configuration))
                {
                    value = configuration.OrgUnitAttributeConfiguration;
                }
                else
                {
                    configuration = new AttributeConfiguration(attribute.Configuration);
                    ParsedConfigurations.Add(attribute, configuration);
                    value = configuration.OrgUnitAttributeConfiguration;
                }
                // True only when the parsed configuration carries an org-unit section.
                return value != null;
            }
        }

        public static bool TryGetDateTimeConfiguration(this INAttribute attribute, out DateTimeAttributeConfiguration value)
        {
            lock (ParsedConfigurations)
            {
                if (attribute.Type != MAttrType.attrDateTime)
                {
                    value = null;
                    return false;
                }

                if (ParsedConfigurations.TryGetValue(attribute, out var configuration))
                {
                    value = configuration.DateTimeAttributeConfiguration;
                }
                else
                {
                    configuration = new AttributeConfiguration(attribute.Configuration);
                    ParsedConfigurations.Add(attribute, configuration);
                    value = configuration?.DateTimeAttributeConfiguration;
                }
                return value != null;
            }
        }

        public static bool TryGetDefaultDateTimeAttributeValue(this INAttribute attribute, out DateTime resultDate)
        {
            if (attribute.TryGetDateTimeConfiguration(out var conf))
            {
                // Value and format must both be present, and the value must match the format
                // exactly in invariant culture. NoCurrentDateDefault leaves a time-only value on
                // 0001-01-01 rather than on today's date.
                if (!string.IsNullOrEmpty(conf.DefaultValue) && !string.IsNullOrEmpty(conf.DefaultValueFormat)
                    && DateTime.TryParseExact(conf.DefaultValue, conf.DefaultValueFormat, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var datetimeVal))
                {
                    // A time-only default such as "08:30" with format "HH:mm" and DefaultDaysCount
                    // 2 gives today at 08:30 plus 2 days.
                    if (datetimeVal.Date == DateTime.MinValue)
                    {
                        var today = DateTime.Now.Date;
                        today = today.Add(datetimeVal.TimeOfDay);
                        resultDate = today.AddDays(conf.DefaultDaysCount);
                    }
                    else
                        resultDate = datetimeVal;
                    return true;
                }
                // Without a parsable default, a positive day count alone gives the current moment,
                // time of day kept, plus that many days. A zero or negative count falls through to
                // false.
                if (conf.DefaultDaysCount > 0)
                {
                    var today = DateTime.Now;
                    resultDate = today.AddDays(conf.DefaultDaysCount);
                    return true;
                }
            }
            // MinValue with false means no default, including for attributes that are not
            // date-time.
            resultDate = DateTime.MinValue;
            return false;
        }
    }
}
