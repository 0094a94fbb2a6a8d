using System;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Date-time attribute configuration, read from attributes of the root element:
    /// &lt;Attr AutoFill="OnFocus" UseExtendedDateTimeEditor="true" ShowDaysEditor="true"
    /// ShowTimeEditor="false" AllowPastDates="false" /&gt;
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
        /// Null or empty text gives the defaults. Malformed XML, an unknown AutoFill name or a
        /// non-boolean flag throws.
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
            return config;
        }

        private static bool? GetBool(XElement root, string name)
        {
            var attribute = root.GetAttributeIgnoreCase(name);
            return attribute == null ? (bool?)null : bool.Parse(attribute.Value);
        }
    }
}
