using System;
using System.Windows;
using System.Windows.Interop;
using Welletec.Pilot.Client.Tools.ClipboardMonitor;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Puts the main window into the clipboard viewer chain (Win32's calls) and passes the chain's
    /// messages on to the next viewer, as every viewer in the chain must; the window leaves the
    /// chain when it closes. 026's and 065's MainView call Init once the window is loaded.
    /// </summary>
    public static class ClipboardMonitor
    {
        private static IntPtr _nextViewer;
        private static HwndSource _source;

        public static void Init(Window window)
        {
            if (window == null || _source != null)
                return;
            var handle = new WindowInteropHelper(window).Handle;
            _source = HwndSource.FromHwnd(handle);
            if (_source == null)
                return;
            _source.AddHook(WndProc);
            _nextViewer = Win32.SetClipboardViewer(handle);
            window.Closed += (s, e) =>
            {
                Win32.ChangeClipboardChain(handle, _nextViewer);
                _source.RemoveHook(WndProc);
                _source = null;
            };
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case Win32.WM_DRAWCLIPBOARD:
                    Win32.SendMessage(_nextViewer, msg, wParam, lParam);
                    break;
                case Win32.WM_CHANGECBCHAIN:
                    // The window leaving the chain is our next one: the one after it takes its place.
                    if (wParam == _nextViewer)
                        _nextViewer = lParam;
                    else
                        Win32.SendMessage(_nextViewer, msg, wParam, lParam);
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
