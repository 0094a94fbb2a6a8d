/*
 * Names of the selectable colour themes.
 */
namespace Welletec.Pilot.Themes
{
    /// <summary>
    /// Values are implicit and start at 0, so the order of the members fixes their numbers.
    /// </summary>
    public enum ThemeNames
    {
        Standart,
        Classic,
        Light,
        Dark,
        Blue,
        Black,
        Jedi,
        Sith
    }
}
