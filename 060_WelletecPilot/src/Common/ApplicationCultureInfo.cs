/*
 * Finds which UI cultures the application supports by checking for a subdirectory named after each
 * culture under the application base directory, then picks the best match for the current UI
 * culture. The match tries an exact culture first, then the current culture's parent, and
 * otherwise returns a new "en" culture. GetCultureName works on its own from the thread's UI
 * culture, preferring the parent's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Common
{
    public static class ApplicationCultureInfo
    {
        public static IList<CultureInfo> GetSupportedCultures()
        {
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            var result = new List<CultureInfo>();

            // Skips the invariant culture, whose empty name would make Path.Combine return the
            // base directory itself, which always exists.
            foreach (var culture in cultures.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, culture.Name)))
                    result.Add(culture);
            }

            return result;
        }

        public static CultureInfo GetCurrentCultureFromSupported()
        {
            var cultures = GetSupportedCultures();

            var currentCulture = CultureInfo.CurrentUICulture;
            foreach (var cultureInfo in cultures)
            {
                if (currentCulture.Equals(cultureInfo))
                    return cultureInfo;
            }

            // Runs only when no exact match exists; for example, a current culture of de-AT with
            // only a "de" folder returns de.
            foreach (var cultureInfo in cultures)
            {
                if (currentCulture.Parent.Equals(cultureInfo))
                    return cultureInfo;
            }

            // Returned even when no "en" folder exists.
            return FallbackCulture;
        }

        public static string GetCultureName()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;

            // For a neutral culture such as "ru", Parent is the invariant culture with an empty
            // name, so the culture's own name is returned.
            if (culture.Parent.Name != string.Empty) //например, для ru-RU: ru
                return culture.Parent.Name;

            return culture.Name;
        }

        private static CultureInfo FallbackCulture => new CultureInfo("en");
    }
}
