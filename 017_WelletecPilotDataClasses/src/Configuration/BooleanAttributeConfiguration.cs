using System.Xml.Linq;
using System.Xml;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    /// Boolean attribute configuration, read from xml of the form:
    /// <List DefaultValue="false"/>
    /// </summary>
    public class BooleanAttributeConfiguration
    {
        /// <summary>
        /// The constructor is private, so instances come only from Parse or Default.
        /// </summary>
        BooleanAttributeConfiguration()
        {
            
        }
        /// <summary>
        /// Default Value
        /// </summary>
        public bool DefaultValue { get; set; }

        /// <summary>
        /// Parses the xml configuration into a <see cref="BooleanAttributeConfiguration"/> object.
        /// </summary>
        public static BooleanAttributeConfiguration Parse(string configuration)
        {
            try
            {
                // A missing configuration gives the default, where DefaultValue is false.
                if (configuration == null)
                    return Default;
                var element = XElement.Parse(configuration);
                var attribute = element.GetAttributeIgnoreCase(nameof(DefaultValue));
                var config = new BooleanAttributeConfiguration
                {
                    DefaultValue = attribute != null && bool.Parse(attribute.Value)
                };
                return config;
            }
            catch (XmlException)
            {
                // Malformed xml falls back to the default instead of failing.
                return Default;
            }
        }
        /// <summary>
        /// Gets default values for <see cref="BooleanAttributeConfiguration"/>.
        /// </summary>
        public static BooleanAttributeConfiguration Default => new BooleanAttributeConfiguration();
    }
}
