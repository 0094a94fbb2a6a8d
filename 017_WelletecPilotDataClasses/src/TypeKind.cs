using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum TypeKind
    {
        User,

        System,

        [Obsolete("Use the MType.IsService property instead")]
        Service,

        // Older kind set by the client's first database upgrade scripts; the server sends none.
        UsePreviousIfExist = 3
    }
}
