/*
 * Kinds of difference between two BIM items; values start at 1, so the default value 0 is not a
 * named member.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum BimDiffKind
    {
        Added = 1,
        Removed = 2,
        Modified = 3,
        AttributesModified = 4,
        Unchanged = 5
    }
}
