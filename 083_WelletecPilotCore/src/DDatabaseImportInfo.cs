/*
 * A protobuf-serialisable bundle of the metadata, the root object and the tasks root object used
 * for a database import.
 */
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public class DDatabaseImportInfo
    {
        [ProtoMember(1)]
        public DMetadata Metadata { get; set; }

        [ProtoMember(2)]
        public DObject RootObject { get; set; }

        [ProtoMember(3)]
        public DObject TasksRootObject { get; set; }
    }
}
