/*
 * Computes an object's file-system name. A non-empty $Title attribute wins; otherwise the
 * type-derived title is used.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public static class ProjectItemNameCalculator
    {
        public static string Calculate(INObject obj, INType type, int maxLengthProjectFolderNamed = 40)
        {
            DValue title;
            // An explicit title attribute is returned with invalid path characters replaced.
            if (obj.Attributes.TryGetValue("$Title", out title) && !string.IsNullOrEmpty(title.StrValue))
                return ((string)title).ReplaceInvalidPathCharacters('_');
            var name = obj.GetTitle(type);
            // Project files and folders keep their full title, with only trailing whitespace and
            // invalid path characters changed. Other types are cut to maxLengthProjectFolderNamed,
            // 40 by default.
            if (type.IsProjectFileOrFolder())
                return name.TrimEnd().ReplaceInvalidPathCharacters('_');
            return name.GetValidFileSystemName(maxLengthProjectFolderNamed);
        }
    }
}
