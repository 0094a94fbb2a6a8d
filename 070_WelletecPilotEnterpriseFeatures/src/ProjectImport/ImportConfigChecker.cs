/*
 * Validates an exported object tree against the repository's types before import. Every non-helper
 * object must name an existing, non-deleted type, and that type must be an allowed child of its
 * parent's type. CheckConfig starts the recursion at the root with no parent, and CheckType walks
 * the children depth-first.
 */
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.DataClasses;
using System.Linq;
namespace Welletec.Pilot.EnterpriseFeatures.ProjectImport
{
    public interface IImportConfigChecker
    {
        bool CheckConfig(ExportObject exportObject, IReadOnlyDictionary<int, INType> types);
    }

    internal class ImportConfigChecker : IImportConfigChecker
    {
        public bool CheckConfig(ExportObject exportObject, IReadOnlyDictionary<int, INType> types)
        {
            return CheckType(exportObject,null, types);
        }

        private bool CheckType(ExportObject exportObject, ExportObject parentExportObject, IReadOnlyDictionary<int, INType> types)
        {
            if (!exportObject.IsHelperObject)
            {
                if (!IsCorrectType(exportObject, parentExportObject, types))
                {
                    return false;
                }
            }

            // Helper objects skip their own check, but their children are still walked. All
            // returns false at the first failing child.
            return exportObject.Children.All(child => CheckType(child, exportObject, types));
        }

        private bool IsCorrectType(ExportObject exportObject, ExportObject parentExportObject, IReadOnlyDictionary<int, INType> types)
        {
            var type = types.Values.FirstOrDefault(v => v.Name.Equals(exportObject.TypeName) && !v.IsDeleted);
            if (type == null)
                return false;
            // A root object, or one placed directly under a helper object, only needs its type to
            // exist.
            if (parentExportObject == null)
                return true;
            if (parentExportObject.IsHelperObject)
                return true;
            // The parent's type already matched this same name-and-not-deleted test when the
            // parent was checked. The child passes only if that type's Children hold the child
            // type's Id.
            return types.Values.First(v => v.Name.Equals(parentExportObject.TypeName) && !v.IsDeleted).Children.Contains(type.Id);
        }
    }
}
