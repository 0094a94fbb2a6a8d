/*
 * Queue priority levels in which smaller numbers are more urgent: MAX_PRIORITY is 0 and
 * MIN_PRIORITY is int.MaxValue. By that scale, icon requests (1) precede commits (2), and
 * background downloads (6) come last among the named levels.
 */
namespace Welletec.Pilot.Client.ProjectFiles
{
    public static class VirtualDriveQueuePriority
    {
        public const int MAX_PRIORITY = 0;
        public const int GET_ICON_PRIORITY = 1;
        public const int COMMIT_PRIORITY = 2;
        public const int IO_OPERATIONS_PRIORITY = 3;
        public const int NOTIFICATION_PRIORITY = 4;
        public const int CLEAN_PRIORITY = 5;
        public const int BACKGROUND_DOWNLOAD = 6;
        public const int MIN_PRIORITY = int.MaxValue;
    }
}
