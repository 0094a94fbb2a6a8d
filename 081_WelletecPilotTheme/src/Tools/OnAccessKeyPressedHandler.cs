using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// Access keys (the underlined letters of captions) work only with Alt held: a letter typed
    /// alone goes to the focused element instead of invoking a button. The programs' App enables it
    /// once at start (068, 013, 065).
    /// </summary>
    public static class OnAccessKeyPressedHandler
    {
        private static bool _enabled;

        public static void Enable()
        {
            if (_enabled)
                return;
            _enabled = true;
            EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent,
                new AccessKeyPressedEventHandler(OnAccessKeyPressed));
        }

        private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            if (e.Handled || e.Scope != null)
                return;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
            {
                e.Target = null;
                e.Handled = true;
            }
        }
    }
}
