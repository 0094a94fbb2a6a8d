/*
 * Holds dialog settings, which are read through get-only properties. Each With… method returns the
 * options interface, so settings can be chained in one expression, for example
 * NewOptions().WithCaption(…).WithAllowMultiSelect(true).
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IPilotDialogOptions
    {
        string Caption { get; }
        string OkButtonCaption { get; }
        IntPtr ParentWindow { get; }
        bool AllowMultiSelect { get; }
        bool AllowChecking { get; }
        IEnumerable<object> CheckedNodes { get; }
        string InfoMessage { get; }
        IPilotDialogOptions WithCaption(string caption);
        IPilotDialogOptions WithOkButtonCaption(string okButtonCaption);
        IPilotDialogOptions WithParentWindow(IntPtr parentWindow);
        IPilotDialogOptions WithAllowMultiSelect(bool allowMultiSelect);
        IPilotDialogOptions WithAllowChecking(bool allowChecking);
        /// <summary>
        /// Nodes are typed only as object, so the compiler does not check what kind of node is
        /// passed.
        /// </summary>
        IPilotDialogOptions WithCheckedNodes(IEnumerable<object> nodes);
        IPilotDialogOptions WithInfoMessage(string infoMessage);
    }
}
