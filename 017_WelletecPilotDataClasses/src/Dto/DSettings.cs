/*
 * Keeps personal and common settings collections in two int-keyed dictionaries that protobuf-net
 * serializes; Clone fills a fresh instance through Copy, and the interface views rebuild a
 * dictionary on each read.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Settings keyed by person id (personal) and by org unit id (common).
    /// </summary>
    [ProtoContract]
    public class DSettings : INSettings, IClonableTo<DSettings>
    {
        /// <summary>
        /// Shared empty instance; do not add to it.
        /// </summary>
        public static readonly INSettings Empty = new DSettings();

        public DSettings()
        {
            // Get-only dictionaries: protobuf-net fills the ones created here.
            PersonalSettings = new Dictionary<int, DSettingsCollection>();
            CommonSettings = new Dictionary<int, DSettingsCollection>();
        }

        [ProtoMember(1)]
        public Dictionary<int, DSettingsCollection> PersonalSettings { get; }

        [ProtoMember(2)]
        public Dictionary<int, DSettingsCollection> CommonSettings { get; }

        /// <summary>
        /// Each read runs ToDictionary, so callers get a new dictionary that later adds or removes
        /// in PersonalSettings do not reach, at the cost of a copy per read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyDictionary<int, INSettingsCollection> INSettings.PersonalSettings =>
            PersonalSettings.ToDictionary(x => x.Key, x => (INSettingsCollection)x.Value);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyDictionary<int, INSettingsCollection> INSettings.CommonSettings =>
            CommonSettings.ToDictionary(x => x.Key, x => (INSettingsCollection)x.Value);

        /// <summary>
        /// Deep copy: every collection is copied, so editing the clone leaves this one unchanged.
        /// </summary>
        public DSettings Clone()
        {
            var clone = new DSettings();
            Copy(PersonalSettings, clone.PersonalSettings);
            Copy(CommonSettings, clone.CommonSettings);
            return clone;
        }

        /// <summary>
        /// Each key of from gets a new collection in to holding the same key/value pairs; a null
        /// collection becomes an empty one, so {5: null} gives {5: empty collection}.
        /// </summary>
        private static void Copy(Dictionary<int, DSettingsCollection> from, Dictionary<int, DSettingsCollection> to)
        {
            foreach (var pair in from)
            {
                var collection = new DSettingsCollection();
                if (pair.Value != null)
                {
                    foreach (var value in pair.Value.Values)
                        collection.Values[value.Key] = value.Value;
                }
                to[pair.Key] = collection;
            }
        }
    }
}
