/*
 * Declares three tags for a changed attribute: Old, New and Undef.
 */
namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public enum AttributeChangedType
    {
        Old,
        New,
        Undef
    }
}
