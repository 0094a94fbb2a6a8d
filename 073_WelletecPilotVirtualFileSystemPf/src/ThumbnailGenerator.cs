/*
 * Asks the Windows shell for a file's image through IShellItemImageFactory and copies the GDI
 * bitmap into a 32-bit top-down buffer with GetDIBits. It then encodes that buffer as a PNG on the
 * caller's stream. The encoder writes the signature, an IHDR chunk, one zlib-compressed IDAT chunk
 * of unfiltered rows and IEND, each chunk closed by the CRC from Crc. Native handles are released
 * in finally blocks whether or not encoding succeeds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The Windows shell's large thumbnail of a file (the one Explorer shows), written as PNG.
    /// Windows only: elsewhere the shell is missing and a PlatformNotSupportedException is thrown,
    /// which the callers take as "no thumbnail".
    /// </summary>
    public static class ThumbnailGenerator
    {
        /// <summary>
        /// The size requested for both sides; the shell may return another size, so the real size
        /// is read back from the bitmap.
        /// </summary>
        private const int LargeSize = 256;
        /// <summary>
        /// Passed as GetImage's flags, which per the shell API let it hand back an image larger
        /// than requested.
        /// </summary>
        private const int SiigbfBiggerSizeOk = 0x1;
        private const uint DibRgbColors = 0;

        public static void ExtractLargeThumbnail(string filePath, Stream output)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("Shell thumbnails are only available on Windows.");

            var iid = typeof(IShellItemImageFactory).GUID;
            // A failing HRESULT, such as for a path the shell cannot parse, becomes an exception
            // here, before the try block, so there is nothing yet to release.
            Marshal.ThrowExceptionForHR(SHCreateItemFromParsingName(filePath, IntPtr.Zero, ref iid, out var factory));
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                Marshal.ThrowExceptionForHR(factory.GetImage(new NativeSize { Width = LargeSize, Height = LargeSize }, SiigbfBiggerSizeOk, out hBitmap));
                var bitmap = new NativeBitmap();
                if (GetObject(hBitmap, Marshal.SizeOf<NativeBitmap>(), ref bitmap) == 0)
                    throw new InvalidOperationException("Unable to read the thumbnail bitmap.");

                // bmHeight is negative for a top-down bitmap, so its absolute value is the row
                // count.
                int width = bitmap.bmWidth, height = Math.Abs(bitmap.bmHeight);
                var header = new BitmapInfoHeader
                {
                    biSize = Marshal.SizeOf<BitmapInfoHeader>(),
                    biWidth = width,
                    biHeight = -height, // top-down rows
                    biPlanes = 1,
                    biBitCount = 32
                };
                // Four bytes per pixel: a 256 by 256 image needs 262144 bytes.
                var pixels = new byte[width * height * 4];
                var hdc = GetDC(IntPtr.Zero);
                try
                {
                    // GetDIBits returns the number of lines copied, or 0 on failure; the negative
                    // biHeight makes row 0 the top row, matching PNG order.
                    if (GetDIBits(hdc, hBitmap, 0, (uint)height, pixels, ref header, DibRgbColors) == 0)
                        throw new InvalidOperationException("Unable to read the thumbnail pixels.");
                }
                finally
                {
                    ReleaseDC(IntPtr.Zero, hdc);
                }
                WritePng(output, width, height, pixels);
            }
            finally
            {
                // The bitmap from GetImage is deleted here, and the COM factory is released even
                // when GetImage, GetDIBits or encoding throws.
                if (hBitmap != IntPtr.Zero)
                    DeleteObject(hBitmap);
                Marshal.ReleaseComObject(factory);
            }
        }

        /// <summary>
        /// PNG of 32-bit BGRA rows (as GDI gives them), written as RGBA.
        /// </summary>
        private static void WritePng(Stream output, int width, int height, byte[] bgra)
        {
            // A bitmap without alpha comes with every alpha byte 0; it is opaque, not invisible.
            bool noAlpha = true;
            // Stops at the first non-zero alpha byte; only when every alpha byte is 0 are all
            // pixels written with alpha 255.
            for (int i = 3; i < bgra.Length && noAlpha; i += 4)
                noAlpha = bgra[i] == 0;
            output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            // IHDR's 13 bytes are width and height big-endian, then bit depth and colour type; the
            // last three stay 0 for deflate compression, standard filtering and no interlace.
            var ihdr = new byte[13];
            WriteInt32BigEndian(ihdr, 0, width);
            WriteInt32BigEndian(ihdr, 4, height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type RGBA
            WriteChunk(output, "IHDR", ihdr);

            using (var data = new MemoryStream())
            {
                // leaveOpen is true so data can still be read after the zlib stream is disposed;
                // disposing it at the end of this block flushes the compressed tail, which must
                // happen before data.ToArray.
                using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
                {
                    // Each PNG row is one filter-type byte followed by width times four RGBA
                    // bytes.
                    var row = new byte[width * 4 + 1];
                    for (int y = 0; y < height; y++)
                    {
                        row[0] = 0; // no filter
                        for (int x = 0; x < width; x++)
                        {
                            // s indexes the source pixel and d the destination after the filter
                            // byte; bytes 0 and 2 swap, so BGRA becomes RGBA.
                            int s = (y * width + x) * 4;
                            int d = 1 + x * 4;
                            row[d] = bgra[s + 2];
                            row[d + 1] = bgra[s + 1];
                            row[d + 2] = bgra[s];
                            row[d + 3] = noAlpha ? (byte)255 : bgra[s + 3];
                        }
                        zlib.Write(row, 0, row.Length);
                    }
                }
                WriteChunk(output, "IDAT", data.ToArray());
            }
            WriteChunk(output, "IEND", Array.Empty<byte>());
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            // Chunk layout: a 4-byte big-endian data length, the 4-byte type, the data, then a CRC
            // over type and data but not the length.
            WriteInt32BigEndian(length, 0, data.Length);
            output.Write(length, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(data, 0, data.Length);
            // The CRC starts at all ones, runs over the type and then the data, and is inverted at
            // the end.
            uint crc = Crc(0xFFFFFFFFu, typeBytes);
            crc = Crc(crc, data) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteInt32BigEndian(crcBytes, 0, unchecked((int)crc));
            output.Write(crcBytes, 0, 4);
        }

        /// <summary>
        /// Bitwise CRC-32 with the reflected polynomial PNG uses, processing one byte and eight
        /// shifts at a time without a lookup table.
        /// </summary>
        private static uint Crc(uint crc, byte[] bytes)
        {
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        private static void WriteInt32BigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Mirrors the GDI BITMAP structure that GetObject fills; the field order and types must
        /// match the size passed to it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeBitmap
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            public IntPtr bmBits;
        }

        /// <summary>
        /// Mirrors BITMAPINFOHEADER; the fields left at 0, biCompression among them, ask for
        /// uncompressed RGB.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BitmapInfoHeader
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            /// <summary>
            /// PreserveSig makes GetImage return its HRESULT instead of throwing, so the caller
            /// checks it with ThrowExceptionForHR.
            /// </summary>
            [PreserveSig]
            int GetImage(NativeSize size, int flags, out IntPtr phbm);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid, out IShellItemImageFactory ppv);

        [DllImport("gdi32.dll")]
        private static extern int GetObject(IntPtr hgdiobj, int cbBuffer, ref NativeBitmap lpvObject);

        [DllImport("gdi32.dll")]
        private static extern int GetDIBits(IntPtr hdc, IntPtr hbmp, uint uStartScan, uint cScanLines, [Out] byte[] lpvBits, ref BitmapInfoHeader lpbi, uint uUsage);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }
}
