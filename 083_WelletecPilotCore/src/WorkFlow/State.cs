/*
 * Workflow states, with None as the default 0 and the others covering assignment, progress,
 * revocation, validation and completion.
 */
namespace Welletec.Pilot.Core.WorkFlow
{
    public enum State
    {
        None = 0,
        Assigned = 1,
        InProgress = 2,
        Revoked = 3,
        OnValidation = 4,
        Completed = 5
    }
}
