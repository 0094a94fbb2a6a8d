/*
 * Holds a one-channel byte image in row-major order, where each byte is how much ink covers that
 * pixel. Crop cuts out a rectangle clipped to the image, and Half builds a half-size copy by
 * averaging 2 × 2 blocks.
 */
namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// Картинка, в которой каждый пиксель — сила чернил.
    /// </summary>
    public sealed class InkImage
    {
        public InkImage(int width, int height, byte[] ink)
        {
            // The array must hold exactly one byte per pixel.
            if (ink.Length != width * height)
            {
                throw new System.ArgumentException("Размер массива не совпадает с размером картинки", nameof(ink));
            }

            Width = width;
            Height = height;
            Ink = ink;
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] Ink { get; }

        /// <summary>
        /// Сила чернил в одной клетке.
        /// </summary>
        public byte this[int x, int y] => Ink[y * Width + x];

        /// <summary>
        /// Вырезает прямоугольник картинки.
        /// Части прямоугольника за краем картинки отбрасываются.
        /// </summary>
        /// <returns>Вырезка или <see langword="null"/>, если прямоугольник не пересекает картинку</returns>
        public InkImage Crop(int x, int y, int width, int height)
        {
            // The requested rectangle is clipped to the image; for a 100 × 50 image, Crop(-10, 40,
            // 30, 30) yields a 20 × 10 cut from (0, 40).
            int left = System.Math.Max(0, x);
            int top = System.Math.Max(0, y);
            int right = System.Math.Min(Width, x + width);
            int bottom = System.Math.Min(Height, y + height);
            // A rectangle with no overlap, or with zero or negative size, gives null.
            if (right <= left || bottom <= top)
            {
                return null;
            }

            int w = right - left;
            int h = bottom - top;
            byte[] ink = new byte[w * h];
            for (int i = 0; i < h; i++)
            {
                // Each row is copied in one block from the clipped left edge.
                System.Array.Copy(Ink, (top + i) * Width + left, ink, i * w, w);
            }
            return new InkImage(w, h, ink);
        }

        /// <summary>
        /// Уменьшает картинку вдвое, усредняя четыре клетки.
        /// </summary>
        public InkImage Half()
        {
            // Sizes round down and never go below 1, so for a width of 5 the last column is
            // dropped, and a width of 1 stays 1.
            int width = System.Math.Max(1, Width / 2);
            int height = System.Math.Max(1, Height / 2);
            byte[] ink = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                int y0 = System.Math.Min(2 * y, Height - 1);
                int y1 = System.Math.Min(2 * y + 1, Height - 1);
                for (int x = 0; x < width; x++)
                {
                    int x0 = System.Math.Min(2 * x, Width - 1);
                    int x1 = System.Math.Min(2 * x + 1, Width - 1);
                    // Indices past the edge are clamped, repeating the last pixel; adding 2 rounds
                    // the average of four to the nearest value.
                    ink[y * width + x] = (byte)((this[x0, y0] + this[x1, y0] + this[x0, y1] + this[x1, y1] + 2) / 4);
                }
            }
            return new InkImage(width, height, ink);
        }
    }
}
