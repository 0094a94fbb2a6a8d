/*
 * Protobuf-serializable snapshot of metadata: a version number with lists of types, user states,
 * state machines and automation scripts, plus a cache. Protobuf hooks hand the whole object to
 * DMetadataCache just before writing and just after reading. Clone copies the version and clones
 * each type and user state, but the new state machine and script lists hold the same instances as
 * the source.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMetadata : INMetadata, IProvideDto<DMetadata>, IClonableTo<DMetadata>
    {
        [ProtoMember(1)]
        public long Version { get; set; }

        [ProtoMember(2)]
        public List<MType> Types { get; }

        [ProtoMember(3)]
        public List<MUserState> UserStates { get; }

        [ProtoMember(4)]
        public List<MUserStateMachine> StateMachines { get; }

        [ProtoMember(5)]
        public List<AutomationScript> AutomationConfig { get; }

        /// <summary>
        /// Clone does not copy Cache, so a clone starts with it unset.
        /// </summary>
        [ProtoMember(6)]
        public DMetadataCache Cache { get; set; }

        [ProtoBeforeSerialization]
        public void BeforeSerialize()
        {
            // Runs before protobuf writes the members, letting DMetadataCache prepare this
            // instance first.
            DMetadataCache.PrepareBeforeSerialize(this);
        }

        [ProtoAfterDeserialization]
        public void AfterDeserialize()
        {
            // Runs once every member has been read, so DMetadataCache sees the filled lists.
            DMetadataCache.ApplyAfterDeserialize(this);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INType> INMetadata.Types =>  Types;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INUserState> INMetadata.UserStates => UserStates;

        public DMetadata()
        {
            // The lists are get-only, so they must exist before deserialization adds items to
            // them.
            Types = new List<MType>();
            UserStates = new List<MUserState>();
            StateMachines = new List<MUserStateMachine>();
            AutomationConfig = new List<AutomationScript>();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DMetadata IProvideDto<DMetadata>.Dto => this;

        IReadOnlyCollection<INUserStateMachine> INMetadata.StateMachines => StateMachines;
        IReadOnlyList<AutomationScript> INMetadata.AutomationConfig => AutomationConfig;

        public DMetadata Clone()
        {
            var clone = new DMetadata {Version = Version};
            foreach (var type in Types) clone.Types.Add(type.Clone());
            foreach (var state in UserStates) clone.UserStates.Add(state.Clone());
            // The same MUserStateMachine instance is shared, so a change made through the clone
            // also shows in the source.
            foreach (var stateMachine in StateMachines) clone.StateMachines.Add(stateMachine);
            foreach (var automationScript in AutomationConfig)
            {
                // Scripts are shared by reference in the same way.
                clone.AutomationConfig.Add(automationScript);
            }
            return clone;
        }
    }
}
