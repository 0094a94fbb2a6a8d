/*
 * Byte flags of notification sources, whose powers of two combine, so Object|Task gives 5.
 */
using System;

namespace Welletec.Pilot.Core
{
    [Flags]
    public enum NotificationSourceKind : byte
    {
        Object = 1,
        PilotStorage = 2,
        Task = 4,
        Message = 8,
    }
}
