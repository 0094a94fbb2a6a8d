/*
 * Integer priority levels for the virtual drive's queues, where a lower number ranks higher:
 * MAX_PRIORITY is 0 and MIN_PRIORITY is int.MaxValue.
 */
namespace Welletec.Pilot.Client.PilotStorage
{
    public static class VirtualDriveQueuePriority
    {
        public const int MAX_PRIORITY = 0;
        /// <summary>
        /// The levels from 1 to 6 lie strictly between the two bounds, so they never collide with
        /// either one.
        /// </summary>
        public const int GET_STATE_PRIORITY = 1;
        public const int COMMIT_PRIORITY = 2;
        public const int IO_OPERATIONS_PRIORITY = 3;
        public const int NOTIFICATION_PRIORITY = 4;
        public const int CLEAN_PRIORITY = 5;
        public const int BACKGROUND_DOWNLOAD = 6;
        public const int MIN_PRIORITY = int.MaxValue;
    }
}
