/*
 * Byte flag set of notification sources; with no zero member, an empty combination has no name.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.DataClasses
{
    [Flags]
    public enum NotificationSourceKind : byte
    {
        Object = 1,
        PilotStorage = 2,
        Task = 4,
        Message = 8,
        // Named by the desktop client (038).
        Favorite = 16,
    }
}
