/*
 * Two values that tell added relations apart from removed ones.
 */
namespace Welletec.Pilot.DataModifier
{
    public enum RelationFilterByChangeKind
    {
        Added,
        Removed,
    }
}
