/*
 * Extends DialogOptions with settings for picking org units and positions: which kinds may be
 * checked, which units start checked or checked-and-disabled, whether groups show, and a
 * department root unit. Every constructor forwards to the matching base constructor and then calls
 * SetDefaultProperties.
 */
using System.Collections.Generic;
using System.Windows;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using WindowStyle = Welletec.Pilot.Controls.Dialogs.DialogService.WindowStyle;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    public class PositionDialogOption : DialogOptions
    {
        public PositionDialogOption(string title) : base(title) { SetDefaultProperties(); }

        public PositionDialogOption(bool isResizable) : base(isResizable) { SetDefaultProperties(); }

        /// <summary>
        /// Copies the base settings from another options object one by one, then resets the
        /// position-specific defaults; nothing position-specific is copied, even when the argument
        /// is itself a PositionDialogOption.
        /// </summary>
        public PositionDialogOption(DialogOptions dialogOptions) :
            base(dialogOptions.Title, dialogOptions.IsResizable, dialogOptions.WindowStyle, dialogOptions.ParentWindow,
                dialogOptions.OkButtonCaption, dialogOptions.AllowMultiselect, dialogOptions.AllowChecking)
        { SetDefaultProperties(); }

        public PositionDialogOption(string title, string okButtonCaption, bool allowMultiselect) : base(title, okButtonCaption, allowMultiselect) { SetDefaultProperties(); }

        public PositionDialogOption(string title, bool isResizable, WindowStyle windowStyle, System.IntPtr parentWindow,
                                    string okButtonCaption, bool allowMultiselect, bool allowChecking) :
                      base(title, isResizable, windowStyle, parentWindow, okButtonCaption, allowMultiselect, allowChecking)
        {      SetDefaultProperties();}

        /// <summary>
        /// A single shared, resizable instance created once; since its properties have public
        /// setters, any change made to it is seen by every user of it.
        /// </summary>
        public static PositionDialogOption DefaultPositionDialogOption { get; } = new PositionDialogOption(true);
        public bool AllowDepartmentChecking { get; set; } = true;
        public bool AllowPositionsChecking { get; set; } = true;
        public IEnumerable<int> CheckedOrgUnits { get; set; }
        public IEnumerable<int> CheckedDisabledOrgUnits { get; set; }
        public bool ShowGroups { get; set; }
        public bool ShowOnlyAssigned { get; set; }
        public int DepartmentRootOrgUnit { get; set; }

        private void SetDefaultProperties()
        {
            ShowGroups = true;
            AllowDepartmentChecking = true;
            DepartmentRootOrgUnit = 0;
        }
    }
}
