/*
 * Builds the list of programs that can open files of a given extension by reading four registry
 * locations in turn: two under the classes root and two under the current user's Explorer
 * file-extension settings. Each prog ID or executable name found goes through AddApplication,
 * which asks FileAssociation.GetAppInfo for the friendly name, command, executable and DDE fields,
 * skips incomplete entries and replaces an earlier entry with the same friendly name. Load must
 * run before Applications is read, and each call starts a new list. Icons are taken from the
 * executable and turned into frozen WPF images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Client.Tools;
using Microsoft.Win32;

namespace Welletec.Pilot.Client.FileAssociation
{
    public class AssociatedProgramsLoader
    {
        /// <summary>
        /// {0} receives the extension, so ".txt" gives ".txt\OpenWithProgIDs"; the first and fourth
        /// paths are opened under HKEY_CLASSES_ROOT, the second and third under HKEY_CURRENT_USER.
        /// </summary>
        private const string REG_PATH1 = @"{0}\OpenWithProgIDs";
        private const string REG_PATH2 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithProgids";
        private const string REG_PATH3 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}\OpenWithList";
        private const string REG_PATH4 = @"{0}\OpenWithList";

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates in ExtractIcon, which the garbage
        /// collector does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Null until Load has run.
        /// </summary>
        public List<ApplicationInfo> Applications { get; private set; }
       
        public void Load(string ext)
        {
            // A fresh list per call keeps programs found for an earlier extension out of this
            // result.
            Applications = new List<ApplicationInfo>();
            LoadApplications(ext);
        }

        private void LoadApplications(string ext)
        {
            using (var subKey1 = Registry.ClassesRoot.OpenSubKey(string.Format(REG_PATH1, ext)))
            {
                if (subKey1 != null)
                {
                    // The value names themselves are used as prog IDs; their data is not read.
                    foreach (var valueName in subKey1.GetValueNames())
                    {
                        AddApplication(ext, valueName, false);
                    }
                }
            }
            // Sources are read in a fixed order, and because AddApplication replaces an entry with
            // the same friendly name, a later source overrides an earlier one.
            using (var subKey2 = Registry.CurrentUser.OpenSubKey(string.Format(REG_PATH2, ext)))
            {
                if (subKey2 != null)
                {
                    foreach (var valueName in subKey2.GetValueNames())
                    {
                        AddApplication(ext, valueName, false);
                    }
                }
            }
            using (var subKey3 = Registry.CurrentUser.OpenSubKey(string.Format(REG_PATH3, ext)))
            {
                if (subKey3 != null)
                {
                    // MRUList is read as a string whose characters each name a value in the same
                    // key; "ba" reads value "b" and then "a", and each value's text is passed on
                    // as an executable name.
                    var mruList = (string)subKey3.GetValue("MRUList");
                    if (mruList != null)
                    {
                        foreach (var a in mruList)
                        {
                            var val = subKey3.GetValue(a.ToString());
                            if (val != null)
                            {
                                AddApplication(ext, val.ToString(), true);
                            }
                        }
                    }
                }
            }
            using (var subKey4 = Registry.ClassesRoot.OpenSubKey(string.Format(REG_PATH4, ext)))
            {
                if (subKey4 != null)
                {
                    // Here the subkey names, not value names, are taken as executable names.
                    foreach (var exeName in subKey4.GetSubKeyNames())
                    {
                        AddApplication(ext, exeName, true);
                    }
                }
            }
        }

        private void AddApplication(string ext, string progid, bool byExeName)
        {
            // With byExeName set, the lookup starts from an executable name instead of a prog ID.
            var flags = Assocf.None;
            if (byExeName)
                flags = Assocf.InitByexename;

            string appName = FileAssociation.GetAppInfo(flags, Assocstr.Friendlyappname, progid);
            string command = FileAssociation.GetAppInfo(flags, Assocstr.Command, progid);
            string exe = FileAssociation.GetAppInfo(flags, Assocstr.Executable, progid);
            
            // An entry is kept only if friendly name, command and executable are all non-empty;
            // the DDE fields may be empty.
            if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(command) || string.IsNullOrEmpty(exe))
                return;

            var ddeApp = FileAssociation.GetAppInfo(flags, Assocstr.Ddeapplication, progid);
            var ddeTopic = FileAssociation.GetAppInfo(flags, Assocstr.Ddetopic, progid);
            var ddeCmd = FileAssociation.GetAppInfo(flags, Assocstr.Ddecommand, progid);

            // Matching uses case-sensitive ordinal Equals on the friendly name; the replaced
            // program moves to the end of the list.
            var oldObject = Applications.Find(a => a.Name.Equals(appName));
            if(oldObject != null)
                Applications.Remove(oldObject);

            // May be null when no icon could be extracted; the program is still added.
            ImageSource imageSource = ExtractIcon(exe);
            Applications.Add(new ApplicationInfo
            {
                Command = command,
                Name = appName,
                Executable = exe,
                FileExtension = ext,
                DdeName = ddeApp,
                DdeCommand = ddeCmd,
                DdeTopic = ddeTopic,
                ImageSource = imageSource
            });
        }

        private ImageSource ExtractIcon(string fileName)
        {
            try
            {
                var icon = Icon.ExtractAssociatedIcon(fileName);
                if (icon == null)
                    return null;

                Bitmap bitmap = icon.ToBitmap();
                var hBitmap = bitmap.GetHbitmap();
                BitmapSource result = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the image read-only so it can be used from threads other than the
                // one that created it.
                result.Freeze();

                DeleteObject(hBitmap);
                bitmap.Dispose();
                icon.Dispose();

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
