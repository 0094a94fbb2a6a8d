using System;
using System.IO;
using Microsoft.Win32;

namespace Welletec.Pilot.VirtualFileSystem.Fsp
{
    /// <summary>
    /// Whether the WinFsp driver is installed: its setup writes its folder as InstallDir under
    /// HKLM\SOFTWARE\WinFsp (in the 32-bit view of the registry).
    /// </summary>
    public static class FspInstallation
    {
        public static bool IsInstalled()
        {
            if (!OperatingSystem.IsWindows())
                return false;

            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = localMachine.OpenSubKey(@"SOFTWARE\WinFsp"))
            {
                var installDir = key?.GetValue("InstallDir") as string;
                return !string.IsNullOrEmpty(installDir) && Directory.Exists(installDir);
            }
        }
    }
}
