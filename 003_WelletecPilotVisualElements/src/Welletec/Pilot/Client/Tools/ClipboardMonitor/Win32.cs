using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.Tools.ClipboardMonitor
{
    /// <summary>
    /// Thin P/Invoke wrappers over the user32 clipboard viewer chain API, used by the clipboard
    /// monitor.
    /// </summary>
    internal static class Win32
    {
        /// <summary>
        /// Window messages handled by a clipboard viewer in the chain.
        /// </summary>
        internal const int WM_DRAWCLIPBOARD = 0x308;
        internal const int WM_CHANGECBCHAIN = 0x30D;

        /// <summary>
        /// Returns the handle of the next window in the chain, which must be kept to forward
        /// messages.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ChangeClipboardChain(
            IntPtr hWndRemove, // handle to window to remove
            IntPtr hWndNewNext // handle to next window
            );

        /// <summary>
        /// Used to pass chain messages on to the next viewer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SendMessage(
            IntPtr hWnd,    // handle to destination window
            int msg,    // message
            IntPtr wParam,  // first message parameter
            IntPtr lParam   // second message parameter
            );
    }
}
