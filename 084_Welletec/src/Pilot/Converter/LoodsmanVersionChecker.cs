/*
 * Checks that the host application owning a given window is new enough for the plugin, and warns
 * the user with a message box when it is not.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace Welletec.Pilot.Converter
{
    class LoodsmanVersionChecker
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern void GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        public static bool CheckVersion(int handle)
        {
            var result = FileVersionInfo.GetVersionInfo(GetFullName(new IntPtr(handle)));
            // Only the private part of the file version is compared: 2900 fails, while 2901 and
            // higher pass.
            if (result.FilePrivatePart < 2901)
            {
                MessageBox.Show($"Текущая версия {result.ProductName} не совместима с плагином {"Pilot-Converter"}. Обновите {result.ProductName} до версии 14.0.0.2901 или старше", "Pilot-Converter", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        private static string GetFullName(IntPtr hwnd)
        {
            // The window handle leads to its process id and then to the executable's path.
            uint processId = 0;
            GetWindowThreadProcessId(hwnd, out processId);
            return Process.GetProcessById((int)processId).MainModule.FileName;
        }
    }
}
