/*
 * Describes a project file's state as bit flags in an Int32. Each of the 32 bits names exactly one
 * state, so states combine with bitwise OR and are tested by masking.
 */
using System;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Bit flags, so several can be set at once: for example, Loaded | Locked = 0x0082.
    /// </summary>
    [Flags]
    public enum ProjectFileState: Int32
    {
        /// <summary>
        /// None has no bits set, so HasFlag(None) is true for every value; test for it with
        /// equality instead.
        /// </summary>
        None =          0x0000,
        NotLoaded =     0x0001,
        Loaded =        0x0002,
        Outdated =      0x0004,
        NotSent =       0x0008,
        Edited =        0x0010,
        Aborted =       0x0020,
        Temp =          0x0040,
        Locked =        0x0080,
        Downloading =   0x0100,
        Conflicted =    0x0200,
        Ignored =       0x0400,
        Editing =       0x0800,
        Mounted =       0x1000,
        Modified =      0x2000,
        Unloaded =      0x4000,
        Uploading =     0x8000,
        New =           0x10000,
        Signed =        0x20000,
        Ecm =           0x40000,
        Errored =       0x80000,
        FreezedByOther = 0x100000,
        Publishing =    0x200000,
        ParentDiskFromOldVersion = 0x400000,
        ParentNotAccessibleByMe = 0x800000,
        // Named by the desktop client (038).
        Deleted = 0x1000000,
        DeletedRemotely = 0x2000000,
        Updating = 0x4000000,
        Virtual = 0x8000000,
        Remote = 0x10000000,
        Opened = 0x20000000,
        ResyncCompleted = 0x40000000,
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so unchecked wraps it to int.MinValue; any value that
        /// includes this flag is negative as an Int32.
        /// </summary>
        Unwatchable = unchecked((int)0x80000000)
    }
}
