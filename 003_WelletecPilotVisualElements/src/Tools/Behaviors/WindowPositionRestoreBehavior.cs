/*
 * Declares a RestorePosition attached flag that is false by default and has no change callback.
 * Setting it triggers nothing here; code reading it through GetRestorePosition decides what
 * restoring means.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public static class WindowPositionRestoreBehavior
    {
        public static readonly DependencyProperty RestorePositionProperty =
            DependencyProperty.RegisterAttached ("RestorePosition", typeof (bool), typeof (WindowPositionRestoreBehavior), new PropertyMetadata (false));

        public static bool GetRestorePosition (DependencyObject obj)
        {
            return (bool)obj.GetValue (RestorePositionProperty);
        }

        public static void SetRestorePosition (DependencyObject obj, bool value)
        {
            obj.SetValue (RestorePositionProperty, value);
        }
    }
}
