/*
 * Replaces light pixels of rendered page bitmaps with a shared Background tint. AddBackground does
 * nothing unless the static IsEnabled flag is set. When it is set, it copies the WPF bitmap into a
 * premultiplied 32-bit GDI+ bitmap and recolors it in place. It then copies the result into a new
 * WPF bitmap with the requested size and DPI. Both IsEnabled and Background are mutable static
 * fields shared by all callers. CreateBackground builds a plain page of that color, and
 * AddOldBackground is an obsolete byte-array variant kept for tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using Color = System.Drawing.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public static class DocumentBackgroundDimmer
    {
        /// <summary>
        /// Read on every AddBackground call; while false, bitmaps are returned unchanged.
        /// </summary>
        public static bool IsEnabled = false;
        /// <summary>
        /// Serves as both the replacement color and the threshold: a pixel is replaced only if each
        /// of its red, green and blue channels is at least this color's.
        /// </summary>
        public static System.Drawing.Color Background = System.Drawing.Color.FromArgb(255, 238, 238, 238);

        public static BitmapSource CreateBackground(int width, int height)
        {
            // Every pixel byte is zero, so each pixel takes palette entry 0, the single Background
            // color; a 100x50 request yields a 100x50 image of that color at 96 DPI.
            var stride = width * 4;
            var pixels = new byte[height * stride];

            var palette = new BitmapPalette(new List<System.Windows.Media.Color>
            {
                ConvertToMediaColor(Background)
            });

            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Indexed1, palette, pixels, stride);
        }
        public static BitmapSource AddBackground(BitmapSource bitmapSource, int width, int height, int dpiX, int dpiY)
        {
            if (!IsEnabled)
            {
                return bitmapSource;
            }

            // The intermediate GDI+ bitmap is disposed on return, after BitmapSource.Create has
            // copied its pixels into the new source.
            using (var bitmap = GetBitmap(bitmapSource))
            {
                ChangeColor(bitmap, Background);

                return GetBitmapSource(bitmap, width, height, dpiX, dpiY);
            }
        }

        /// <summary>
        /// Walks the locked pixels as one run of Width*Height ints, which holds because 32-bit rows
        /// need no padding. With Background (238,238,238), white (255,255,255) becomes the
        /// background, while (237,255,255) stays because its red is below 238. Premultiplied
        /// channels are lower for translucent pixels, so those are less likely to be replaced.
        /// </summary>
        private static unsafe void ChangeColor(Bitmap bmp, Color color)
        {
            // Holds the packed ARGB of the replacement color, written over each pixel that passes
            // the test.
            var oldColor = color.ToArgb();
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
            var p = (int*)data.Scan0.ToPointer();
            var count = bmp.Width * bmp.Height;
            for (var i = 0; i < count; i++)
            {
                var oldClr = IntToColor(*p);
                if (oldClr.R >= color.R && oldClr.G >= color.G && oldClr.B >= color.B)
                {
                    *p = oldColor;
                }
                p++;
            }
            bmp.UnlockBits(data);
        }

        /// <summary>
        /// Splits a packed 0xAARRGGBB int by shifting; 0xFFEEEEEE gives A=255 and R=G=B=238.
        /// </summary>
        private static Color IntToColor(int color)
        {
            byte a = (byte)(color >> 24);
            byte r = (byte)(color >> 16);
            byte g = (byte)(color >> 8);
            byte b = (byte)(color >> 0);

            return Color.FromArgb(a, r, g, b);
        }

        private static System.Windows.Media.Color ConvertToMediaColor(Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static Bitmap GetBitmap(BitmapSource source)
        {
            var bmp = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppPArgb);
            var data = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            // CopyPixels copies raw bytes without conversion, so the source must be 4 bytes per
            // pixel in the BGRA order that Format32bppPArgb uses.
            source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }
        /// <summary>
        /// The buffer size and stride come from the bitmap, so the width and height supplied by the
        /// caller must not exceed the bitmap's. Pbgra32 matches the byte order of Format32bppPArgb.
        /// </summary>
        private static BitmapSource GetBitmapSource(Bitmap bitmap, int width, int height, int dpiX, int dpiY)
        {
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);

            var bitmapSource = BitmapSource.Create(
                width, height,
                dpiX, dpiY,
                PixelFormats.Pbgra32, null,
                bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);

            return bitmapSource;
        }

        [Obsolete("Only for test. Use AddBackground method instead")]
        public static BitmapSource AddOldBackground(BitmapSource bitmap)
        {
            // Assumes 4 bytes per pixel in BGRA order, comparing each pixel's blue, green and red
            // bytes with Background.
            var width = bitmap.PixelWidth;
            var height = bitmap.PixelHeight;
            var stride = width * 4;
            var p = new byte[height * stride];

            bitmap.CopyPixels(p, stride, 0);
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    var index = y * stride + 4 * x;
                    if (p[index] == Background.B && p[index + 1] == Background.G && p[index + 2] == Background.R)
                    {
                        p[index] = Background.B;
                        p[index + 1] = Background.G;
                        p[index + 2] = Background.R;
                    }
                }
            }
            return BitmapSourceFromArray(p, width, height);
        }

        private static BitmapSource BitmapSourceFromArray(byte[] pixels, int width, int height)
        {
            var wbm = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            // The row stride comes from the format: width 100 at 32 bits per pixel gives 400
            // bytes, the same stride used to fill the array.
            wbm.WritePixels(new Int32Rect(0, 0, width, height), pixels, (width * wbm.Format.BitsPerPixel) / 8, 0);

            return wbm;
        }
    }
}
