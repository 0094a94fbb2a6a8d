namespace Welletec.Pilot.DataClasses.Extensions
{
    /// <summary>
    /// Extensions methods for <see cref="INExternalTask"/>
    /// </summary>
    public static class DExternalTaskExtensions
    {
        /// <summary>
        /// Return true if external task is in done state (false otherwise)
        /// </summary>
        /// <param name="externalTask"> Object <see cref="INExternalTask"/> </param>
        /// <returns> Return true for complete task (false otherwise) </returns>
        public static bool IsCompleteState(this INExternalTask externalTask)
        {
            // Only Done counts as complete; every other state, whatever its meaning, returns
            // false.
            return externalTask.State == ExternalTaskState.Done;
        }
    }
}
