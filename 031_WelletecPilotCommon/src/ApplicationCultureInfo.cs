/*
 * Finds which UI cultures the application ships by looking for a folder named after each culture
 * in the base directory. It then matches the current UI culture against them, first exactly, then
 * by its parent, and finally falls back to English.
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

            // Skips the invariant culture, whose empty name would make the path the base directory
            // itself.
            foreach (var culture in cultures.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, culture.Name);
                if (Directory.Exists(path))
                    result.Add(culture);
            }

            return result;
        }

        public static CultureInfo GetCurrentCultureFromSupported()
        {
            var supportedCultures = GetSupportedCultures();
            var currentCulture = CultureInfo.CurrentUICulture;

            foreach (var culture in supportedCultures)
            {
                if (currentCulture.Equals(culture))
                    return culture;
            }

            // This second pass lets, for example, de-AT pick de when only a de folder exists.
            foreach (var culture in supportedCultures)
            {
                if (currentCulture.Parent.Equals(culture))
                    return culture;
            }

            return FallbackCulture;
        }

        public static string GetCultureName()
        {
            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            // A neutral culture such as en has the invariant culture as parent, so its own name is
            // returned; en-US gives en.
            return currentCulture.Parent.Name == string.Empty ? currentCulture.Name : currentCulture.Parent.Name;
        }

        private static CultureInfo FallbackCulture => new CultureInfo("en");

    }
}
