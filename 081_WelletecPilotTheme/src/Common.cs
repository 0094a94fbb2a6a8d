/*
 * Defines two opposite key gesture schemes behind IKeyGesture: one sends a message on Ctrl+Return
 * and starts a new line on plain Return, and the other swaps the two.
 */
using System.Windows.Input;
using Welletec.Pilot.Theme.KeyGestureSchemes.SharedResources;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Drawing.Imaging;

namespace Welletec.Pilot.Theme
{
    class CtrlEnterGestureScheme : IKeyGesture
    {
        /// <summary>
        /// Each read of these properties builds a new KeyGesture object.
        /// </summary>
        public KeyGesture SendMessageKeyGesture => new KeyGesture(Key.Return, ModifierKeys.Control);

        public KeyGesture NewLineKeyGesture => new KeyGesture(Key.Return);
    }

    class EnterGestureScheme : IKeyGesture
    {
        public KeyGesture SendMessageKeyGesture => new KeyGesture(Key.Return); 

        public KeyGesture NewLineKeyGesture => new KeyGesture(Key.Return, ModifierKeys.Control);
    }
}
