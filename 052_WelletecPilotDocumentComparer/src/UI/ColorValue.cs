/*
 * Supplies two shared static WPF brushes: a red one named for differences and a green one named
 * for equality.
 */
using System.Windows.Media;


namespace Welletec.Pilot.DocumentComparer.UI
{
    public static class ColorValue
    {
        public static readonly Brush DiffColor = new SolidColorBrush { Color = Color.FromRgb(223, 78, 78) };
        public static readonly Brush EqualColor = new SolidColorBrush { Color = Color.FromRgb(122, 181, 100) };
    }
}
