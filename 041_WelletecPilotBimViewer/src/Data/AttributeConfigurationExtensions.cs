/*
 * Extensions on IAttribute that turn its Configuration text into an AttributeConfiguration and
 * read the ExcludeFromSearch flag from that parsed result.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    public static class AttributeConfigurationExtensions
    {
        /// <summary>
        /// The attribute's parsed configuration; an empty configuration gives the shared empty one.
        /// </summary>
        public static AttributeConfiguration ParsedConfiguration(this IAttribute attribute)
        {
            if (string.IsNullOrEmpty(attribute.Configuration))
                return AttributeConfiguration.Empty;

            // Each call parses the text anew; nothing is cached, so repeated flag reads repeat the
            // parse.
            return new AttributeConfiguration(attribute.Configuration);
        }

        public static bool GetExcludeFromSearch(this IAttribute attribute)
        {
            return attribute.ParsedConfiguration().ExcludeFromSearch;
        }
    }
}
