/*
 * Looks up how the Windows shell describes a file name or extension. SHGetFileInfo returns its
 * type name and a small icon; the native icon is copied into a WPF ImageSource and freed, and the
 * pair is returned as a FileTypeDescription. The lookup uses the passed attributes instead of the
 * disk, so the file need not exist. A failure, including an exception, gives the shared Unknown
 * instance, which has an empty type name and the theme's file icon.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media.Effects;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    class FileTypeDescription
    {
        #region Fields

        /// <summary>
        /// Mirrors the native structure field by field in Unicode. The field order and the fixed
        /// string sizes must match it, or the marshaller reads the fields at the wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Shfileinfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Win32 file attribute bits. FILE_ATTRIBUTE_NORMAL is passed as the attributes the shell
        /// should assume for the name.
        /// </summary>
        private const uint
            FILE_ATTRIBUTE_READONLY = 1, // 0x00000001
            FILE_ATTRIBUTE_HIDDEN = 2, // 0x00000002
            FILE_ATTRIBUTE_SYSTEM = 4, // 0x00000004
            FILE_ATTRIBUTE_DIRECTORY = 16, // 0x00000010
            FILE_ATTRIBUTE_ARCHIVE = 32, // 0x00000020
            FILE_ATTRIBUTE_DEVICE = 64, // 0x00000040
            FILE_ATTRIBUTE_NORMAL = 128, // 0x00000080
            FILE_ATTRIBUTE_TEMPORARY = 256, // 0x00000100
            FILE_ATTRIBUTE_SPARSE_FILE = 512, // 0x00000200
            FILE_ATTRIBUTE_REPARSE_POINT = 1024, // 0x00000400
            FILE_ATTRIBUTE_COMPRESSED = 2048, // 0x00000800
            FILE_ATTRIBUTE_OFFLINE = 4096, // 0x00001000
            FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 8192, // 0x00002000
            FILE_ATTRIBUTE_ENCRYPTED = 16384, // 0x00004000
            FILE_ATTRIBUTE_VIRTUAL = 65536; // 0x00010000

        private const uint
            SHGFI_ICON = 256, // 0x000000100     get icon
            SHGFI_DISPLAYNAME = 512, // 0x000000200     get display name
            SHGFI_TYPENAME = 1024, // 0x000000400     get type name
            SHGFI_ATTRIBUTES = 2048, // 0x000000800     get attributes
            SHGFI_ICONLOCATION = 4096, // 0x000001000     get icon location
            SHGFI_EXETYPE = 8192, // 0x000002000     return exe type
            SHGFI_SYSICONINDEX = 16384, // 0x000004000     get system icon index
            SHGFI_LINKOVERLAY = 32768, // 0x000008000     put a link overlay on icon
            SHGFI_SELECTED = 65536, // 0x000010000     show icon in selected state
            SHGFI_ATTR_SPECIFIED = 131072; // 0x000020000     get only specified attributes

        private const uint
            SHGFI_LARGEICON = 0, // 0x000000000     get large icon
            SHGFI_SMALLICON = 1, // 0x000000001     get small icon
            SHGFI_OPENICON = 2, // 0x000000002     get open icon
            SHGFI_SHELLICONSIZE = 4, // 0x000000004     get shell size icon
            SHGFI_PIDL = 8, // 0x000000008     pszPath is a pidl
            SHGFI_USEFILEATTRIBUTES = 16; // 0x000000010     use passed dwFileAttribute

        #endregion

        #region DllImports

        [DllImport("shell32", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            out Shfileinfo psfi,
            uint cbFileInfo,
            uint flags
        );

        /// <summary>
        /// Frees an icon handle. This is needed because disposing a System.Drawing.Icon made with
        /// FromHandle does not release the handle.
        /// </summary>
        [DllImport("user32", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr hIcon);

        #endregion

        public FileTypeDescription(string typeName, ImageSource icon)
        {
            TypeName = typeName;
            Icon = icon;
        }

        public string TypeName { get; private set; }

        public ImageSource Icon { get; private set; }

        /// <summary>
        /// Shared fallback built once, when the type is initialized; every failed lookup returns
        /// this same instance.
        /// </summary>
        private static readonly FileTypeDescription Unknown = new FileTypeDescription(String.Empty,
            Theme.Icons.Instance.FileIcon);

        public static FileTypeDescription GetFileTypeDescription(string fileNameOrExtension)
        {
            try
            {
                Shfileinfo shfileinfo;
                // ICON | SMALLICON | USEFILEATTRIBUTES | TYPENAME is 256 + 1 + 16 + 1024 = 1297.
                // It asks for a small icon plus the type name, worked out from the name and
                // FILE_ATTRIBUTE_NORMAL rather than from a file on disk.
                const uint flags =
                    SHGFI_ICON |
                    SHGFI_SMALLICON |
                    SHGFI_USEFILEATTRIBUTES |
                    SHGFI_TYPENAME;

                // Get small icon
                IntPtr imageListHandle = SHGetFileInfo(
                        fileNameOrExtension,
                        FILE_ATTRIBUTE_NORMAL,
                        out shfileinfo,
                        (uint)Marshal.SizeOf(typeof(Shfileinfo)),
                        flags
                    );

                // A zero return means the shell call failed; a success without an icon handle also
                // falls back to Unknown.
                if (IntPtr.Zero != imageListHandle)
                {
                    if (shfileinfo.hIcon == IntPtr.Zero)
                        return Unknown;

                    // The Icon wraps the shell's handle without owning it, so once the handle has
                    // been copied into an ImageSource it is freed with DestroyIcon.
                    Icon icon = System.Drawing.Icon.FromHandle(shfileinfo.hIcon);
                    ImageSource imageSource = ImageSourceFromIcon(icon);
                    icon.Dispose();

                    DestroyIcon(shfileinfo.hIcon);
                    return new FileTypeDescription(shfileinfo.szTypeName, imageSource);
                }
            }
            catch
            {
                return Unknown;
            }

            return Unknown;
        }

        private static ImageSource ImageSourceFromIcon(Icon icon)
        {
            ImageSource result;
            // interim hIcon value
            IntPtr hicon = icon.ToBitmap().GetHicon();
            using (Icon icon2 = System.Drawing.Icon.FromHandle(hicon))
            {
               // Only a 16 by 16 area of the icon is taken into the BitmapSource.
               result = Imaging.CreateBitmapSourceFromHIcon
                    (icon2.Handle, new Int32Rect(0, 0, 16, 16), BitmapSizeOptions.FromEmptyOptions());
            }
            DestroyIcon(hicon);
            return result;
        }
    }
}
