using System;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Bit flags in 16 bits, so several can be set at once: for example, Loaded | Locked = 0x0082.
    /// </summary>
    [Flags]
    public enum ProjectFileState: Int16
    {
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
        Ignored =       0x0400
    }
}
