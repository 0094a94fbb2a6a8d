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
        Service
    }
}
