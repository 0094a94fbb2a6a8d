/*
 * Holds one export-dialog tab: its title, the type that Next uses, and the view shown.
 */
namespace Welletec.Pilot.BimViewer.Viewer.ConditionExportManager
{
    public class TabItemViewModel
    {
        public string Header { get; set; }

        public ExportTabType Type { get; set; }

        public object Content { get; set; }

        public override string ToString() => Header;
    }
}
