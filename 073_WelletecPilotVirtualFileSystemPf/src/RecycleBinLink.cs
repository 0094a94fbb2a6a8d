/*
 * Detects a command-line request to show the recycle bin and creates a shell shortcut that
 * produces that request. Create builds the shortcut through a late-bound COM object and points it
 * back at the running executable with the recycle-bin argument. IsRecycleBinRequestArgs is the
 * other half and recognises that argument on the next launch. Neither method lets an exception
 * escape; both log the failure instead.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Properties;
using log4net;

#pragma warning disable 1591

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class RecycleBinLink
    {
        public const string SHOW_RECYCLE_BIN_ARG = "RecycleBinCommand";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(RecycleBinLink));

        /// <summary>
        /// Matches by substring, so the "-RecycleBinCommand" written by Create is detected. A null
        /// array, or a null entry reached before any match, throws; the error is logged and the
        /// result is false.
        /// </summary>
        public static bool IsRecycleBinRequestArgs(string[] args)
        {
            try
            {
                return args.FirstOrDefault(a => a.Contains(SHOW_RECYCLE_BIN_ARG)) != null;
            }
            catch (Exception ex)
            {
                Logger.Error("IsRecycleBinRequestArgs()", ex);
            }

            return false;
        }

        public static void Create(string filename)
        {
            try
            {
                // Late binding through dynamic means the member calls below are resolved at run
                // time on the COM object.
                Type tShellLink = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                dynamic link = Activator.CreateInstance(tShellLink);
                try
                {
                    dynamic shortcut = link.CreateShortcut(filename);
                    try
                    {
                        var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                        // Falls back to a fixed install path when there is no managed entry
                        // assembly.
                        shortcut.TargetPath = entryAssembly != null ? entryAssembly.Location
                            : "%ProgramFiles%\\WELLETEC\\Pilot-ICE\\Welletec.Pilot.PilotICE.exe";
                        shortcut.IconLocation = "%SystemRoot%\\system32\\SHELL32.dll, 31";
                        shortcut.Description = string.Format("{0} {1}", SpecialDirectoryProvider.ProductName, Resources.RecycleBin);
                        shortcut.Arguments = string.Format("-{0}", SHOW_RECYCLE_BIN_ARG);

                        shortcut.Save();
                    }
                    finally
                    {
                        // The shortcut is released before the object that created it, and each
                        // release also runs when saving fails.
                        System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shortcut);
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(link);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed Save, leaves no shortcut file behind and is only
                // logged.
                Logger.Error("RecycleBinLink.Create()", ex);
            }
        }
    }
}
