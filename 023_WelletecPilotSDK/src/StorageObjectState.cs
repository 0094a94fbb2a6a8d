using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// State of a file in the local storage. The host casts the storage's own file state into it,
    /// so the flags keep the storage's values.
    /// </summary>
    [Flags]
    public enum StorageObjectState : short
    {
        None = 0x0000,
        NotLoaded = 0x0001,
        Loaded = 0x0002,
        Outdated = 0x0004,
        NotSent = 0x0008,
        Edited = 0x0010,
        Aborted = 0x0020,
        Temp = 0x0040,
        Locked = 0x0080,
        Downloading = 0x0100,
        Conflicted = 0x0200
    }
}
