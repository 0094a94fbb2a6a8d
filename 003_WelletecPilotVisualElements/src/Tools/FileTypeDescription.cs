/*
 * Looks up a file's shell type name and small icon, converts the native icon into a frozen WPF
 * image and releases the native handles. When the shell call fails, returns no icon or throws, the
 * shared Unknown description with an empty name and the theme's generic file icon is returned
 * instead. Because SHGFI_USEFILEATTRIBUTES is passed, the shell works from the name or extension
 * alone, so the file need not exist.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Theme;

    /// <summary>
    /// Методы для работы с типами файлов и их иконками
    /// </summary>
    public class FileTypeDescription
    {
        /// <summary>
        /// Managed layout of the shell's file info structure; the display and type names are fixed
        /// character buffers of 260 and 80, and the Auto charset matches the Auto marshalling of
        /// SHGetFileInfo so both use the same string width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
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
        /// Of these attribute values only FILE_ATTRIBUTE_NORMAL is used, as the attributes the
        /// shell assumes for the name when SHGFI_USEFILEATTRIBUTES is set.
        /// </summary>
        const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
        const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
        const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
        const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
        const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
        const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
        const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000;
        const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
        const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;
        const uint FILE_ATTRIBUTE_VIRTUAL = 0x00010000;

        /// <summary>
        /// Flags for SHGetFileInfo, combined bitwise; the lookup below asks for the icon in small
        /// size, the type name, and use of the passed attributes instead of reading the file.
        /// </summary>
        const uint SHGFI_ICON = 0x000000100;     // get icon
        const uint SHGFI_DISPLAYNAME = 0x000000200;     // get display name
        const uint SHGFI_TYPENAME = 0x000000400;     // get type name
        const uint SHGFI_ATTRIBUTES = 0x000000800;     // get attributes
        const uint SHGFI_ICONLOCATION = 0x000001000;     // get icon location
        const uint SHGFI_EXETYPE = 0x000002000;     // return exe type
        const uint SHGFI_SYSICONINDEX = 0x000004000;     // get system icon index
        const uint SHGFI_LINKOVERLAY = 0x000008000;     // put a link overlay on icon
        const uint SHGFI_SELECTED = 0x000010000;     // show icon in selected state
        const uint SHGFI_ATTR_SPECIFIED = 0x000020000;     // get only specified attributes
        const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        const uint SHGFI_SMALLICON = 0x000000001;     // get small icon
        const uint SHGFI_OPENICON = 0x000000002;     // get open icon
        const uint SHGFI_SHELLICONSIZE = 0x000000004;     // get shell size icon
        const uint SHGFI_PIDL = 0x000000008;     // pszPath is a pidl
        const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute

        /// <summary>
        /// Shared fallback returned for every failed lookup, created once when the class is first
        /// used.
        /// </summary>
        private static readonly FileTypeDescription Unknown = new FileTypeDescription(string.Empty, Icons.Instance.FileIcon);

        [DllImport("shell32", CharSet = CharSet.Auto)]
        extern static IntPtr SHGetFileInfo(string pszPath,
            uint dwFileAttributes, out Shfileinfo psfi,
            uint cbFileInfo, uint flags);

        [DllImport("user32", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        public static extern bool DeleteObject(IntPtr hObject);

        public FileTypeDescription(string typeName, ImageSource icon)
        {
            TypeName = typeName;
            Icon = icon;
        }

        public string TypeName { get; private set; }

        public ImageSource Icon { get; private set; }

        /// <summary>
        /// Возвращает произвольный тип описания файла
        /// </summary>
        public static FileTypeDescription GetFileTypeDescription(string fileNameOrExtension)
        {
            try
            {
                Shfileinfo shfi;

                // A non-zero return means the call succeeded; the size argument tells the shell
                // how large the marshalled structure is.
                if (IntPtr.Zero != SHGetFileInfo(fileNameOrExtension, FILE_ATTRIBUTE_NORMAL, out shfi,
                            (uint)Marshal.SizeOf(typeof(Shfileinfo)),
                               SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES | SHGFI_TYPENAME ))
                {
                    // Without an icon handle the type name is dropped as well and the fallback is
                    // returned.
                    if (shfi.hIcon == IntPtr.Zero)
                        return Unknown;

                    // FromHandle does not take ownership of the handle, so disposing the Icon does
                    // not free it and DestroyIcon is still needed.
                    var icon = System.Drawing.Icon.FromHandle(shfi.hIcon);
                    // The image is built before the icon is disposed, since the conversion reads
                    // the icon's pixels.
                    var imageSource = ImageSourceFromIcon(icon);
                    icon.Dispose();
                    DestroyIcon(shfi.hIcon); // Cleanup native resources
                    return new FileTypeDescription(shfi.szTypeName, imageSource);
                }
            }
            catch 
            {
                // Any exception during lookup or conversion yields the fallback instead of
                // reaching the caller.
                return Unknown;   
            }

            return Unknown;
        }

        /// <summary>
        /// Copies the icon into a GDI bitmap, builds a WPF bitmap source from it and then deletes
        /// the GDI bitmap.
        /// </summary>
        private static ImageSource ImageSourceFromIcon(System.Drawing.Icon icon)
        {
            using (Bitmap bitmap = icon.ToBitmap())
            {
                var hBitmap = bitmap.GetHbitmap();

                var retval = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

                // Freezing makes the image read-only so it can be used on threads other than the
                // one that created it.
                retval.Freeze();

                // GetHbitmap creates a GDI object the garbage collector does not track, so it has
                // to be deleted explicitly once the WPF source has been created.
                DeleteObject(hBitmap);

                return retval;
            }
        }
    }
}
