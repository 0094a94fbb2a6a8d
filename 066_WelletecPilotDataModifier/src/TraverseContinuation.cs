/*
 * Two values that tell continuing a traversal apart from skipping children.
 */
namespace Welletec.Pilot.DataModifier
{
    public enum TraverseContinuation
    {
        Continue,
        SkipChildren,
    }
}
