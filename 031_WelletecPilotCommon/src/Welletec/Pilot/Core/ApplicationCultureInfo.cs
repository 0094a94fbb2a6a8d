using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Resources;


namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Класс для отображения информации о культуре UI Pilot Client.
    /// </summary>
    public static class ApplicationCultureInfo
    {
        /// <summary>
        /// Получение списка поддерживаемых Pilot-ICS культур.
        /// </summary>
        public static IList<CultureInfo> GetSupportedCultures()
        {
            // Every culture the framework knows is tested, so the result holds only cultures that
            // have a folder named after them beside the application, in the order GetCultures
            // returns them.
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

            // Получаем список папки с культурами
            var supportedCultures = new List<CultureInfo>();
            // The invariant culture has an empty name, and combining it would test the base
            // directory itself, which always exists.
            foreach (var culture in cultures.Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                // Формируем полный путь к папке с культурой клиента.
                var directoryName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, culture.Name);
                if (Directory.Exists(directoryName))
                    supportedCultures.Add(culture);
            }
            return supportedCultures;
        }

        /// <summary>
        /// Получает текущую культуру из списка поддерживаемых
        /// </summary>
        public static CultureInfo GetCurrentCultureFromSupported()
        {
            var supportedCultures = GetSupportedCultures();
            var currentCulture = CultureInfo.CurrentUICulture;

            // поиск среди поддерживаемых ищется подходящая
            foreach (var culture in supportedCultures)
            {
                if (currentCulture.Equals(culture))
                    return culture;
            }

            // если среди поддерживаемых полный вариант не найден, 
            // тогда ищется парент
            foreach (var culture in supportedCultures)
            {
                // Only one level up is tried: for a culture two levels below neutral, the
                // grandparent is never matched.
                if (currentCulture.Parent.Equals(culture))
                    return culture;
            }

            // если полного или парента не подходит
            // тогда берется default
            var attribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), false);
            // Without exactly one NeutralResourcesLanguage attribute on the entry assembly, the
            // caller gets null rather than a culture.
            if (attribute.Length != 1)
                return null;

            return new CultureInfo(((NeutralResourcesLanguageAttribute)attribute[0]).CultureName);
        }

        public static string GetCultureName()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            // Returns the neutral parent name, so "en-US" gives "en"; a neutral or invariant
            // culture has an empty parent name and gives its own name.
            if (culture.Parent.Name != string.Empty)
            {
                return culture.Parent.Name;
            }

            return culture.Name;
        }
    }
}
