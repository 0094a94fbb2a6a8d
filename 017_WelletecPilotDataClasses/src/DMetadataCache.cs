/*
 * Shrinks DMetadata for protobuf serialization by pooling repeated icons and configuration
 * strings. PrepareBeforeSerialize gathers each distinct icon (compared by content), type
 * configuration and attribute configuration into lists. It records by index which type, user state
 * or attribute used which entry, then attaches the result as metadata.Cache. ApplyAfterDeserialize
 * walks those index records and writes the pooled values back. The records point into
 * metadata.Types, UserStates and each type's Attributes by position, so those lists must keep the
 * same order and length between the two calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public sealed class DMetadataCache
    {
        /// <summary>
        /// All lists start empty and the properties have no setters, so they are never null and are
        /// filled in place.
        /// </summary>
        public DMetadataCache()
        {
            Icons = new List<byte[]>();
            TypeConfigurations = new List<string>();
            AttributeConfigurations = new List<string>();
            TypeIconUsages = new List<TypeIconUsage>();
            UserStateIconUsages = new List<UserStateIconUsage>();
            TypeConfigurationUsages = new List<TypeConfigurationUsage>();
            AttributeConfigurationUsages = new List<AttributeConfigurationUsage>();
        }

        [ProtoMember(1)]
        public List<byte[]> Icons { get; }

        [ProtoMember(2)]
        public List<string> TypeConfigurations { get; }

        [ProtoMember(3)]
        public List<string> AttributeConfigurations { get; }

        [ProtoMember(4)]
        public List<TypeIconUsage> TypeIconUsages { get; }

        [ProtoMember(5)]
        public List<UserStateIconUsage> UserStateIconUsages { get; }

        [ProtoMember(6)]
        public List<TypeConfigurationUsage> TypeConfigurationUsages { get; }

        [ProtoMember(7)]
        public List<AttributeConfigurationUsage> AttributeConfigurationUsages { get; }

        public static void PrepareBeforeSerialize(DMetadata metadata)
        {
            var cache = new DMetadataCache();
            // A byte[] compares by reference by default; this comparer makes two arrays holding
            // the same bytes share one slot.
            var icons = new Dictionary<byte[], int>(new ByteArrayComparer());
            var typeConfigurations = new Dictionary<string, int>();
            var attributeConfigurations = new Dictionary<string, int>();
            
            for (int i = 0; i < metadata.Types.Count; i++)
            {
                var type = metadata.Types[i];

                // Icons are only checked for null, so an empty array is still pooled;
                // configurations skip both null and empty strings.
                if (type.Icon != null)
                {
                    var index = GetOrAdd(type.Icon, icons);
                    cache.TypeIconUsages.Add(new TypeIconUsage { TypeIndex = i, IconIndex = index });
                }

                if (!String.IsNullOrEmpty(type.Configuration))
                {
                    var index = GetOrAdd(type.Configuration, typeConfigurations);
                    cache.TypeConfigurationUsages.Add(new TypeConfigurationUsage { TypeIndex = i, ConfigurationIndex = index });
                }

                for (int j = 0; j < type.Attributes.Count; j++)
                {
                    var attr = type.Attributes[j];
                    if (String.IsNullOrEmpty(attr.Configuration))
                        continue;
                    var index = GetOrAdd(attr.Configuration, attributeConfigurations);
                    cache.AttributeConfigurationUsages.Add(new AttributeConfigurationUsage { TypeIndex = i, AttributeIndex = j, ConfigurationIndex = index });
                }
            }

            for (int i = 0; i < metadata.UserStates.Count; i++)
            {
                var userState = metadata.UserStates[i];

                if (userState.Icon == null)
                    continue;

                var index = GetOrAdd(userState.Icon, icons);
                cache.UserStateIconUsages.Add(new UserStateIconUsage { UserStateIndex = i, IconIndex = index });
            }

            // GetOrAdd numbered entries 0, 1, 2 in first-seen order, so sorting by value puts each
            // key at the position its usages point to. Example: types using icons X, Y, X give X→0
            // and Y→1, usages (0,0), (1,1), (2,0), and Icons [X, Y].
            cache.Icons.AddRange(icons.OrderBy(x => x.Value).Select(x => x.Key));
            cache.TypeConfigurations.AddRange(typeConfigurations.OrderBy(x => x.Value).Select(x => x.Key));
            cache.AttributeConfigurations.AddRange(attributeConfigurations.OrderBy(x => x.Value).Select(x => x.Key));
            // Only Cache is set; the icons and configurations remain on the types, user states and
            // attributes.
            metadata.Cache = cache;
        }

        public static void ApplyAfterDeserialize(DMetadata metadata)
        {
            var cache = metadata.Cache;
            // Metadata without a cache is left unchanged.
            if (cache == null)
                return;

            foreach (var item in cache.TypeIconUsages)
            {
                // The same pooled array instance is assigned to every type that shared it.
                metadata.Types[item.TypeIndex].Icon = cache.Icons[item.IconIndex];
            }

            foreach (var item in cache.TypeConfigurationUsages)
            {
                metadata.Types[item.TypeIndex].Configuration = cache.TypeConfigurations[item.ConfigurationIndex];
            }

            foreach (var item in cache.UserStateIconUsages)
            {
                metadata.UserStates[item.UserStateIndex].Icon = cache.Icons[item.IconIndex];
            }

            foreach (var item in cache.AttributeConfigurationUsages)
            {
                metadata.Types[item.TypeIndex].Attributes[item.AttributeIndex].Configuration = cache.AttributeConfigurations[item.ConfigurationIndex];
            }
        }

        private static int GetOrAdd<T>(T item, Dictionary<T, int> dictionary)
        {
            int index;

            if (!dictionary.TryGetValue(item, out index))
            {
                // Taking Count before Add keeps indices dense from 0, and a repeated item returns
                // the index of its first occurrence.
                index = dictionary.Count;
                dictionary.Add(item, index);
            }

            return index;
        }

        private class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            public bool Equals(byte[] obj1, byte[] obj2)
            {
                return StructuralComparisons.StructuralEqualityComparer.Equals(obj1, obj2);
            }

            public int GetHashCode(byte[] obj)
            {
                return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
            }
        }
    }
}
