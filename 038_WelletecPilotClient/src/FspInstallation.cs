using System;
using System.IO;
using Microsoft.Win32;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Whether the WinFsp driver is installed: its installer writes the install folder under
    /// HKLM\SOFTWARE\WinFsp in the 32-bit registry view. There is no WinFsp off Windows.
    /// </summary>
    public static class FspInstallation
    {
        private const string WINFSP_REG_KEY = "SOFTWARE\\WinFsp";
        private const string INSTALL_DIR_REG_NAME = "InstallDir";

        public static bool IsInstalled()
        {
            if (!OperatingSystem.IsWindows())
                return false;

            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(WINFSP_REG_KEY, false))
            {
                var installDir = key?.GetValue(INSTALL_DIR_REG_NAME) as string;
                return !string.IsNullOrEmpty(installDir) && Directory.Exists(installDir);
            }
        }
    }
}
