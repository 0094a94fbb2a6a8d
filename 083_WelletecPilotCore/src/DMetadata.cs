/*
 * Protobuf-serialisable metadata: a version number plus lists of types and user states. INMetadata
 * exposes them as read-only lists, and Clone deep-copies them.
 */
using System.Collections.Generic;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DMetadata : INMetadata, IProvideDto<DMetadata>, IClonableTo<DMetadata>
    {
        [ProtoMember(1)]
        public long Version { get; set; }

        [ProtoMember(2)]
        public List<MType> Types { get; private set; }

        [ProtoMember(3)]
        public List<MUserState> UserStates { get; private set; }

        /// <summary>
        /// IReadOnlyList is covariant, so the MType and MUserState lists are returned as INType and
        /// INUserState lists without copying.
        /// </summary>
        IReadOnlyList<INType> INMetadata.Types { get { return Types; } }

        IReadOnlyList<INUserState> INMetadata.UserStates { get { return UserStates; } }

        public DMetadata()
        {
            Types = new List<MType>();
            UserStates = new List<MUserState>();
        }

        public DMetadata Clone()
        {
            // Clone copies Version and clones each type and user state into new lists, so changes
            // to the copy's lists do not reach this instance.
            var instance = new DMetadata{Version = Version};
            foreach (var type in Types)
            {
                instance.Types.Add(type.Clone());
            }
            foreach (var state in UserStates)
            {
                instance.UserStates.Add(state.Clone());
            }
            return instance;
        }

        DMetadata IProvideDto<DMetadata>.Dto { get { return this; } }
    }
}
