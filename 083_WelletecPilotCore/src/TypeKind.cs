/*
 * Protobuf-serialized type kinds, where Service is obsolete and MType.IsService should be used
 * instead.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum TypeKind
    {
        User = 0,
        System = 1,
        [Obsolete("Use the MType.IsService property instead")]
        Service = 2
    }
}
