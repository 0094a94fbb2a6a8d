using System;
using System.Linq;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Names of project files and folders as the local drive shows them; the characters Windows
    /// refuses in a file name are kept out on every platform, so one project tree serves all
    /// clients.
    /// </summary>
    public static class ProjectItemNameExtensions
    {
        private static readonly char[] InvalidFileNameChars =
            Enumerable.Range(0, 32).Select(i => (char)i).Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();

        /// <summary>
        /// The types of project files ("File") and project folders ("Project_folder").
        /// </summary>
        public static bool IsProjectFileOrFolder(this INType type)
        {
            return type.Name.Equals("File", StringComparison.InvariantCultureIgnoreCase) ||
                   type.Name.Equals("Project_folder", StringComparison.InvariantCultureIgnoreCase);
        }

        public static string ReplaceInvalidPathCharacters(this string name, char replacement)
        {
            var result = new StringBuilder(name.Length);
            foreach (var c in name)
                result.Append(InvalidFileNameChars.Contains(c) ? replacement : c);
            return result.ToString();
        }

        /// <summary>
        /// Trimmed, " - " joined to "-", invalid characters dropped; a name longer than maxLength
        /// keeps maxLength - 1 characters and ends with "~".
        /// </summary>
        public static string GetValidFileSystemName(this string name, int maxLength)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;

            name = name.Trim().Replace(" - ", "-");
            name = new string(name.Where(c => !InvalidFileNameChars.Contains(c)).ToArray());
            return name.Length <= maxLength ? name : name.Substring(0, maxLength - 1) + "~";
        }
    }
}
