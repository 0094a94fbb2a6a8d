/*
 * Caches the AttributeConfiguration parsed from each attribute's Configuration, so each attribute
 * instance is parsed at most once while it is alive.
 */
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// ConditionalWeakTable keys by reference and does not keep the attribute alive; its entry
        /// goes away when the attribute is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<INAttribute, AttributeConfiguration> ParsedConfigurations =
            new ConditionalWeakTable<INAttribute, AttributeConfiguration>();

        public static AttributeConfiguration ParsedConfiguration(this INAttribute attribute)
        {
            // The lock makes the look-up and the Add one step. Without it, two threads could both
            // miss, and the second Add would throw for a duplicate key.
            lock (ParsedConfigurations)
            {
                AttributeConfiguration configuration;
                if (ParsedConfigurations.TryGetValue(attribute, out configuration)) return configuration;

                configuration = new AttributeConfiguration(attribute.Configuration);
                ParsedConfigurations.Add(attribute, configuration);

                return configuration;
            }
        }
    }
}
