/*
 * Handles a desktop shortcut that opens the recycle bin view at start-up. Create writes a shortcut
 * that launches the entry executable with the -RecycleBinCommand argument, and
 * IsRecycleBinRequestArgs detects that argument on the command line. Both methods log and swallow
 * exceptions, so a failure gives false or no shortcut rather than an error.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Dialogs.RecycleBin
{
    internal class RecycleBinLink
    {
        public const string SHOW_RECYCLE_BIN_ARG = "RecycleBinCommand";

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(RecycleBinLink));

        // Метод, определяющий, является ли данный аргумент просьбой открыть компонент "Корзина" при запуске Pilot-ICE
        public static bool IsRecycleBinRequestArgs(string[] args)
        {
            try
            {
                // Substring match, so the leading dash that Create adds still matches; a null
                // array or element throws, is logged, and yields false.
                return args.FirstOrDefault(a => a.Contains(SHOW_RECYCLE_BIN_ARG)) != null;
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(IsRecycleBinRequestArgs)}()", ex);
            }
            return false;
        }

        public static void Create(string filename)
        {
            try
            {
                // The COM object is used late-bound through dynamic; each COM object is released
                // in its own finally, so the shell object is freed even when creating or saving
                // the shortcut fails.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                try
                {
                    dynamic shortcut = shell.CreateShortcut(filename);
                    try
                    {
                        var executable = System.Reflection.Assembly.GetEntryAssembly();
                        // GetEntryAssembly can be null when the process was not started from a
                        // managed executable, and the fixed install path is then used.
                        shortcut.TargetPath = executable != null ?
                            executable.Location :
                            "%ProgramFiles%\\WELLETEC\\Pilot-ICE\\Welletec.Pilot.PilotICE.exe";
                        // SHELL32.dll, 31 - это иконка корзины ОС            
                        shortcut.IconLocation = "%SystemRoot%\\system32\\SHELL32.dll, 31";
                        shortcut.Description = $"{SpecialDirectoryProvider.ProductName} {Properties.Resources.RecycleBin}";
                        shortcut.Arguments = $"-{SHOW_RECYCLE_BIN_ARG}";
                        shortcut.Save();
                    }
                    finally
                    {
                        Marshal.FinalReleaseComObject(shortcut);
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(shell);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"{nameof(RecycleBinLink)}.{nameof(Create)}()", ex);
            }
        }
    }
}
