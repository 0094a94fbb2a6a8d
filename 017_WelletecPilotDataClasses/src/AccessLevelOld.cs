/*
 * Older byte-sized flag set of access rights, kept as a protobuf contract and marked obsolete;
 * every combined member is a bitwise OR of the single-bit flags.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [Flags]
    [Obsolete("Use the AccessLevel enum instead")]
    public enum AccessLevelOld : byte
    {
        None = 0,

        Create = 1,

        Edit = 1 << 1,

        View = 1 << 2,

        Freeze = 1 << 3,

        Agreement = 1 << 4,

        Share = 1 << 5,

        ViewCreate = AccessLevelOld.View | AccessLevelOld.Create,

        ViewEdit = AccessLevelOld.View | AccessLevelOld.Create | AccessLevelOld.Edit,

        ViewEditAgrement = AccessLevelOld.View | AccessLevelOld.Create | AccessLevelOld.Edit | AccessLevelOld.Agreement,

        /// <summary>
        /// Full ORs six single bits, 4 + 1 + 2 + 8 + 16 + 32 = 63.
        /// </summary>
        Full = AccessLevelOld.View | AccessLevelOld.Create | AccessLevelOld.Edit | AccessLevelOld.Freeze | AccessLevelOld.Agreement | AccessLevelOld.Share

    }
}
