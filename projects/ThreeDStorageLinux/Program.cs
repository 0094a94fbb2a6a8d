/*
 * Starts the Avalonia application App with platform detection and ReactiveUI, under the classic
 * desktop lifetime with the command-line arguments.
 */
using System;
using Avalonia;
using Avalonia.ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux
{
    // The start of the Linux storage client (006).
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>().UsePlatformDetect().UseReactiveUI();
        }
    }
}
