/*
 * Two editor styles, Dialog and ComboBox, with default underlying values 0 and 1.
 */
namespace Welletec.Pilot.SDK.Data
{
    public enum RefBookEditorType
    {
        Dialog,
        ComboBox
    }
}
