/*
 * Parses an INType's Configuration into a TypeConfiguration once per INType object and caches it
 * in a ConditionalWeakTable. Entries in that table go away when the INType object is collected.
 * Both methods check and fill the table under one lock, so Add never meets an existing key. The
 * cache is keyed by object identity, so a type object whose Configuration later changes keeps its
 * first parse.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Common
{
    public static class TypeConfigurationExtensions
    {
        private static readonly ConditionalWeakTable<INType, TypeConfiguration> ParsedConfigurations;

        static TypeConfigurationExtensions()
        {
            ParsedConfigurations = new ConditionalWeakTable<INType, TypeConfiguration>();
        }

        public static TypeConfiguration ParsedConfiguration(this INType type)
        {
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type, out var result))
                    return result;
                result = new TypeConfiguration(type.Configuration);
                ParsedConfigurations.Add(type, result);
                return result;
            }
        }

        public static bool TryGetVersionsLimitConfigurations(this INType type,
            out IEnumerable<VersionsLimitTypeConfiguration> value)
        {
            lock (ParsedConfigurations)
            {
                if (ParsedConfigurations.TryGetValue(type, out var conf))
                {
                    value = conf.VersionsLimitTypeConfigurations;
                }
                else
                {
                    conf = new TypeConfiguration(type.Configuration);
                    ParsedConfigurations.Add(type, conf);
                    value = conf.VersionsLimitTypeConfigurations;
                }

                // Returns true only if at least one versions-limit entry exists; value is set
                // either way.
                return value.Any();
            }
        }
    }
}
