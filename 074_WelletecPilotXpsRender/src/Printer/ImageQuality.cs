using System.Collections.Generic;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Printer
{
    /// <summary>
    /// The qualities offered for printing as an image and for saving pages as images, from low to
    /// ultra, and the whole-number scale each renders pages at (pixels per WPF unit). No caller
    /// shows the scales' values, so 1 to 4 are chosen; a quality not in the list renders at 1.
    /// </summary>
    public static class ImageQuality
    {
        public static List<string> GetList()
        {
            return new List<string> { Resources.LowQuality, Resources.MediumQuality, Resources.HighQuality, Resources.UltraQuality };
        }

        public static int GetScale(string quality)
        {
            var index = GetList().IndexOf(quality);
            return index < 0 ? 1 : index + 1;
        }
    }
}
