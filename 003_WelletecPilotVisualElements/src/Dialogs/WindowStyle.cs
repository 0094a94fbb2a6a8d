/*
 * Chooses between dialog-style and plain window presentation.
 */
namespace Welletec.Pilot.VisualElements.Dialogs
{
    public enum WindowStyle
    {
        DialogWindow,
        PureWindow
    }
}
