/*
 * Editor styles for a reference book attribute, with Dialog implicitly 0 and ComboBox implicitly
 * 1.
 */
namespace Welletec.Pilot.Core.ReferenceBook
{
    public enum ReferenceBookAttributeEditorType
    {
        Dialog,
        ComboBox
    }
}
