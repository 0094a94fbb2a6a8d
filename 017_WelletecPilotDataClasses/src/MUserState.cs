using System;
using System.Diagnostics;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// User state of the metadata. Binary wire contract: the ProtoMember numbers must stay stable.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} Name = {Name}")]
    public class MUserState : INUserState
    {
        /// <summary>
        /// Shared placeholder for a state that is not found; empty Guid and empty names.
        /// </summary>
        public static readonly INUserState Null = new MUserState { Name = string.Empty, Title = string.Empty };

        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string Title { get; set; }

        /// <summary>
        /// DMetadataCache restores it after reading.
        /// </summary>
        [ProtoMember(4)]
        public byte[] Icon { get; set; }

        [ProtoMember(5)]
        public UserStateColors Color { get; set; }

        [ProtoMember(6)]
        public bool IsDeleted { get; set; }

        [ProtoMember(7)]
        public bool IsCompletionState { get; set; }

        [ProtoMember(8)]
        public bool IsSystemState { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        MUserState IProvideDto<MUserState>.Dto => this;

        /// <summary>
        /// The icon array is shared with the original.
        /// </summary>
        public MUserState Clone()
        {
            return (MUserState)MemberwiseClone();
        }
    }
}
