/*
 * Declares the read-only set of WPF colours a theme must provide, each under a numbered property;
 * a theme implements it once and consumers read the colour they need by property name.
 */
using System.Windows.Media;

namespace Welletec.Pilot.Theme.ColorScheme
{
    /// <summary>
    /// The colours of one theme (light or dark) that the colour scheme hands out by role.
    /// </summary>
    public interface IColorList
    {
        /// <summary>
        /// The numbering has gaps (there is no Color8, Color10 or Color18, for example), so an
        /// implementation supplies exactly the properties declared here and nothing can be read for
        /// the missing numbers.
        /// </summary>
        Color Color1 { get; }

        Color Color2 { get; }

        Color Color3 { get; }

        Color Color4 { get; }

        Color Color5 { get; }

        Color Color6 { get; }

        Color Color7 { get; }

        Color Color9 { get; }

        Color Color11 { get; }

        Color Color12 { get; }

        Color Color13 { get; }

        Color Color14 { get; }

        Color Color15 { get; }

        Color Color16 { get; }

        Color Color17 { get; }

        Color Color19 { get; }

        Color Color20 { get; }

        Color Color23 { get; }

        Color Color24 { get; }

        Color Color25 { get; }

        Color Color28 { get; }

        Color Color29 { get; }

        Color Color30 { get; }

        Color Color31 { get; }

        Color Color32 { get; }

        Color Color33 { get; }

        Color Color34 { get; }

        Color Color36 { get; }

        Color Color37 { get; }

        Color Color38 { get; }

        Color Color39 { get; }

        Color Color40 { get; }

        Color Color41 { get; }

        Color Color42 { get; }

        Color Color43 { get; }

        Color Color44 { get; }

        Color Color45 { get; }

        Color Color46 { get; }

        Color Color47 { get; }

        Color Color48 { get; }

        Color Color49 { get; }

        Color Color50 { get; }

        Color Color51 { get; }

        Color Color52 { get; }
    }
}
