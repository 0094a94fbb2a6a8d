/*
 * Fixed priorities for the virtual drive's prioritized queue. State queries run ahead of
 * transaction commits, which run ahead of IO, notifications, cleanup and background downloads,
 * with MIN_PRIORITY as the lowest.
 */
namespace Welletec.Pilot.VirtualFileSystem
{
    // чем меньше значение, тем выше приоритет
    public static class VirtualDriveQueuePriority
    {
        public const int MAX_PRIORITY = 0;

        public const int GET_STATE_PRIORITY = MAX_PRIORITY + 1;

        public const int COMMIT_PRIORITY = MAX_PRIORITY + 2;

        public const int IO_OPERATIONS_PRIORITY = MAX_PRIORITY + 3;

        public const int NOTIFICATION_PRIORITY = MAX_PRIORITY + 4;

        public const int CLEAN_PRIORITY = MAX_PRIORITY + 5;

        public const int BACKGROUND_DOWNLOAD = MAX_PRIORITY + 6;

        public const int MIN_PRIORITY = int.MaxValue;
    }
}
