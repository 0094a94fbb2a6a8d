/*
 * Wraps the Win32 shell folder browser for WPF callers. ShowDialog turns RootFolder into an item
 * ID list and fills a Browseinfo with the owner handle, Description, the option bits and a managed
 * callback, then runs SHBrowseForFolder. The callback preselects DirectoryPath when the dialog
 * opens and enables OK only for items that have a file-system path. On success the chosen ID list
 * becomes the path stored in DirectoryPath, and the shell's ID lists go back through the shell
 * IMalloc. The option bits live in one integer changed by SetOptionField.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Pilot.VisualElements
{
    public class FolderPickerDialog
    {
        /// <summary>
        /// Message codes for the browse callback and the dialog; 0x0400 is WM_USER, and
        /// SETSELECTION exists in an ANSI and a wide form.
        /// </summary>
        public const int BFFM_INITIALIZED = 1;
        public const int BFFM_SELCHANGED = 2;
        public const int BFFM_SETSELECTIONA = (0x0400 + 102);
        public const int BFFM_SETSELECTIONW = (0x0400 + 103);
        public const int BFFM_ENABLEOK = (0x0400 + 101);
        private const int MAX_PATH = 260;
        /// <summary>
        /// Same value as BffStyles.NewDialogStyle, ORed into the caller's options on every
        /// ShowDialog call.
        /// </summary>
        private const int PRIVATE_OPTIONS = 0x00000040;
        public static uint BffmSetselection = 0;

        /// <summary>
        /// Starts as RestrictToFilesystem | RestrictToDomain (0x0001 | 0x0002), so OnlyFileSystem
        /// is true until cleared.
        /// </summary>
        private int _publicOptions = 0x0003;
        private Environment.SpecialFolder _rootFolder;
        private string _directoryPath = string.Empty;
        private Bffcallback _callback;
        /// <summary>
        /// Set by ShowDialog once the user confirms an item and cleared by the DirectoryPath
        /// setter; while set, reading DirectoryPath demands path-discovery permission on the stored
        /// path.
        /// </summary>
        private bool _directoryPathNeedsCheck;

        static FolderPickerDialog()
        {
            // SystemDefaultCharSize is 2 on Unicode Windows, giving 0x0400 + 103 = 1127
            // (BFFM_SETSELECTIONW); a size of 1 gives 1126.
            if (Marshal.SystemDefaultCharSize == 1)
            {
                BffmSetselection = BFFM_SETSELECTIONA;
            }
            else
            {
                BffmSetselection = BFFM_SETSELECTIONW;
            }
        }

        [Flags]
        public enum BffStyles : int
        {
            RestrictToFilesystem = 0x0001,
            RestrictToDomain = 0x0002,
            NewDialogStyle = 0x0040
        }
        /// <summary>
        /// Mirrors the native BROWSEINFO layout, so field order and types must stay as they are;
        /// lpfn marshals the delegate as a native function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct Browseinfo
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszTitle;
            public int ulFlags;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public Bffcallback lpfn;
            public IntPtr lParam;
            public int iImage;
        }
        /// <summary>
        /// Signature of the native browse callback; uMsg carries a BFFM_ code and lParam its data,
        /// such as the newly selected ID list for BFFM_SELCHANGED.
        /// </summary>
        public delegate int Bffcallback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int msg, int wparam, int lparam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int msg, int wparam, IntPtr lparam);
        [DllImport("Shell32.DLL")]
        public static extern int SHGetMalloc(out IMalloc ppMalloc);
        [DllImport("Shell32.DLL")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);
        [DllImport("Shell32.DLL")]
        public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder path);
        [DllImport("Shell32.DLL")]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);
        [DllImport("Shell32.DLL", CharSet = CharSet.Auto)]
        public static extern IntPtr SHBrowseForFolder(ref Browseinfo bi);

        public Environment.SpecialFolder RootFolder
        {
            get
            {
                return _rootFolder;
            }
            set
            {
                // The demand runs before the assignment, so in a restricted code-access-security
                // context this throws SecurityException and the old root stays.
                new System.Security.Permissions.UIPermission(System.Security.Permissions.UIPermissionWindow.AllWindows).Demand();
                _rootFolder = value;
            }
        }

        public string Description { get; set; }

        /// <summary>
        /// Event and flag values for SHChangeNotify, which tells the shell that items changed; the
        /// flags say whether dwItem1 and dwItem2 are ID lists, paths, printer names or DWORDs.
        /// </summary>
        [Flags]
        public enum HChangeNotifyEventId
        {
            ShcneRenameitem = 0x00000001,
            ShcneCreate = 0x00000002,
            ShcneDelete = 0x00000004,
            ShcneMkdir = 0x00000008,
            ShcneRmdir = 0x00000010,
            ShcneMediainserted = 0x00000020,
            ShcneMediaremoved = 0x00000040,
            ShcneDriveremoved = 0x00000080,
            ShcneDriveadd = 0x00000100,
            ShcneNetshare = 0x00000200,
            ShcneNetunshare = 0x00000400,
            ShcneAttributes = 0x00000800,
            ShcneUpdatedir = 0x00001000,
            ShcneUpdateitem = 0x00002000,
            ShcneServerdisconnect = 0x00004000,
            ShcneUpdateimage = 0x00008000,
            ShcneDriveaddgui = 0x00010000,
            ShcneRenamefolder = 0x00020000,
            ShcneFreespace = 0x00040000,
            ShcneExtendedEvent = 0x04000000,
            ShcneAssocchanged = 0x08000000,
            ShcneAllevents = 0x7FFFFFFF
        }
        [Flags]
        public enum HChangeNotifyFlags
        {
            ShcnfIdlist = 0x0000,
            ShcnfPathw = 0x0005,
            ShcnfPatha = 0x0001,
            ShcnfPrinterw = 0x0006,
            ShcnfPrintera = 0x0002,
            ShcnfDword = 0x0003,
            ShcnfFlush = 0x1000,
            ShcnfFlushnowait = 0x2000
        }
        /// <summary>
        /// Shell task allocator interface (IID_IMalloc); ID lists handed out by the shell are
        /// released through its Free rather than Marshal.FreeHGlobal.
        /// </summary>
        [Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMalloc
        {
            [PreserveSig]
            IntPtr Alloc([In] Int32 cb);
            [PreserveSig]
            IntPtr Realloc([In] IntPtr pv, [In] Int32 cb);
            [PreserveSig]
            void Free([In] IntPtr pv);
            [PreserveSig]
            Int32 GetSize([In] IntPtr pv);
            [PreserveSig]
            Int32 DidAlloc(IntPtr pv);
            [PreserveSig]
            void HeapMinimize();
        }
        public bool OnlyFileSystem
        {
            get
            {
                return (_publicOptions & (int)BffStyles.RestrictToFilesystem) != 0;
            }
            set
            {
                SetOptionField((int)BffStyles.RestrictToFilesystem, value);
            }
        }
        public string DirectoryPath
        {
            get
            {
                // An empty path needs no permission check and is returned as is.
                if (string.IsNullOrEmpty(_directoryPath))
                {
                    return _directoryPath;
                }

                if (_directoryPathNeedsCheck)
                {
                    new System.Security.Permissions.FileIOPermission(
                        System.Security.Permissions.FileIOPermissionAccess.PathDiscovery, _directoryPath)
                        .Demand();
                }

                return _directoryPath;
            }
            set
            {
                // Null is stored as an empty string, so the callback's Length test never sees
                // null; assigning clears the check flag because the caller supplied the value.
                _directoryPath = value ?? string.Empty;
                _directoryPathNeedsCheck = false;
            }
        }
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(HChangeNotifyEventId wEventId, HChangeNotifyFlags uFlags,
                                                 IntPtr dwItem1, IntPtr dwItem2);
        /// <summary>
        /// Returns the shell's task allocator, which ShowDialog uses to free the ID lists the shell
        /// returned.
        /// </summary>
        private static IMalloc GetShMalloc()
        {
            IMalloc malloc;
            SHGetMalloc(out malloc);
            return malloc;
        }
        public bool ShowDialog()
        {
            // The owner is the application's active window; SingleOrDefault gives null when none
            // is active and throws InvalidOperationException when more than one reports IsActive.
            return ShowDialog(Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive));
        }
        public bool ShowDialog(Window ownerWindow)
        {
            IntPtr pidl;
            IntPtr ownerHandle = new WindowInteropHelper(ownerWindow).Handle;
            // The SpecialFolder value is passed as the CSIDL number; pidl stays zero when the
            // folder cannot be resolved, and the dialog is then not shown.
            SHGetSpecialFolderLocation(ownerHandle, (int)_rootFolder, out pidl);

            if (pidl == IntPtr.Zero)
            {
                return false;
            }

            // Example: with the default 0x0003, 0x0003 | 0x0040 gives 0x0043.
            int publicOptions = _publicOptions | PRIVATE_OPTIONS;
            IntPtr ptrResult = IntPtr.Zero;
            IntPtr ptrDisplayName = IntPtr.Zero;
            IntPtr runtimeCallablePointer = IntPtr.Zero;
            Browseinfo bi;
            IntPtr pszDisplayName;
            StringBuilder strDirectoryPath;
            IMalloc malloc;
            try
            {
                bi = new Browseinfo();

                pszDisplayName = Marshal.AllocHGlobal(MAX_PATH);
                ptrDisplayName = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);
                runtimeCallablePointer = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);

                // Held in a field so the delegate stays reachable while native code calls it
                // through lpfn; the finally block drops it again.
                _callback = FolderBrowserCallback;

                bi.pidlRoot = pidl;
                bi.hwndOwner = ownerHandle;
                bi.pszDisplayName = ptrDisplayName;
                bi.lpszTitle = Description;
                bi.ulFlags = publicOptions;
                bi.lpfn = _callback;
                bi.lParam = IntPtr.Zero;
                bi.iImage = 0;

                // Blocks until the dialog closes; returns the chosen item's ID list, or zero on
                // cancel.
                ptrResult = SHBrowseForFolder(ref bi);
                Marshal.FreeHGlobal(pszDisplayName);

                if (ptrResult == IntPtr.Zero)
                {
                    return false;
                }

                // Set before the conversion, so it stays true even when conversion fails and
                // ShowDialog returns false.
                _directoryPathNeedsCheck = true;

                strDirectoryPath = new StringBuilder(MAX_PATH);

                // Returns 0 for items without a file-system path, such as virtual folders;
                // DirectoryPath then keeps its earlier value.
                if (SHGetPathFromIDList(ptrResult, strDirectoryPath) == 0)
                {
                    return false;
                }

                _directoryPath = strDirectoryPath.ToString();
            }
            finally
            {
                // Runs on every exit once pidl exists, including cancel and failed conversion:
                // shell ID lists return to the shell allocator and HGlobal buffers to Marshal.
                malloc = GetShMalloc();
                malloc.Free(pidl);

                if (ptrResult != IntPtr.Zero)
                {
                    malloc.Free(ptrResult);
                }

                if (runtimeCallablePointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(runtimeCallablePointer);
                }

                if (ptrDisplayName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrDisplayName);
                }

                // Clearing the field lets the delegate be collected once the dialog has closed.
                _callback = null;
            }

            return true;
        }

        /// <summary>
        /// Called by the shell while the dialog runs; it returns 0 for every message.
        /// </summary>
        private int FolderBrowserCallback(IntPtr hwnd, uint umsg, IntPtr lparam, IntPtr lpdata)
        {
            switch (umsg)
            {
                case BFFM_INITIALIZED:
                    {
                        if (_directoryPath.Length != 0)
                        {
                            // wParam 1 tells the dialog that lParam is a path string, here a
                            // Unicode copy in global memory; the selection is sent synchronously,
                            // then posted again after a 300 ms pause.
                            SendMessage(hwnd, BffmSetselection, 1, Marshal.StringToHGlobalUni(_directoryPath));
                            Thread.Sleep(300);
                            PostMessage(
                                hwnd,
                                (int)BffmSetselection,
                                1,
                                Marshal.StringToHGlobalUni(
                                    _directoryPath));
                        }
                    }
                    break;

                case BFFM_SELCHANGED:
                    {
                        // For BFFM_SELCHANGED, lparam is the ID list of the newly selected item.
                        IntPtr runtimeCallablePointer = lparam;
                        if (runtimeCallablePointer != IntPtr.Zero)
                        {
                            IntPtr checkPathPointer = Marshal.AllocHGlobal(MAX_PATH * Marshal.SystemDefaultCharSize);

                            // Only the success flag is used; the buffer just gives
                            // SHGetPathFromIDList somewhere to write and is freed at once.
                            bool bRes = SHGetPathFromIDList(runtimeCallablePointer, checkPathPointer);
                            Marshal.FreeHGlobal(checkPathPointer);

                            // A nonzero lParam enables OK and zero disables it, so an item with no
                            // file-system path cannot be confirmed.
                            SendMessage(hwnd, BFFM_ENABLEOK, IntPtr.Zero, bRes ? 1 : IntPtr.Zero);
                        }
                    }
                    break;
            }

            return 0;
        }
        /// <summary>
        /// Example: with _publicOptions 0x0003, SetOptionField(0x0001, false) leaves 0x0002, and
        /// SetOptionField(0x0001, true) restores 0x0003.
        /// </summary>
        private void SetOptionField(int mask, bool turnOn)
        {
            if (turnOn)
            {
                _publicOptions |= mask;
            }
            else
            {
                _publicOptions &= ~mask;
            }
        }
    }
}
