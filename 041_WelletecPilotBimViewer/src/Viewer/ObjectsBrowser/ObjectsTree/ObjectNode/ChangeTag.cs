namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode
{
    /// <summary>
    /// How a tree node changed between the compared versions.
    /// </summary>
    public class ChangeTag
    {
        public enum ChangeKind
        {
            AttributesModified,
            AttributesAndGeometryModified,
            AttributesQuantitiesAndGeometryModified
        }
    }
}
