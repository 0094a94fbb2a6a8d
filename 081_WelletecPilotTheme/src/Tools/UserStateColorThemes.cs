/*
 * Two fixed palettes map user state indexes 0 through 7 to colors, one for the light theme and one
 * for the dark theme. Both use the same keys, so an index valid in one theme is valid in the
 * other. Index 0 is transparent in both palettes, and indexes 1 to 7 are fully opaque with alpha
 * 255.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    internal class UserStateLightColorScheme : IUserStateColorScheme
    {
        private readonly Dictionary<int, Color> _colors =
            new Dictionary<int, Color>()
            {
                {0, Colors.Transparent},
                {1, Color.FromArgb(255, 186, 186, 186)},
                {2, Color.FromArgb(255, 183, 226, 129)},
                {3, Color.FromArgb(255, 146, 225, 213)},
                {4, Color.FromArgb(255, 166, 224, 252)},
                {5, Color.FromArgb(255, 255, 200, 234)},
                {6, Color.FromArgb(255, 254, 159, 121)},
                {7, Color.FromArgb(255, 224, 195, 120)}
            };

        public Color GetColor(int stateColor)
        {
            // An index outside 0 to 7 makes the indexer throw a KeyNotFoundException. For example,
            // GetColor(3) here returns Color.FromArgb(255, 146, 225, 213).
            return _colors[stateColor];
        }
    }

    internal class UserStateDarkColorScheme : IUserStateColorScheme
    {
        private readonly Dictionary<int, Color> _colors =
            new Dictionary<int, Color>()
            {
                {0, Colors.Transparent},
                {1, Color.FromArgb(255, 77, 77, 77)},
                {2, Color.FromArgb(255, 36, 101, 18)},
                {3, Color.FromArgb(255, 0, 102, 94)},
                {4, Color.FromArgb(255, 0, 80, 161)},
                {5, Color.FromArgb(255, 144, 0, 82)},
                {6, Color.FromArgb(255, 142, 22, 0)},
                {7, Color.FromArgb(255, 85, 48, 0)}
            };

        public Color GetColor(int stateColor)
        {
            // Same lookup as the light scheme. For example, GetColor(3) returns
            // Color.FromArgb(255, 0, 102, 94), and an unknown index throws a KeyNotFoundException.
            return _colors[stateColor];
        }
    }
}
