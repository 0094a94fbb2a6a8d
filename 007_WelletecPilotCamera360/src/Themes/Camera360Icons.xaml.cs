/*
 * Resource dictionary of plugin icons exposed through one shared instance. Each icon is looked up
 * by key on first request and cached for later calls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Camera360.Themes
{
    public partial class Camera360Icons
    {
        private readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();

        public Camera360Icons()
        {
            InitializeComponent();
        }

        public static Camera360Icons Instance { get; } = new Camera360Icons();

        public ImageSource Photo360TabIcon => GetIcon("Photo360TabIcon");

        /// <summary>
        /// The first call for a name reads the dictionary entry, and later calls return the cached
        /// ImageSource; a missing key caches null.
        /// </summary>
        private ImageSource GetIcon(string name)
        {
            ImageSource icon;
            if (!_icons.TryGetValue(name, out icon))
            {
                icon = (ImageSource)this[name];
                _icons[name] = icon;
            }
            return icon;
        }
    }
}
