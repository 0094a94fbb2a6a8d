/*
 * Caches TypeConfiguration objects parsed from a type's Configuration, keyed by type Id in one
 * process-wide dictionary. Every access holds a lock on it, and Reset empties it so the next
 * lookup parses again.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses.Configuration;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;

namespace Welletec.Pilot.BimViewer.Data
{
    public static class TypeConfigurationExtensions
    {
        /// <summary>
        /// Keyed only by Id, so a type whose Configuration changes under the same Id keeps its old
        /// parse until Reset is called.
        /// </summary>
        private static readonly ConcurrentDictionary<int, TypeConfiguration> ParsedConfigurations =  new ConcurrentDictionary<int, TypeConfiguration>();

        public static TypeConfiguration ParsedConfiguration(this IType type)
        {
            // The lock makes check-then-insert atomic, so each Id is parsed at most once between
            // resets even with concurrent callers.
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type.Id, out var typeConfiguration))
                    return typeConfiguration;

                typeConfiguration = new TypeConfiguration(type.Configuration);
                ParsedConfigurations[type.Id] = typeConfiguration;
                return typeConfiguration;
            }
        }

        /// <summary>
        /// Always assigns value, from the cache or from a fresh parse that is also cached, and
        /// returns true only when it contains at least one entry.
        /// </summary>
        public static bool TryGetVersionsLimitConfigurations(this IType type,
            out IEnumerable<VersionsLimitTypeConfiguration> value)
        {
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type.Id, out var typeConfiguration))
                {
                    value = typeConfiguration.VersionsLimitTypeConfigurations;
                }
                else
                {
                    typeConfiguration = new TypeConfiguration(type.Configuration);
                    ParsedConfigurations[type.Id] = typeConfiguration;
                    value = typeConfiguration.VersionsLimitTypeConfigurations;
                }

                return value.Any();
            }
        }

        public static void Reset()
        {
            lock (ParsedConfigurations)
                ParsedConfigurations.Clear();
        }
    }
}
