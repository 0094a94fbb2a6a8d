using System;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    /// <summary>
    /// Picks a folder in the shell's folder dialog (FolderPickerDialog) over the owner window (by
    /// its handle; without one, over the active window), starting at the current folder: the
    /// chosen folder's path, or null when cancelled.
    /// </summary>
    public static class FolderPicker
    {
        public static string Show(IntPtr owner, string currentDirectory, string description)
        {
            var dialog = new FolderPickerDialog
            {
                Description = description,
                DirectoryPath = currentDirectory
            };
            var ownerWindow = owner != IntPtr.Zero ? HwndSource.FromHwnd(owner)?.RootVisual as Window : null;
            var chosen = ownerWindow != null ? dialog.ShowDialog(ownerWindow) : dialog.ShowDialog();
            return chosen ? dialog.DirectoryPath : null;
        }
    }
}
