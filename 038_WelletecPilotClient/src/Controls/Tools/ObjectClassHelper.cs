/*
 * Builds display titles and icons for repository objects and sorts their types into project files
 * and folders by a case-insensitive type name. The IObject extension methods only unwrap Source
 * and Type and pass them to the NObject/NType overloads, so both give the same result. Project
 * files and folders use their stored Title attribute and get no icon. Other types take their title
 * from their display attributes and their icon from the type.
 */
using System;
using System.Linq;
using System.Text;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;


namespace Welletec.Pilot.Client.Controls.Tools
{
    public static class ObjectClassHelper
    {

        public static string GetTitle(this IObject obj)
        {
            return GetTitle(obj.Source, obj.Type);
        }

        /// <summary>
        /// Project files and folders show the raw Title attribute; every other type gets the joined
        /// display-attribute text.
        /// </summary>
        public static string GetTitle(NObject obj, NType type)
        {
            if (IsProjectFileOrFolderType(type))
                return (string) obj.Attributes["Title"];
            return GetListViewObjectTitle(obj, type);
        }

        /// <summary>
        /// Joins the values the object actually has, in DisplayAttributes order, with " - " between
        /// them, and skips attributes it lacks. For example, Code=12 and Name "Pump" give "12 -
        /// Pump". When none are present, the localized placeholder is returned instead of an empty
        /// string.
        /// </summary>
        public static string GetListViewObjectTitle(NObject obj, NType type)
        {
            var sb = new StringBuilder();

            foreach (var displayAttribute in type.DisplayAttributes)
            {
                object val;
                if (obj.Attributes.TryGetValue(displayAttribute.Name, out val))
                {
                    if (sb.Length != 0) sb.Append(" - ");
                    sb.Append(val);
                }
            }

            return sb.Length == 0 ? LocalizationResources.NoAttributeToDisplay : sb.ToString();
        }

        public static byte[] GetIcon(this IObject obj)
        {
            return GetTypeIcon(obj.Type);
        }

        private static byte[] GetTypeIcon(NType type)
        {
            return (type == null || IsProjectFileOrFolderType(type)) ? null : type.Icon;
        }

        public static bool IsProjectFolder(this IObject obj)
        {
            return IsProjectFolderType(obj.Type);
        }
        public static bool IsProjectFolderType(NType type)
        {
            return type.Name.Equals("Project_folder", StringComparison.InvariantCultureIgnoreCase);
        }
        public static bool IsProjectFile(this IObject obj)
        {
            return IsProjectFileType(obj.Type);
        }
        public static bool IsProjectFileType(NType type)
        {
            return type.Name.Equals("File", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsProjectFileOrFolder(this IObject obj)
        {
            return IsProjectFileOrFolderType(obj.Type);
        }

        public static bool IsProjectFileOrFolderType(NType type)
        {
            return IsProjectFileType(type) || IsProjectFolderType(type);
        }
    }
}
