using System;
using Welletec.Pilot.Theme.KeyGestureSchemes.SharedResources;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Theme
{
    /// <summary>
    /// Process-wide choice of the send and new-line gestures of message editors. Until Initialize
    /// runs, Ctrl+Enter sends; a later call replaces the scheme.
    /// </summary>
    public static class KeyGestureScheme
    {
        private static IKeyGesture _current = new CtrlEnterGestureScheme();

        public static IKeyGesture Current => _current;

        public static void Initialize(KeyGestureSchemeNames scheme)
        {
            switch (scheme)
            {
                case KeyGestureSchemeNames.CtrlEnterKey:
                    _current = new CtrlEnterGestureScheme();
                    break;
                case KeyGestureSchemeNames.EnterKey:
                    _current = new EnterGestureScheme();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scheme), scheme, null);
            }
        }
    }
}
