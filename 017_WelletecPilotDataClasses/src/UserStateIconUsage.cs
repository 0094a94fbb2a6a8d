using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Points a user state, by its position in DMetadata.UserStates, at an icon in DMetadataCache.Icons.
    /// </summary>
    [ProtoContract]
    public sealed class UserStateIconUsage
    {
        [ProtoMember(1)]
        public int UserStateIndex { get; set; }

        [ProtoMember(2)]
        public int IconIndex { get; set; }
    }
}
