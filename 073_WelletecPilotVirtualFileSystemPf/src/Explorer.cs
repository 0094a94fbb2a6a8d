using System;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The Windows Explorer windows: ActivateSelected opens one on a path; Close shuts those that
    /// show the given path or a folder below it (through the shell's window list,
    /// Shell.Application). Elsewhere there are none.
    /// </summary>
    public static class Explorer
    {
        /// <summary>
        /// Opens an Explorer window on the path: a folder shows its content when openFolder is
        /// set; otherwise (or for a file) the window shows the folder above with the item selected.
        /// </summary>
        public static void ActivateSelected(string path, bool openFolder = true)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path))
                return;
            var arguments = openFolder && System.IO.Directory.Exists(path) ? $"\"{path}\"" : $"/select,\"{path}\"";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", arguments) { UseShellExecute = true });
        }

        public static void Close(string path)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(path))
                return;
            var shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType == null)
                return;
            dynamic shell = Activator.CreateInstance(shellType);
            var root = path.TrimEnd('\\');
            foreach (var window in shell.Windows())
            {
                string shown;
                try
                {
                    shown = (string)window.Document.Folder.Self.Path;
                }
                catch (Exception)
                {
                    // Not a folder window (a browser tab, a window being closed).
                    continue;
                }
                if (shown != null && (shown.Equals(root, StringComparison.OrdinalIgnoreCase)
                    || shown.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase)))
                    window.Quit();
            }
        }
    }
}
