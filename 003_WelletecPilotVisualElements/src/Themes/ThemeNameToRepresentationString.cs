 /*
  * Extension method that maps each ThemeNames value to its display name, taken from the project's
  * string resources.
  */
 using Welletec.Pilot.Themes;

namespace Welletec.Pilot.VisualElements.Themes
{
    public static class ThemeNameToRepresentationString
    {
        public static string ToRepresentationString(this ThemeNames name)
        {
            switch (name)
            {
                case ThemeNames.Jedi:
                    return Properties.Resources.JediThemeName;

                case ThemeNames.Sith:
                    return Properties.Resources.SithThemeName;

                // Any value other than Jedi or Sith, including an integer cast to the enum, throws
                // instead of returning a fallback name.
                default:
                    throw new System.NotSupportedException("Such theme is not supported");
            }
        }
    }
}
