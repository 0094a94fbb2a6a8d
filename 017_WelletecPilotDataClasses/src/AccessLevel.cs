using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// All eight bits of the byte are used, with Delete = 128, so no single bit is left for a new
    /// right.
    /// </summary>
    [ProtoContract]
    [Flags]
    public enum AccessLevel : byte
    {
        None = 0,

        /// <summary>
        /// Права на создание нового объекта в дочерней иерархии
        /// </summary>
        Create = 1,

        /// <summary>
        /// Редактирование атрибутов объекта
        /// </summary>
        EditAttributes = 1 << 1,

        /// <summary>
        /// Права на просмотр объекта
        /// </summary>
        View = 1 << 2,

        /// <summary>
        /// Права на заморозку объекта
        /// </summary>
        Freeze = 1 << 3,

        /// <summary>
        /// Agreement and Approve are both 16, so they compare equal.
        /// </summary>
        [Obsolete("Use the Approve flag instead")]
        Agreement = 1 << 4,

        Approve = 1 << 4,

        Share = 1 << 5,

        EditFiles = 1 << 6,

        Delete = 1 << 7,

        /// <summary>
        /// Edit is 2 | 64 | 128 = 194.
        /// </summary>
        Edit = AccessLevel.EditAttributes | AccessLevel.EditFiles | AccessLevel.Delete,

        ViewCreate = AccessLevel.View | AccessLevel.Create,

        /// <summary>
        /// ViewEdit is 5 | 194 = 199.
        /// </summary>
        ViewEdit = AccessLevel.ViewCreate | AccessLevel.Edit,

        /// <summary>
        /// This is 215, the same value as ViewEditAgrement.
        /// </summary>
        ViewEditApprove = 
            AccessLevel.ViewEdit |
            AccessLevel.Approve,

        /// <summary>
        /// This is 255, every bit set. It includes EditAttributes and EditFiles through Edit.
        /// </summary>
        Full = AccessLevel.View |
               AccessLevel.Edit |
               AccessLevel.Create |
               AccessLevel.Freeze |
               AccessLevel.Approve |
               AccessLevel.Delete |
               AccessLevel.Share,

        /// <summary>
        /// Are used only in client, and means the combination of ViewEdit and Approve rights.
        /// </summary>
        [Obsolete("Use the ViewEditApprove instead")]
        ViewEditAgrement = AccessLevel.ViewEdit | AccessLevel.Approve
    }
}
