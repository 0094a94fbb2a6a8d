/*
 * Choices for treating a forbidden object: skip, leave unresolved or throw.
 */
namespace Welletec.Pilot.DataModifier.Numerators
{
    public enum ForbiddenObjectHandling
    {
        Skip, LeaveUnresolved, Throw
    }
}
