using System;
using System.Windows;
using System.Windows.Interop;
using Welletec.Pilot.Client.Tools.ClipboardMonitor;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Puts the main window into the clipboard viewer chain (Win32.SetClipboardViewer) and keeps the
    /// chain whole: clipboard messages go on to the next viewer, a viewer leaving the chain is
    /// replaced by its successor, and the window leaves the chain when it closes.
    /// </summary>
    public static class ClipboardMonitor
    {
        private static HwndSource _hwndSource;
        private static IntPtr _nextViewer;

        public static void Init(Window window)
        {
            if (window == null || _hwndSource != null)
                return;

            var handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
                return;

            _hwndSource = HwndSource.FromHwnd(handle);
            if (_hwndSource == null)
                return;

            _hwndSource.AddHook(WndProc);
            _nextViewer = Win32.SetClipboardViewer(handle);
            window.Closed += (s, e) => Release(handle);
        }

        private static void Release(IntPtr handle)
        {
            if (_hwndSource == null)
                return;

            Win32.ChangeClipboardChain(handle, _nextViewer);
            _hwndSource.RemoveHook(WndProc);
            _hwndSource = null;
            _nextViewer = IntPtr.Zero;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case Win32.WM_DRAWCLIPBOARD:
                    if (_nextViewer != IntPtr.Zero)
                        Win32.SendMessage(_nextViewer, msg, wParam, lParam);
                    break;
                case Win32.WM_CHANGECBCHAIN:
                    if (wParam == _nextViewer)
                        _nextViewer = lParam;
                    else if (_nextViewer != IntPtr.Zero)
                        Win32.SendMessage(_nextViewer, msg, wParam, lParam);
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }
    }
}
