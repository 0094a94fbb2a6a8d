namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Hooks around tasks of the prioritized queue; the object from PrepareInfo is passed unchanged
    /// to OnStarted and OnCompleted.
    /// </summary>
    public interface IPrioritizedQueueProfiler
    {
        /// <summary>
        /// Provide method for creating profiling info that will be passed when task started and when completed
        /// </summary>
        /// <param name="priority">Priority of task</param>
        /// <returns>Profiling info</returns>
        object PrepareInfo(int priority);

        /// <summary>
        /// Called when task is started
        /// </summary>
        /// <param name="obj">Info created in PrepareInfo</param>
        void OnStarted(object obj);

        /// <summary>
        /// Called after Task is completed
        /// </summary>
        /// <param name="obj">Info created in PrepareInfo</param>
        void OnCompleted(object obj);
    }
}
