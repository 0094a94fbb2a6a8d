using System;
using System.Globalization;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Date-time attribute configuration, read from attributes of the root element:
    /// &lt;Attr AutoFill="OnFocus" UseExtendedDateTimeEditor="true" ShowDaysEditor="true"
    /// ShowTimeEditor="false" AllowPastDates="false" DefaultValue="09:30" DefaultValueFormat="HH:mm"
    /// DefaultDaysCount="2" /&gt;
    /// </summary>
    public class DateTimeAttributeConfiguration
    {
        /// <summary>
        /// The constructor is private, so instances come only from Parse.
        /// </summary>
        private DateTimeAttributeConfiguration()
        {
        }

        /// <summary>
        /// Disabled unless set.
        /// </summary>
        public AttributeAutoFill AutoFill { get; private set; } = AttributeAutoFill.Disabled;

        public bool UseExtendedDateTimeEditor { get; private set; }

        /// <summary>
        /// Null when not set; callers read null as true.
        /// </summary>
        public bool? ShowDaysEditor { get; private set; }

        public bool? ShowTimeEditor { get; private set; }

        public bool? AllowPastDates { get; private set; }

        /// <summary>
        /// Default value text, read with DefaultValueFormat; null when not set.
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        /// Exact format of DefaultValue (invariant culture); null when not set.
        /// </summary>
        public string DefaultValueFormat { get; private set; }

        /// <summary>
        /// Days added to today for the default value; 0 when not set.
        /// </summary>
        public int DefaultDaysCount { get; private set; }

        /// <summary>
        /// Null or empty text gives the defaults. Malformed XML, an unknown AutoFill name, a
        /// non-boolean flag or a non-integer DefaultDaysCount throws.
        /// </summary>
        public static DateTimeAttributeConfiguration Parse(string configuration)
        {
            var config = new DateTimeAttributeConfiguration();
            if (string.IsNullOrEmpty(configuration))
                return config;

            var root = XElement.Parse(configuration);
            var autoFill = root.GetAttributeIgnoreCase(nameof(AutoFill));
            if (autoFill != null)
                config.AutoFill = (AttributeAutoFill)Enum.Parse(typeof(AttributeAutoFill), autoFill.Value, true);
            config.UseExtendedDateTimeEditor = GetBool(root, nameof(UseExtendedDateTimeEditor)) ?? false;
            config.ShowDaysEditor = GetBool(root, nameof(ShowDaysEditor));
            config.ShowTimeEditor = GetBool(root, nameof(ShowTimeEditor));
            config.AllowPastDates = GetBool(root, nameof(AllowPastDates));
            config.DefaultValue = root.GetAttributeIgnoreCase(nameof(DefaultValue))?.Value;
            config.DefaultValueFormat = root.GetAttributeIgnoreCase(nameof(DefaultValueFormat))?.Value;
            var defaultDaysCount = root.GetAttributeIgnoreCase(nameof(DefaultDaysCount));
            if (defaultDaysCount != null)
                config.DefaultDaysCount = int.Parse(defaultDaysCount.Value, CultureInfo.InvariantCulture);
            return config;
        }

        private static bool? GetBool(XElement root, string name)
        {
            var attribute = root.GetAttributeIgnoreCase(name);
            return attribute == null ? null : bool.Parse(attribute.Value);
        }
    }
}
