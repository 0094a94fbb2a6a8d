namespace Welletec.Pilot.Themes
{
    /// <summary>
    /// The colour themes the programs offer: Jedi (light) and Sith (dark) for the theme's colour
    /// scheme; the clients' option lists name the others.
    /// </summary>
    public enum ThemeNames
    {
        Jedi,
        Sith,
        Light,
        Dark,
        Blue,
        Black,
        Classic,
        Standart
    }
}
