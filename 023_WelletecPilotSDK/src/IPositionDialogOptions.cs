/*
 * Holds settings for the position selector dialog, read through get-only properties. Each With…
 * method returns the same interface, so calls chain. Beyond the general dialog settings, it has
 * separate checking switches for departments, positions and groups. CheckedOrgUnits preselects
 * organisation units by their int ids, matching IOrganisationUnit.Id.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IPositionDialogOptions
    {
        string Caption { get; }
        string OkButtonCaption { get; }
        IntPtr ParentWindow { get; }
        bool AllowMultiSelect { get; }
        bool AllowChecking { get; }
        bool AllowDepartmentChecking { get; }
        bool AllowPositionChecking { get; }
        bool AllowGroupChecking { get; }
        IEnumerable<int> CheckedOrgUnits { get; }
        IPositionDialogOptions WithCaption(string caption);
        IPositionDialogOptions WithOkButtonCaption(string okButtonCaption);
        IPositionDialogOptions WithParentWindow(IntPtr parentWindow);
        IPositionDialogOptions WithAllowMultiSelect(bool allowMultiSelect);
        IPositionDialogOptions WithAllowChecking(bool allowChecking);
        IPositionDialogOptions WithAllowDepartmentChecking(bool allowDepartmentChecking);
        IPositionDialogOptions WithAllowPositionChecking(bool allowPositionChecking);
        IPositionDialogOptions WithAllowGroupChecking(bool allowGroupChecking);
        IPositionDialogOptions WithCheckedOrgUnits(IEnumerable<int> checkedOrgUnits);
    }
}
