/*
 * Registers a Win32 hot key against a window handle and raises HotKeyPressed when a matching
 * WM_HOTKEY message reaches this thread's message loop. The constructor registers the key at once
 * and hooks ComponentDispatcher.ThreadPreprocessMessage. Dispose unhooks the handler and
 * unregisters the key, so an instance must be disposed to release it. A non-global hot key fires
 * only while the foreground window belongs to this process; otherwise the message is left
 * unhandled.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;
using System.Windows.Interop;

using Welletec.Pilot.Client.WinAPI;

namespace Welletec.Pilot.Client.Tools
{
    public sealed class HotKey: IDisposable
    {
        private const int WM_HOTKEY = 0x0312;

        private readonly int _id;
        private bool _isKeyRegistered;
        private readonly IntPtr _handle;
        private readonly bool _isGlobal;
        private readonly Keys _key;
        private readonly ModifierKeys _keyModifier;

        public event Action<HotKey> HotKeyPressed;

        public HotKey(ModifierKeys modifierKeys, Keys key, Window window, bool isGlobal)
            : this(modifierKeys, key, new WindowInteropHelper(window), isGlobal)
        { }

        public HotKey(ModifierKeys modifierKeys, Keys key, WindowInteropHelper window, bool isGlobal)
            : this(modifierKeys, key, window.Handle, isGlobal)
        { }

        public HotKey(ModifierKeys modifierKeys, Keys key, IntPtr windowHandle, bool isGlobal)
        {
            _key = key;
            _keyModifier = modifierKeys;
            // The object's hash code serves as the hot key id, and ThreadPreprocessMessageMethod
            // matches it against wParam.
            _id = GetHashCode();

            _handle = windowHandle;
            _isGlobal = isGlobal;
            RegisterHotKey();

            // ComponentDispatcher is static, so this subscription keeps the instance reachable
            // until Dispose removes it.
            ComponentDispatcher.ThreadPreprocessMessage += ThreadPreprocessMessageMethod;
        }

        public Keys Key
        {
            get { return _key; }
        }

        public ModifierKeys KeyModifier
        {
            get { return _keyModifier; }
        }

        public void Dispose()
        {
            ComponentDispatcher.ThreadPreprocessMessage -= ThreadPreprocessMessageMethod;
            UnregisterHotKey();
        }

        private void RegisterHotKey()
        {
            // Keys.None means nothing is registered, but the constructor still attaches the
            // message hook.
            if (_key == Keys.None)
            {
                return;
            }

            if (_isKeyRegistered)
            {
                UnregisterHotKey();
            }

            // ModifierKeys values match the Win32 modifier bits (Alt=1, Control=2, Shift=4,
            // Windows=8), and Keys values are virtual-key codes, so both pass straight through as
            // integers.
            User32.RegisterHotKey(_handle, _id, (int)KeyModifier, (uint)Key);
        }

        private void UnregisterHotKey()
        {
            // UnregisterHotKey returns true on success, so the flag ends false once the key is
            // released.
            _isKeyRegistered = !User32.UnregisterHotKey(_handle, _id);
        }

        private void ThreadPreprocessMessageMethod(ref MSG msg, ref bool handled)
        {
            // A message already handled by an earlier preprocess handler is skipped.
            if (handled)
                return;

            // WM_HOTKEY carries the registered id in wParam, so hot keys belonging to other
            // instances fall through here.
            if (msg.message != WM_HOTKEY || msg.wParam.ToInt32() != _id)
            {
                return;
            }

            // When another application's window is in front, a non-global key does nothing and the
            // message stays unhandled for other handlers.
            if (!_isGlobal && System.Diagnostics.Process.GetCurrentProcess().Id != GetActiveProcessId())
            {
                return;
            }

            OnHotKeyPressed();
            // Marking the message handled keeps later preprocess handlers and normal dispatch from
            // acting on it.
            handled = true;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out UInt32 ProcessId);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private UInt32 GetActiveProcessId()
        {
            UInt32 procceesId;
            // The return value is the thread id; the process id comes from the out parameter.
            GetWindowThreadProcessId(GetForegroundWindow(), out procceesId);
            return procceesId;
        }

        private void OnHotKeyPressed()
        {
            if (HotKeyPressed != null)
            {
                HotKeyPressed(this);
            }
        }
    }
}
