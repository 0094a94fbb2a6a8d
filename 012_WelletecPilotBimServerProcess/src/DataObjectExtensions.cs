/*
 * Extension helpers that read names from an object's attributes and classify files by the
 * lower-cased ending of their names. GetFile picks the first file in the object's actual snapshot
 * whose extension is in the rules manager's supported list. The other checks test fixed extension
 * groups or a rule's extension.
 */
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    internal static class DataObjectExtensions
    {
        public static string GetFileName(this INObject ifcObject)
        {
            // $Title takes precedence; a missing or null title falls back to the supported file's
            // name, and the result is null when neither exists.
            string title = ifcObject.Attributes.TryGetValue("$Title", out var value) ? value?.StrValue : null;
            return title ?? ifcObject.GetFile()?.Name;   
        }

        public static string GetObjectName(this INObject ifcObject)
        {
            return ifcObject.Attributes.TryGetValue("name", out var value) ? value?.StrValue : null;
        }

        public static INFile GetFile(this INObject ifcObject)
        {
            // The first supported file in snapshot order wins; the result is null when no file has
            // a supported extension.
            return ifcObject.ActualFileSnapshot.Files.FirstOrDefault(IsSupportedFile);
        }

        public static bool IsIfcFile(this INFile file)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;

            // Only the name is lower-cased, so "Model.IFC" matches because the constant is already
            // lower case.
            return file.Name.ToLower().EndsWith(Constants.IFC_FILE_EXTENSION);
        }

        public static bool IsSolidFile(this INFile file)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;
            return file.Name.ToLower().EndsWith(Constants.JT_FILE_EXTENSION) || file.Name.ToLower().EndsWith(Constants.SAT_FILE_EXTENSION) ||
                file.Name.ToLower().EndsWith(Constants.STL_FILE_EXTENSION) || file.Name.ToLower().EndsWith(Constants.STP_FILE_EXTENSION) ||
                file.Name.ToLower().EndsWith(Constants.STEP_FILE_EXTENSION) || file.Name.ToLower().EndsWith(Constants.IGS_FILE_EXTENSION) ||
                file.Name.ToLower().EndsWith(Constants.IGES_FILE_EXTENSION);
        }

        public static bool IsPointCloudFile(this INFile file)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;
            return file.Name.ToLower().EndsWith(Constants.LAZ_FILE_EXTENSION) || file.Name.ToLower().EndsWith(Constants.LAS_FILE_EXTENSION) ||
                file.Name.ToLower().EndsWith(Constants.E57_FILE_EXTENSION);
        }

        public static bool IsSupportedFile(this INFile file)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;

            // Returns on the first match; the supported extensions are compared as stored, so only
            // lower-case entries can match.
            foreach (var supportedFileExtension in RulesManager.SupportedFileExtensions)
            {
                if (file.Name.ToLower().EndsWith(supportedFileExtension))
                    return true;
            }
            return false;
        }

        public static bool IsRuleFile(this INFile file, DRule rule)
        {
            if (string.IsNullOrEmpty(file.Name))
                return false;
            // The rule's extension is compared as given, so ".IFC" never matches a lower-cased
            // name.
            return file.Name.ToLower().EndsWith(rule.FileExtension);
        }
    }
}
