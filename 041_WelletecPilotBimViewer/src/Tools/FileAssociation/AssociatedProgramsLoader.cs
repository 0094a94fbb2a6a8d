/*
 * Builds the list of programs offered for opening a file extension. It reads four Windows registry
 * sources in a fixed order: ProgIDs under HKCR, ProgIDs and the MRU-ordered executable list under
 * HKCU Explorer FileExts, and executable subkeys under HKCR. It resolves each candidate through
 * FileAssociation into a name, a command, an executable and DDE data. Entries are keyed by
 * friendly name, so a program found in a later source replaces the earlier entry and moves to the
 * end of the list. Applications holds the result of the most recent Load call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    public class AssociatedProgramsLoader
    {
        /// <summary>
        /// The {0} placeholders take the extension including its dot, for example ".ifc". Paths 1
        /// and 4 are opened under HKEY_CLASSES_ROOT, and paths 2 and 3 under HKEY_CURRENT_USER.
        /// </summary>
        private const string REG_PATH1 = @"{0}\OpenWithProgIDs";
        private const string REG_PATH2 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithProgids";
        private const string REG_PATH3 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithList";
        private const string REG_PATH4 = @"{0}\OpenWithList";
        public List<ApplicationInfo> Applications { get; private set; }

        /// <summary>
        /// Frees the GDI bitmap handle created by Bitmap.GetHbitmap, which the garbage collector
        /// does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Starts from a fresh list each time, so results from an earlier extension are discarded.
        /// </summary>
        public void Load(string ext)
        {
            Applications = new List<ApplicationInfo>();
            LoadApplications(ext);
        }
        
        private void LoadApplications(string ext)
        {
            // 
            // https://docs.microsoft.com/en-us/windows/win32/shell/fa-file-types#opening
            // 
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format(REG_PATH1, ext)))
            {
                if (key != null)
                {
                    // Under OpenWithProgIDs the value names themselves are the ProgIDs, so the
                    // value data is not read.
                    var names = key.GetValueNames();
                    foreach (string valueName in names)
                    {
                        AddApplication(ext, valueName, false);
                    }
                }
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(REG_PATH2, ext)))
            {
                if (key != null)
                {
                    var names = key.GetValueNames();
                    foreach (string valueName in names)
                    {
                        AddApplication(ext, valueName, false);
                    }
                }
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(string.Format(REG_PATH3, ext)))
            {
                if (key != null)
                {
                    // MRUList is a string in which each character names a value holding an
                    // executable name. For example, "ba" reads value "b" and then value "a".
                    // Because later duplicates replace earlier ones, "a" ends up last in the list.
                    object objMruList = key.GetValue("MRUList");
                    if (objMruList != null)
                    {
                        foreach (char c in (string)objMruList)
                        {
                            object objValue = key.GetValue(c.ToString());
                            if (objValue != null)
                            {
                                AddApplication(ext, objValue.ToString(), true);
                            }
                        }
                    }
                }
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format(REG_PATH4, ext)))
            {
                if (key != null)
                {
                    // Here the subkey names are executable names rather than ProgIDs, hence
                    // byExeName is true.
                    var names = key.GetSubKeyNames();
                    foreach (string valueName in names)
                    {
                        AddApplication(ext, valueName, true);
                    }
                }
            }
        }

        private void AddApplication(string ext, string progid, bool byExeName)
        {
            // InitByexename makes the shell query treat progid as an executable file name instead
            // of a ProgID.
            Assocf assocf = Assocf.None;
            if (byExeName)
                assocf = Assocf.InitByexename;
            string appName = FileAssociation.GetAppInfo(assocf, Assocstr.Friendlyappname, progid);
            string command = FileAssociation.GetAppInfo(assocf, Assocstr.Command, progid);
            string executable = FileAssociation.GetAppInfo(assocf, Assocstr.Executable, progid);
            // A candidate is skipped unless the friendly name, the command and the executable all
            // resolve to non-empty text. The DDE fields may stay empty.
            if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(command) || string.IsNullOrEmpty(executable))
                return;
            string ddeApplication = FileAssociation.GetAppInfo(assocf, Assocstr.Ddeapplication, progid);
            string ddeTopic = FileAssociation.GetAppInfo(assocf, Assocstr.Ddetopic, progid);
            string ddeCommand = FileAssociation.GetAppInfo(assocf, Assocstr.Ddecommand, progid);
            // Name matching uses ordinal, case-sensitive Equals.
            ApplicationInfo existing = Applications.Find(a => a.Name.Equals(appName));
            if (existing != null)
                Applications.Remove(existing);
            ImageSource imageSource = ExtractIcon(executable);
            Applications.Add(new ApplicationInfo
            {
                Command = command,
                Name = appName,
                Executable = executable,
                FileExtension = ext,
                DdeName = ddeApplication,
                DdeCommand = ddeCommand,
                DdeTopic = ddeTopic,
                ImageSource = imageSource
            });
        }

        /// <summary>
        /// Converts the executable's associated icon into a frozen WPF BitmapSource, which lets it
        /// be used from other threads. Any exception, for example from a path that does not exist,
        /// gives null and no icon.
        /// </summary>
        private ImageSource ExtractIcon(string fileName)
        {
            try
            {
                Icon icon = Icon.ExtractAssociatedIcon(fileName);
                if (icon == null)
                    return null;
                Bitmap bmp = icon.ToBitmap();
                IntPtr hBmp = bmp.GetHbitmap();
                BitmapSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                wpfBitmap.Freeze();
                DeleteObject(hBmp);
                bmp.Dispose();
                icon.Dispose();
                return wpfBitmap;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
