namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// A region of a page rendered for the overlay compare, in render pixels, and the PNG mask of
    /// the ink it holds that the other page lacks.
    /// </summary>
    public class OverlayPlacement
    {
        public OverlayPlacement(int x, int y, int width, int height, byte[] overlayMaskPngBytes)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            OverlayMaskPngBytes = overlayMaskPngBytes;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }

        public byte[] OverlayMaskPngBytes { get; }
    }
}
