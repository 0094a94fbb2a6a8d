/*
 * Parses each type's configuration string into a TypeConfiguration once per INType object and
 * caches it, so repeated lookups share one parsed result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
namespace Welletec.Pilot.Common
{
    public static class TypeConfigurationExtensions
    {
        /// <summary>
        /// Entries are keyed by object reference and do not keep the INType alive, so a cached
        /// parse is dropped once its type is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<INType, TypeConfiguration> ParsedConfigurations = new ConditionalWeakTable<INType, TypeConfiguration>();

        public static TypeConfiguration ParsedConfiguration(this INType type)
        {
            // The lock makes the check-then-Add atomic, because ConditionalWeakTable.Add throws if
            // two threads add the same key.
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type, out var configuration))
                {
                    return configuration;
                }

                // After this, later changes to type.Configuration on the same object are not
                // re-parsed.
                configuration = new TypeConfiguration(type.Configuration);
                ParsedConfigurations.Add(type, configuration);
                return configuration;
            }
        }

        public static bool TryGetVersionsLimitConfigurations(this INType type, out IEnumerable<VersionsLimitTypeConfiguration> value)
        {
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type, out var configuration))
                {
                    value = configuration.VersionsLimitTypeConfigurations;
                }
                else
                {
                    configuration = new TypeConfiguration(type.Configuration);
                    ParsedConfigurations.Add(type, configuration);
                    value = configuration.VersionsLimitTypeConfigurations;
                }
                // Returns false for an empty list, yet value is still assigned.
                return value.Any();
            }
        }
    }
}
