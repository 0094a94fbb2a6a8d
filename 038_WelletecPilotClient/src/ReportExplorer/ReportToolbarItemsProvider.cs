/*
 * Adds the button that imports report files from disk to a toolbar builder. It returns the same
 * builder so the fluent chain can go on.
 */
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.ReportExplorer
{
    static class ReportToolbarItemsProvider
    {
        public static IToolbarBuilder WithOpenReportFile(this IToolbarBuilder builder, IObjectListMenuModel vm)
        {
            // A view model that is not a report model leaves the toolbar unchanged, so this
            // extension method can be called for any list.
            if (!(vm is IReportExplorerContextMenuModel reportVm))
                return builder;

            builder.AddButtonItem("miOpenReportFile")
                .WithHeader(Resources.AddReportFromDiskCommandCaption)
                .WithIcon(Theme.Icons.Instance.CreateIcon)
                .WithCommand(reportVm.OpenReportFileCommand);
            
            return builder;
        }
    }
}
