/*
 * Protobuf payload describing an imported configuration: metadata, counters, and name lists of
 * added and updated types and user states.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DImportConfiguration
    {
        /// <summary>
        /// Starts all five collections empty so callers can add to them without a null check;
        /// Metadata stays null.
        /// </summary>
        public DImportConfiguration()
        {
            Counters = new List<DCounter>();
            UpdatedTypes = new List<string>();
            AddedTypes = new List<string>();
            UpdatedUserStates = new List<string>();
            AddedUserStates = new List<string>();
        }

        /// <summary>
        /// Stores the given references without copying, so later changes to the caller's lists show
        /// here; a null argument leaves that member null.
        /// </summary>
        public DImportConfiguration(DMetadata metadata, IEnumerable<DCounter> counters,
            List<string> updatesTypes, List<string> addedTypes, List<string> updatedUserStates,
            List<string> addedUserStates)
        {
            Metadata = metadata;
            Counters = counters;
            UpdatedTypes = updatesTypes;
            AddedTypes = addedTypes;
            UpdatedUserStates = updatedUserStates;
            AddedUserStates = addedUserStates;
        }

        [ProtoMember(1)] public DMetadata Metadata { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so it can hold any sequence; the default constructor puts a List
        /// there.
        /// </summary>
        [ProtoMember(2)] public IEnumerable<DCounter> Counters { get; set; }

        [ProtoMember(3)] public List<string> UpdatedTypes { get; set; }

        [ProtoMember(4)] public List<string> AddedTypes { get; set; }

        [ProtoMember(5)] public List<string> UpdatedUserStates { get; set; }

        [ProtoMember(6)] public List<string> AddedUserStates { get; set; }
    }
}
