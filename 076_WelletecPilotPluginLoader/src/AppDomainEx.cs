using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.PluginLoader
{
    public static class AppDomainEx
    {
        /// <summary>
        /// получить имя расширения по расположению папки
        /// если assembly расширения не найдена, то создаётся уникальное имя
        /// </summary>
        public static string GetExtensionName(string directory)
        {
            // Only the first matching file in the folder counts; subfolders are not searched.
            var file = Directory.GetFiles(directory).FirstOrDefault(s => ExtensionsConstants.IsExtensionFile(s));
            // The fresh id is the fallback, so a folder without an extension file gets a different
            // name on every call.
            var name = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(file))
            {
                // ProductName comes from the file's version resource and may be null or empty.
                name = FileVersionInfo.GetVersionInfo(file).ProductName;
            }
            return name;
        }
    }
}
