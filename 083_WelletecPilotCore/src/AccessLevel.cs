/*
 * Byte-sized bit flags for access rights; the composite members are cumulative, so ViewEdit also
 * includes Create and Full sets all five bits.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [Flags]
    [ProtoContract]
    public enum AccessLevel : byte
    {
        None = 0,
        Create = 1,
        Edit = 2,
        View = 4,
        Freeze = 8,
        Agreement = 16,

        ViewCreate = View | Create,
        ViewEdit = View | Create | Edit,
        ViewEditAgrement = View | Create | Edit | Agreement,
        Full = View | Create | Edit | Agreement | Freeze,
    }
}
