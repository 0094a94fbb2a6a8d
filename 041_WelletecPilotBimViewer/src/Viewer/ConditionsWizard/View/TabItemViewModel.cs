/*
 * Holds one wizard tab's header, type and content; ToString returns the header text.
 */
namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    public class TabItemViewModel
    {
        public string Header { get; set; }
        public ExportTabType Type { get; set; }
        public object Content { get;  set; }

        public override string ToString()
        {
            return Header;
        }
    }
}
