using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Welletec.Pilot.ThreeDStorageLinux.Tools;

namespace Welletec.Pilot.ThemeLinux.Themes.SharedResources
{
    /// <summary>
    /// The Linux theme's shared icons, loaded from the client's images by name on first use and
    /// cached, so every read of one icon gives the same image.
    /// </summary>
    public class Icons
    {
        public static Icons Instance { get; } = new Icons();

        private readonly Dictionary<string, IImage> _icons = new Dictionary<string, IImage>();

        private IImage GetIcon(string name)
        {
            if (_icons.TryGetValue(name, out var image))
                return image;

            using (var stream = AssetLoader.LoadStream($"images/{name}.png"))
                image = new Bitmap(stream);
            _icons[name] = image;
            return image;
        }

        public IImage ErrorIcon => GetIcon("ErrorIcon");

        public IImage WarningIcon => GetIcon("WarningIcon");
    }
}
