/*
 * Looks up the shell's type name and small icon for a file name or extension and wraps them as a
 * WPF-ready description. GetFileTypeDescription calls SHGetFileInfo in file-attribute mode, so the
 * shell answers from the name alone. It then turns the returned icon handle into a frozen
 * ImageSource through ImageSourceFromIcon and releases the native handles. A zero return, a
 * missing icon or any exception yields the shared Unknown instance, which has an empty type name
 * and the theme's file icon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems
{
    class FileTypeDescription
    {
        private const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
        private const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
        private const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        private const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        private const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000;
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;
        private const uint FILE_ATTRIBUTE_VIRTUAL = 0x00010000;
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_DISPLAYNAME = 0x200;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_ATTRIBUTES = 0x800;
        private const uint SHGFI_ICONLOCATION = 0x1000;
        private const uint SHGFI_EXETYPE = 0x2000;
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_LINKOVERLAY = 0x8000;
        private const uint SHGFI_SELECTED = 0x10000;
        private const uint SHGFI_ATTR_SPECIFIED = 0x20000;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;
        private const uint SHGFI_OPENICON = 0x000000002;
        private const uint SHGFI_SHELLICONSIZE = 0x000000004;
        private const uint SHGFI_PIDL = 0x000000008;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;

        [DllImport("shell32")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, out Shfileinfo psfi, uint cbFileInfo, uint flags);
        [DllImport("user32")]
        public static extern int DestroyIcon(IntPtr hIcon);
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Shared fallback returned on every failure path, so callers receive this same instance
        /// rather than a new object each time.
        /// </summary>
        private static readonly FileTypeDescription Unknown = new FileTypeDescription(string.Empty, Icons.Instance.FileIcon);
        
        /// <summary>
        /// Managed mirror of the native SHFILEINFO layout. The fixed string sizes must match the
        /// native buffers, because Marshal.SizeOf of this struct is passed as the buffer size.
        /// </summary>
        private struct Shfileinfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        public FileTypeDescription(string typeName, ImageSource icon)
        {
            TypeName = typeName;
            Icon = icon;
        }

        public string TypeName { get; private set; }

        public ImageSource Icon { get; private set; }

        public static FileTypeDescription GetFileTypeDescription(string fileNameOrExtension)
        {
            try
            {
                Shfileinfo fileInfo;
                
                // The flags ask for the type name plus a small icon. SHGFI_USEFILEATTRIBUTES with
                // FILE_ATTRIBUTE_NORMAL makes the shell answer from the name without opening the
                // file, so a bare extension such as ".pdf" also works.
                if (IntPtr.Zero != SHGetFileInfo(fileNameOrExtension, FILE_ATTRIBUTE_NORMAL,
                    out fileInfo, (uint)Marshal.SizeOf(typeof(Shfileinfo)),
                    SHGFI_TYPENAME | SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES))
                {

                    // A nonzero return can still come without an icon handle. Returning Unknown
                    // here keeps a zero handle away from Icon.FromHandle.
                    if (fileInfo.hIcon == IntPtr.Zero)
                    {
                        return Unknown;
                    }

                    // Icon.FromHandle does not take ownership of the handle. After the pixels are
                    // turned into an ImageSource, the managed wrapper is disposed and the native
                    // icon is destroyed explicitly; without DestroyIcon each call would leak an
                    // icon handle.
                    var icon = System.Drawing.Icon.FromHandle(fileInfo.hIcon);
                    var source = ImageSourceFromIcon(icon);
                    icon.Dispose();
                    DestroyIcon(fileInfo.hIcon);
                    return new FileTypeDescription(fileInfo.szTypeName, source);
                }

                return Unknown;
            }
            catch
            {
                // Any exception from marshaling or bitmap conversion is swallowed and reported as
                // Unknown.
                return Unknown;
            }
        }

        /// <summary>
        /// Converts a GDI icon to a WPF BitmapSource by going through a GDI bitmap handle.
        /// </summary>
        private static ImageSource ImageSourceFromIcon(System.Drawing.Icon icon)
        {
            var bitmap = icon.ToBitmap();
            IntPtr hBmp = bitmap.GetHbitmap();

            BitmapSource source =
            System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBmp,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());

            // Freezing makes the source immutable and usable from threads other than the one that
            // created it.
            source.Freeze();
            // GetHbitmap creates a GDI bitmap that the caller must release with DeleteObject. It
            // is released here, after the BitmapSource has been built from it, to avoid leaking
            // one handle per conversion.
            DeleteObject(hBmp);
            bitmap.Dispose();
            return source;

        }
    }
}
