using log4net;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Calendar configuration, read from a child Calendar element
    /// whose Color attribute holds the widget color.
    /// </summary>
    public class CalendarConfiguration
    {
        /// <summary>
        /// Gets the widget color
        /// </summary>
        public string Color { get; private set; }

        /// <summary>
        /// Parses the xml configuration into a <see cref="CalendarConfiguration"/> object.
        /// </summary>
        public static CalendarConfiguration Parse(string configuration, ILog logger)
        {
            // A null or empty configuration, or text that fails to parse, gives null and not an
            // empty configuration.
            if (string.IsNullOrEmpty(configuration)) return null;
            XElement xml;
            try { xml = XElement.Parse(configuration); }
            catch { return null; }

            // Only direct children are searched, and names match case-insensitively; when several
            // match, the first one wins.
            var root = xml.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("Calendar", StringComparison.InvariantCultureIgnoreCase));

            return ProcessElements(root, logger);
        }

        private static CalendarConfiguration ProcessElements(XElement rootElement, ILog logger)
        {
            var calendarConfiguration = new CalendarConfiguration();
            // Well-formed xml without a Calendar child gives a configuration whose Color is null,
            // not a null result.
            if (rootElement == null)
                return calendarConfiguration;

            calendarConfiguration.Color = GetAttribute(rootElement, "Color");

            return calendarConfiguration;
        }

        private static string GetAttribute(XElement element, string name)
        {
            var attr = element.GetAttributeIgnoreCase(name);
            // A missing attribute gives null for the color.
            return attr?.Value;
        }
    }
}
