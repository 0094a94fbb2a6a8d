/*
 * Carries a metadata version number under protobuf-net tag 1; the parameterless constructor leaves
 * Version at 0.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DMetadataChangeset
    {
        [ProtoMember(1)]
        public long Version { get; }

        public DMetadataChangeset()
        {
        }

        public DMetadataChangeset(long version)
        {
            Version = version;
        }
    }
}
