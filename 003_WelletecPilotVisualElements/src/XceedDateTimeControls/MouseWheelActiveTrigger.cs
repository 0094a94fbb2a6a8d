/*
 * Conditions under which mouse wheel input is acted on, or Disabled.
 */
namespace Welletec.Pilot.VisualElements.XceedDateTimeControls
{
    public enum MouseWheelActiveTrigger
    {
        Focused,
        FocusedMouseOver,
        MouseOver,
        Disabled
    }
}
