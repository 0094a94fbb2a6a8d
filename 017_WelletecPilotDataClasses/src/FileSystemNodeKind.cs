/*
 * Byte-sized protobuf-contract kinds of file-system nodes, counting up from File at zero.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum FileSystemNodeKind : byte
    {
        File,
        Folder,
        Disk,
        LocalComputer,
        NetworkComputer,
        NetworkNode
    }
}
