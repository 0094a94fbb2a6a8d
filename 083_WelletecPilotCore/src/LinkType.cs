/*
 * Obsolete protobuf-serialized link kinds, and the compiler warns on each use, pointing to DChild
 * instead.
 */
namespace Welletec.Pilot.Core
{
    using System;
    using ProtoBuf;

    [Obsolete("Use DChild instead")]
    [ProtoContract]
    public enum LinkType
    {
        Tree = 1,
        Files = 2,
        Tasks = 3,
        Messages = 4
    }
}
