/*
 * Defines the three values a SynchronizationState can take.
 */
namespace Welletec.Pilot.ClientCore
{
    public enum SynchronizationState
    {
        /// <summary>
        /// Value 0, so an uninitialized SynchronizationState reads as Synchronized.
        /// </summary>
        Synchronized,
        AwaitingForSynchronization,
        SynchronizationAborted
    }
}
