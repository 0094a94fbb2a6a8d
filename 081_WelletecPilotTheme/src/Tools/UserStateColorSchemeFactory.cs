/*
 * Maps each supported theme to the color scheme used for user state colors.
 */
using System.Collections.Generic;
using Welletec.Pilot.Themes;

namespace Welletec.Pilot.Theme.Tools
{
    public class UserStateColorSchemeFactory
    {
        /// <summary>
        /// Jedi uses the light scheme and Sith uses the dark scheme.
        /// </summary>
        private readonly Dictionary<ThemeNames, IUserStateColorScheme> _colorShemes
            = new Dictionary<ThemeNames, IUserStateColorScheme>()
            {
                {ThemeNames.Jedi, new UserStateLightColorScheme()},
                {ThemeNames.Sith, new UserStateDarkColorScheme()}
            };

        public IUserStateColorScheme GetStateColorSheme(ThemeNames theme)
        {
            // Any ThemeNames value without an entry makes the dictionary indexer throw a
            // KeyNotFoundException.
            return _colorShemes[theme];
        }
    }
}
