/*
 * Protobuf forms of settings: a string key-value collection and a single change scoped to an org
 * unit or person. The collection keeps its data in a dictionary that protobuf ignores. Around
 * serialization it copies that dictionary to and from a list of entries that also records null
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DSettingsCollection : INSettingsCollection, IProvideDto<DSettingsCollection>
    {
        /// <summary>
        /// Shared empty instance typed as the read-only interface; its dictionary can still be
        /// changed through the concrete type.
        /// </summary>
        public static readonly INSettingsCollection Empty = new DSettingsCollection();


        [ProtoMember(1)]
        private List<NullableEntry> Entries { get; set; }

        [ProtoBeforeSerialization]
        public void BeforeSerialize()
        {
            // Rebuilt from Values before each serialization, so the list on the wire matches the
            // dictionary.
            Entries = Values
                .Select(kvp => new NullableEntry {Key = kvp.Key, Value = kvp.Value})
                .ToList();
        }

        [ProtoAfterDeserialization]
        public void AfterDeserialize()
        {
            // Clearing first drops stale keys. A missing entry list leaves the collection empty,
            // and a repeated key keeps its last value.
            Values.Clear();

            if (Entries == null)
                return;

            foreach (var kvp in Entries)
            {
                Values[kvp.Key] = kvp.Value;
            }
        }

        [ProtoIgnore]
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyDictionary<string, string> INSettingsCollection.Values => Values;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DSettingsCollection IProvideDto<DSettingsCollection>.Dto => this;

        [ProtoContract]
        public class NullableEntry
        {
            [ProtoMember(1)]
            public string Key { get; set; }
            [ProtoMember(2)]
            // NULL is not supported in ProtoBuf, so add additional flag 
            public string Value { get; set; }
            /// <summary>
            /// HasValue is false for both null and empty values, and setting it to false sets Value
            /// to null, so an empty string cannot be told apart from null.
            /// </summary>
            [ProtoMember(3)]
            private bool HasValue
            {
                get => !string.IsNullOrEmpty(Value);
                set
                {
                    if (!value)
                        Value = null;
                }
            }
        }
    }

    [ProtoContract]
    public class DSettingsChange : INSettingsChange, IProvideDto<DSettingsChange>
    {
        /// <summary>
        /// The constructor and DefaultValue both use -1 for "not set", so a field left at -1 may be
        /// left off the wire and still read back as -1.
        /// </summary>
        public const int UNDEFINED = -1;
        public DSettingsChange()
        {
            OrgUnitId = UNDEFINED;
            PersonId = UNDEFINED;
        }

        [ProtoMember(1)]
        public Guid Identity { get; set; }

        [ProtoMember(2)]
        [DefaultValue(UNDEFINED)]
        public int OrgUnitId { get; set; }

        [ProtoMember(3)]
        [DefaultValue(UNDEFINED)]
        public int PersonId { get; set; }

        [ProtoMember(4)]
        public string Key { get; set; }

        [ProtoMember(5)]
        public string Value { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DSettingsChange IProvideDto<DSettingsChange>.Dto => this;
    }
}
