namespace Welletec.Pilot.VirtualFileSystem
{
    // Priorities of the storage session's calls on the repository's prioritized queue (the smaller
    // the value, the sooner it runs, as in VirtualDriveQueuePriority).
    public enum Priorities
    {
        Immediately = VirtualDriveQueuePriority.MAX_PRIORITY,
        Interactive = VirtualDriveQueuePriority.MAX_PRIORITY + 1
    }
}
