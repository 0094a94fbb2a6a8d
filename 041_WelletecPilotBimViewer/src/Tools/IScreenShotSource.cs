/*
 * Renders a bitmap at the given width and height, with optional transparency, screenshot options
 * and render options.
 */
using System.Drawing;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Tools {
    public interface IScreenShotSource {
        Bitmap MakeScreenShot(int width, int height, bool transparentColor = false, ScreenshotOptions screenshotOptions = null, RenderOptions renderOptions = null);
    }
}
