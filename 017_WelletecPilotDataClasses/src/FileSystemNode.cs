/*
 * Protobuf-net contract for one file system entry: its kind, name, path, whether it has children,
 * and flags for write permission and for rename or delete.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class FileSystemNode
    {
        [ProtoMember(1)]
        public FileSystemNodeKind Kind { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string Path { get; set; }

        [ProtoMember(4)]
        public bool HasChildren { get; set; }

        [ProtoMember(5)]
        public bool HasWritePermission { get; set; }

        [ProtoMember(6)]
        public bool CanBeRenamedOrDeleted { get; set; }
    }
}
