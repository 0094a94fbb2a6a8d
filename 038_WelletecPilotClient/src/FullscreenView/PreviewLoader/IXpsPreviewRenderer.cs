/*
 * Renders an XPS stream and saves the result to the given bitmap path.
 */
using System.IO;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    public interface IXpsPreviewRenderer
    {
        void RenderAndSaveToPath(Stream xpsStream, string bitmapPath);
    }
}
