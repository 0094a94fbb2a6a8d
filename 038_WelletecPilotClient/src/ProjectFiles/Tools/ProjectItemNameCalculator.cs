/*
 * Derives a file system name for an object from its title; for non-project objects this is the
 * display title, cleaned and shortened.
 */
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.ProjectFiles.Tools
{
    public static class ProjectItemNameCalculator
    {
        public static string Calculate(IObject obj)
        {
            return Calculate(obj.Source, obj.Type);
        }

        public static string Calculate(NObject obj, NType type)
        {
            // Project files and folders keep their stored Title without invalid path characters,
            // with no trimming or length limit.
            if (ObjectClassHelper.IsProjectFileOrFolderType(type))
                return ((string)obj.Attributes["Title"]).RemoveInvalidPathCharacters();

            var name = ObjectClassHelper.GetTitle(obj, type);
            return GetValidFileSystemName(name);
        }

        /// <summary>
        /// Trims the name, turns each " - " separator into "-", strips invalid path characters,
        /// then caps the length at 40. A 45-character name keeps its first 39 characters plus "~".
        /// A null or empty title gives an empty string.
        /// </summary>
        private static string GetValidFileSystemName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;

            name = name.Trim();
            name = name.Replace(" - ", " - ".Trim());
            name = name.RemoveInvalidPathCharacters();

            return name.Length <= 40 ? name : string.Format("{0}~", name.Substring(0, 39));
        }
    }
}
