/*
 * Change states a tag can show: unchanged, added, removed, or which aspects were modified.
 */
namespace Welletec.Pilot.BimViewer.Controls.ChangeTag
{
    public enum ChangeKind
    {
        Unchanged,
        Added,
        Removed,
        Modified,
        AttributesModified,
        AttributesAndGeometryModified,
        AttributesQuantitiesAndGeometryModified
    }
}
