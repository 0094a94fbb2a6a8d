/*
 * States of a file load, from not started through running to three kinds of end.
 */
namespace Welletec.Pilot.LocalStorage
{
    public enum FileLoadOperationState
    {
        Unstarted,
        Running,
        Completed,
        CompletedWithError,
        Cancelled
    }
}
