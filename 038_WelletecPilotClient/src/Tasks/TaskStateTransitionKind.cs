/*
 * Kinds of state change a task can go through, including validating variants.
 */
namespace Welletec.Pilot.Client.Tasks
{
    public enum TaskStateTransitionKind
    {
        ReassignRevoked,
        ReassignValidating,
        Complete,
        CompleteValidating,
        ToInProgress,
        ToValidation,
        Revoke
    }
}
