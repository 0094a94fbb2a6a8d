/*
 * Byte enum of storage icons numbered 0 to 9; unlike ProjectFileState, these are single values and
 * not combinable flags.
 */
namespace Welletec.Pilot.Core
{
    public enum PilotStorageIcon : byte
    {
        NotLoaded = 0,
        Loaded = 1,
        Outdated = 2,
        NotSent = 3,
        Edited = 4,
        Aborted = 5,
        Temp = 6,
        Locked = 7,
        Conflicted = 8,
        PublishedLock = 9
    };
}
