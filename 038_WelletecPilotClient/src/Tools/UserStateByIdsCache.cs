/*
 * Caches, per metadata instance, a dictionary of its user states keyed by Id, built on first
 * request. ConditionalWeakTable ties each dictionary's lifetime to its metadata object, so a new
 * metadata instance gets a fresh dictionary and the old one can be collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tools
{
    public static class UserStateByIdsCache
    {
        private static readonly ConditionalWeakTable<INMetadata, Dictionary<Guid, INUserState>> UserStatesByIdsCache =
            new ConditionalWeakTable<INMetadata, Dictionary<Guid, INUserState>>();

        public static IReadOnlyDictionary<Guid, INUserState> GetUserStates(INMetadata metadata)
        {
            if (UserStatesByIdsCache.TryGetValue(metadata, out var dictionary))
            {
                return dictionary;
            }

            var value = metadata.UserStates.ToDictionary(x => x.Id, x => x);
            
            UserStatesByIdsCache.Add(metadata, value);
            return value;
        }
    }
}
